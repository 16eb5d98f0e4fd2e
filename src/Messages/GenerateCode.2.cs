/*
 * Immutable request for code generation. It groups the components to build with the project and
 * target identifiers, the target version, the project revision and a DomainEventHandler.
 */
using System.Collections.Immutable;
using UniformResourceName;
using AgentModel;
using System;

namespace ProjectBuilding.Application.Messages
{
    public class GenerateCode
    {
        public ImmutableArray<BuildableProjectComponent> ProjectComponents { get; }
        public Guid ProjectUniqueId { get; }
        public string TargetUniqueId { get; }
        public string TargetVersion { get; }
        public string ProjectRevision { get; }
        public DomainEventHandler Handler { get; }

        /// <summary>
        /// The parameter order differs from the property order. The handler comes second, and
        /// target id, version and revision are the last three strings in that order. Swapping two
        /// of these strings still compiles.
        /// </summary>
        public GenerateCode(ImmutableArray<BuildableProjectComponent> projectComponents, DomainEventHandler handler, Guid projectUniqueId, string targetUniqueId, string targetVersion, string projectRevision)
        {
            Handler = handler;
            ProjectUniqueId = projectUniqueId;
            TargetUniqueId = targetUniqueId;
            TargetVersion = targetVersion;
            ProjectComponents = projectComponents;
            ProjectRevision = projectRevision;
        }
    }
}
