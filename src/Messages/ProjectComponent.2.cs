/*
 * Minimal reference to a component: a unique id and a plugin URN. GenerateProjectRevisionService
 * sends both in each BuildProjectComponentCommand.
 */
using System;
using UniformResourceName;

namespace ProjectBuilding.Application.Messages
{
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
}
