/*
 * Immutable application copy of a component to build, filled by Translator.From. Its
 * TargetComponentId and ConnectorId become the Id and VisuId of generated project nodes.
 */
using System;
using UniformResourceName;

namespace ProjectBuilding.Application.Messages
{
    public sealed class BuildableProjectComponent
    {
        public Guid UniqueId { get; }
        public string TargetComponentId { get; }
        public string ConnectorId { get; }
        public Urn PluginUrn { get; }
        public Guid? ParentComponentUId { get; }
        /// <summary>
        /// The constructor parameter named id is stored as TargetComponentId.
        /// </summary>
        public BuildableProjectComponent(Guid uniqueId, string id, string connectorId, Urn pluginUrn, Guid? parentComponentUId)
        {
            UniqueId = uniqueId;
            TargetComponentId = id;
            ConnectorId = connectorId;
            PluginUrn = pluginUrn;
            ParentComponentUId = parentComponentUId;
        }
    }
}
