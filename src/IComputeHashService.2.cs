/*
 * Contract that reduces the built components of a project to a single hash string.
 */
using PluginsBridge.Messages;

namespace ProjectBuilding.Application
{
    public interface IComputeHashService
    {
        string Compute(IEnumerable<BuildedProjectComponent> projectComponents);
    }
}
