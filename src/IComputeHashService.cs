/*
 * Turns built project components into the hash string sent as the project revision.
 */
using PluginsBridge.Messages;

namespace ProjectBuilding.Application;

public interface IComputeHashService
{
    string Compute(IEnumerable<BuildedProjectComponent> projectComponents);
}
