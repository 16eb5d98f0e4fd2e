/*
 * Domain event that reports how code generation ended. AsSuccess carries the generated files.
 * AsFailure carries an empty array with IsFailure set. Because AsSuccess also accepts an empty
 * array, an empty SourceFiles alone does not signal failure; read IsFailure instead.
 */
using AgentModel;
using System.Collections.Immutable;
using SourceGenerator.PublicComponents;

namespace ProjectBuilding.Application.Domain.Events
{
    public class CodeGenerationCompleted : DomainEvent
    {
        public ImmutableArray<SourceFile> SourceFiles { get; }

        /// <summary>
        /// This is init-only and defaults to false; only the object initializer in AsFailure sets
        /// it to true.
        /// </summary>
        public bool IsFailure { get; init; } = false;

        /// <summary>
        /// The constructor is private, so instances can only be made through the two factories.
        /// </summary>
        private CodeGenerationCompleted(ImmutableArray<SourceFile> sourceFiles) 
        {
            SourceFiles = sourceFiles;
        }

        public static CodeGenerationCompleted AsSuccess(ImmutableArray<SourceFile> sourceFiles)
        {
            return new CodeGenerationCompleted(sourceFiles);
        }

        public static CodeGenerationCompleted AsFailure()
        {
            return new CodeGenerationCompleted(ImmutableArray<SourceFile>.Empty)
            {
                IsFailure = true
            };
        }
    }
}
