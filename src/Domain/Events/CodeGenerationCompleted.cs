/*
 * Domain event reporting the outcome of code generation. AsFailure yields an empty array with
 * IsFailure set, while AsSuccess may also carry an empty array, so check IsFailure rather than the
 * file count.
 */
using System.Collections.Immutable;
using AgentModel;
using SourceGenerator.PublicComponents;

namespace ProjectBuilding.Application.Domain.Events;

public class CodeGenerationCompleted : DomainEvent
{
    private CodeGenerationCompleted(ImmutableArray<SourceFile> sourceFiles)
    {
        SourceFiles = sourceFiles;
    }

    public ImmutableArray<SourceFile> SourceFiles { get; }

    public bool IsFailure { get; init; }

    public static CodeGenerationCompleted AsSuccess(ImmutableArray<SourceFile> sourceFiles)
    {
        return new CodeGenerationCompleted(sourceFiles);
    }

    public static CodeGenerationCompleted AsFailure()
    {
        return new CodeGenerationCompleted(ImmutableArray<SourceFile>.Empty) { IsFailure = true };
    }
}
