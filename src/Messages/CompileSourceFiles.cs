/*
 * A request to compile generated source files, handled by ICompileProjectService. It carries the
 * files, the project file name, an output path and a DomainEventHandler.
 */
using System.Collections.Immutable;
using AgentModel;
using SourceGenerator.PublicComponents;

namespace ProjectBuilding.Application.Messages;

public class CompileSourceFiles
{
    /// <summary>
    /// Internal, so only this assembly can read the output path.
    /// </summary>
    internal string CodeGenerationOutputPath { get; }
    public IImmutableList<SourceFile> SourceFiles { get; }
    public DomainEventHandler Handler { get; }
    public string ProjectFileName { get; }

    public CompileSourceFiles(IImmutableList<SourceFile> sourceFiles, DomainEventHandler handler,
        string projectFileName, string codeGenerationOutputPath)
    {
        Handler = handler;
        ProjectFileName = projectFileName;
        CodeGenerationOutputPath = codeGenerationOutputPath;
        SourceFiles = sourceFiles;
    }
}
