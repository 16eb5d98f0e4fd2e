/*
 * Immutable description of one component to generate code for: its unique id, target component id,
 * connector id, owning plugin URN and optional parent component id.
 */
using UniformResourceName;

namespace ProjectBuilding.Application.Messages;

public sealed class BuildableProjectComponent
{
    public Guid UniqueId { get; }
    public string TargetComponentId { get; }
    public string ConnectorId { get; }
    public Urn PluginUrn { get; }
    public Guid? ParentComponentUId { get; }

    /// <summary>
    /// The parameter id is stored as TargetComponentId.
    /// </summary>
    public BuildableProjectComponent(Guid uniqueId, string id, string connectorId, Urn pluginUrn,
        Guid? parentComponentUId)
    {
        UniqueId = uniqueId;
        TargetComponentId = id;
        ConnectorId = connectorId;
        PluginUrn = pluginUrn;
        ParentComponentUId = parentComponentUId;
    }
}
