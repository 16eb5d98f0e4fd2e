/*
 * A request to generate code for a project. It carries the buildable components, the project and
 * target identifiers, the target version, the project revision, the output and project directory
 * paths, and a DomainEventHandler.
 */
using System.Collections.Immutable;
using AgentModel;

namespace ProjectBuilding.Application.Messages;

public class GenerateCode
{
    public ImmutableArray<BuildableProjectComponent> ProjectComponents { get; }
    public Guid ProjectUniqueId { get; }
    public string TargetUniqueId { get; }
    public string TargetVersion { get; }
    public string ProjectRevision { get; }

    /// <summary>
    /// Internal like the output path of CompileSourceFiles, so it is readable only within this
    /// assembly.
    /// </summary>
    internal string OutputPath { get; }
    public string ProjectDirectoryPath { get; }
    public DomainEventHandler Handler { get; }

    public GenerateCode(ImmutableArray<BuildableProjectComponent> projectComponents, DomainEventHandler handler,
        Guid projectUniqueId, string targetUniqueId, string targetVersion, string projectRevision, string outputPath,
        string projectDirectoryPath)
    {
        Handler = handler;
        ProjectUniqueId = projectUniqueId;
        TargetUniqueId = targetUniqueId;
        TargetVersion = targetVersion;
        ProjectComponents = projectComponents;
        ProjectRevision = projectRevision;
        OutputPath = outputPath;
        ProjectDirectoryPath = projectDirectoryPath;
    }
}
