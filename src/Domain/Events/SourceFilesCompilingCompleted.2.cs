/*
 * Domain event for the end of source compilation. The compiled project path doubles as the outcome
 * flag: a non-null path means success and null means failure.
 */
using AgentModel;
using SourceGenerator.PublicComponents;
using System.Collections.Immutable;

namespace ProjectBuilding.Application.Domain.Events
{
    public sealed class SourceFilesCompilingCompleted : DomainEvent
    {
        public string ProjectCompilingPath { get; }

        private SourceFilesCompilingCompleted(string projectPath)
        {
            ProjectCompilingPath = projectPath;
        }

        public static SourceFilesCompilingCompleted AsSuccess(string projectPath)
        {
            return new SourceFilesCompilingCompleted(projectPath);
        }

        public static SourceFilesCompilingCompleted AsFailure()
        {
            return new SourceFilesCompilingCompleted(null);
        }

        /// <summary>
        /// Because only nullness is tested, AsSuccess(null) reports failure. Any non-null path,
        /// even an empty string, counts as success.
        /// </summary>
        public bool IsSuccessful()
        {
            return ProjectCompilingPath != null;
        }
    }
}
