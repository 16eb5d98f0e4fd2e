/*
 * Domain event whose path doubles as the success flag. AsSuccessfully stores the path, AsFailure
 * stores null, and IsSuccessful only tests for a non-null path.
 */
using AgentModel;

namespace ProjectBuilding.Application.Domain.Events;

public class ProjectBuildingCompleted : DomainEvent
{
    private readonly string? _path;

    private ProjectBuildingCompleted(string? path)
    {
        _path = path;
    }

    public string? Path => _path;

    public static ProjectBuildingCompleted AsSuccessfully(string path)
    {
        return new ProjectBuildingCompleted(path);
    }

    public static ProjectBuildingCompleted AsFailure()
    {
        return new ProjectBuildingCompleted(null);
    }

    public bool IsSuccessful()
    {
        return _path is not null;
    }
}
