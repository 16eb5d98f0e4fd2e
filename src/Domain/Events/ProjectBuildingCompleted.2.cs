/*
 * Domain event for the end of a project build. Success and failure share the one path field, and a
 * null path means failure. After AsFailure, Path returns null.
 */
using AgentModel;
using SourceGenerator.PublicComponents;
using System.Collections.Immutable;

namespace ProjectBuilding.Application.Domain.Events
{
    public class ProjectBuildingCompleted : DomainEvent
    {
        private readonly string _path;

        public string Path { get { return _path; } }

        private ProjectBuildingCompleted(string path)
        {
            _path = path;
        }

        public static ProjectBuildingCompleted AsSuccessfully(string path)
        {
            return new ProjectBuildingCompleted(path);
        }

        public static ProjectBuildingCompleted AsFailure()
        {
            return new ProjectBuildingCompleted(null);
        }

        /// <summary>
        /// Only nullness is checked, so AsSuccessfully(null) would also read as a failure here.
        /// </summary>
        public bool IsSuccessful()
        {
            return _path != null;
        }
    }
}
