/*
 * Request consumed by ICompileProjectService. It bundles the source files to compile, the project
 * file name and a DomainEventHandler. The constructor stores each value without checks, so nulls
 * pass through unchanged.
 */
using System.Collections.Immutable;
using AgentModel;
using UniformResourceName;
using SourceGenerator.PublicComponents;

namespace ProjectBuilding.Application.Messages
{
    public class CompileSourceFiles
    {
        public IImmutableList<SourceFile> SourceFiles { get; }
        public DomainEventHandler Handler { get; }
        public string ProjectFileName { get; }

        public CompileSourceFiles(IImmutableList<SourceFile> sourceFiles, DomainEventHandler handler, string projectFileName)
        {
            Handler = handler;
            ProjectFileName = projectFileName;
            SourceFiles = sourceFiles;
        }
    }
}
