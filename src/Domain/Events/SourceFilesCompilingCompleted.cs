/*
 * Compilation-end event that encodes success in ProjectCompilingPath. AsSuccess stores the project
 * path, AsFailure stores null, and IsSuccessful tests for non-null.
 */
using AgentModel;

namespace ProjectBuilding.Application.Domain.Events;

/// <summary>
///     Событие завершающее процесса компиляции.
/// </summary>
public sealed class SourceFilesCompilingCompleted : DomainEvent
{
    public string? ProjectCompilingPath { get; }

    private SourceFilesCompilingCompleted(string? projectPath)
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
    /// A null passed to AsSuccess would also report failure, since only the path is tested.
    /// </summary>
    public bool IsSuccessful()
    {
        return ProjectCompilingPath is not null;
    }
}
