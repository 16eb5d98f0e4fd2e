/*
 * Bus contract: one project component, by its unique id and the URN of the plugin that builds it.
 */
using UniformResourceName;

namespace ProjectBuilding.Messages;

public class ProjectComponent
{
    public Guid UniqueId { get; }
    public Urn PluginUrn { get; }

    public ProjectComponent(Guid uniqueId, Urn pluginUrn)
    {
        UniqueId = uniqueId;
        PluginUrn = pluginUrn;
    }
}
