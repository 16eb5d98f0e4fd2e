/*
 * Bus contract: one component to generate code for, with its target component id, connector id,
 * plugin URN and optional parent component id.
 */
using UniformResourceName;

namespace ProjectBuilding.Messages;

public class BuildableProjectComponent
{
    public Guid UniqueId { get; }
    public string TargetComponentId { get; }
    public string ConnectorId { get; }
    public Urn PluginUrn { get; }
    public Guid? ParentComponentUId { get; }

    public BuildableProjectComponent(Guid uniqueId, string targetComponentId, string connectorId, Urn pluginUrn,
        Guid? parentComponentUId)
    {
        UniqueId = uniqueId;
        TargetComponentId = targetComponentId;
        ConnectorId = connectorId;
        PluginUrn = pluginUrn;
        ParentComponentUId = parentComponentUId;
    }
}
