/*
 * Static mapping functions, with the overload chosen by argument types. Some overloads convert
 * external message components into application ones. Others combine a component with a plugin's
 * build response to make project nodes. The channel property overloads differ in whether the
 * caller supplies sub-properties and whether a sync task name is set. The aliases tell apart two
 * ChannelProperty types with the same name.
 */
using SourceGenerator.PublicComponents;
using ProjectBuilding.Application.Messages;
using ProjectBuilding.Messages;

using BuildableProjectComponent = ProjectBuilding.Application.Messages.BuildableProjectComponent;
using BuildedTaskComponent = PluginsBridge.Messages.BuildedTaskComponent;
using ProjectChannelProperty = SourceGenerator.PublicComponents.ChannelProperty;
using ResultChannelProperty = PluginsBridge.Messages.ChannelProperty;
using System.Collections.Immutable;
using PluginsBridge.Messages;

namespace ProjectBuilding.Application
{
    public static class Translator
    {
        /// <summary>
        /// Full names are written out because both namespaces declare BuildableProjectComponent and
        /// ProjectComponent.
        /// </summary>
        public static ProjectBuilding.Application.Messages.BuildableProjectComponent From(ProjectBuilding.Messages.BuildableProjectComponent c)
        {
            return new ProjectBuilding.Application.Messages.BuildableProjectComponent(c.UniqueId, c.TargetComponentId, c.ConnectorId, c.PluginUrn, c.ParentComponentUId);
        }

        public static ProjectBuilding.Application.Messages.ProjectComponent From(ProjectBuilding.Messages.ProjectComponent c)
        {
            return new ProjectBuilding.Application.Messages.ProjectComponent(c.UniqueId, c.PluginUrn);
        }

        /// <summary>
        /// Id and VisuId come from the component, and the instance name from the response. Nodes
        /// are the caller's linked programs. Properties are converted by the single-argument
        /// overload, so they get no SyncTask.
        /// </summary>
        internal static ProjectNodeTask From(BuildableProjectComponent component, BuildedTaskComponent response, ImmutableArray<ProjectNodeProgram> linkedPrograms)
        {
            return new ProjectNodeTask
            {
                Id = component.TargetComponentId,
                VisuId = component.ConnectorId,
                InstanceName = response.Name,
                Nodes = linkedPrograms,
                Properties = response.Properties.Select(From).ToArray()
            };
        }
        /// <summary>
        /// Program and POU nodes are mapped the same way. Only the node and response types differ.
        /// </summary>
        internal static ProjectNodeProgram From(BuildableProjectComponent component, BuildedProgramComponent response)
        {
            return new ProjectNodeProgram
            {
                Id = component.TargetComponentId,
                VisuId = component.ConnectorId,
                InstanceName = response.Name,
                FileName = response.FileName
            };
        }
        internal static ProjectNodePOU From(BuildableProjectComponent component, BuildedPouComponent response)
        {
            return new ProjectNodePOU
            {
                Id = component.TargetComponentId,
                VisuId = component.ConnectorId,
                InstanceName = response.Name,
                FileName = response.FileName
            };
        }

        /// <summary>
        /// A bit-mask property always gets empty SubProperties, even when subProperties is not
        /// empty. Otherwise the caller's array is used as given, with no conversion here.
        /// </summary>
        internal static ProjectChannelProperty From(ResultChannelProperty channelProperty, ImmutableArray<ProjectChannelProperty> subProperties, string syncTaskInstanceName)
        {
            return new ProjectChannelProperty
            {
                Id = channelProperty.ChannelId,
                Value = channelProperty.Value,
                DefaultValue = channelProperty.DefaultValue,
                ForcedAsInput = channelProperty.IsSwitchableAsInput,
                SubProperties = channelProperty.IsBitMask ? [] : subProperties,
                SyncTask = syncTaskInstanceName
            };
        }

        /// <summary>
        /// Same as the overload above, except SyncTask is not assigned and keeps the default of
        /// ProjectChannelProperty.
        /// </summary>
        internal static ProjectChannelProperty From(ResultChannelProperty channelProperty, ImmutableArray<ProjectChannelProperty> subProperties)
        {
            return new ProjectChannelProperty
            {
                Id = channelProperty.ChannelId,
                Value = channelProperty.Value,
                DefaultValue = channelProperty.DefaultValue,
                ForcedAsInput = channelProperty.IsSwitchableAsInput,
                SubProperties = channelProperty.IsBitMask ? [] : subProperties
            };
        }

        /// <summary>
        /// Sub-channels are converted recursively by the single-argument overload. Only this
        /// top-level property gets the sync task name, and nested ones get none.
        /// </summary>
        internal static ProjectChannelProperty From(ResultChannelProperty channelProperty, string syncTaskInstanceName)
        {
            return new ProjectChannelProperty
            {
                Id = channelProperty.ChannelId,
                Value = channelProperty.Value,
                DefaultValue = channelProperty.DefaultValue,
                ForcedAsInput = channelProperty.IsSwitchableAsInput,
                SubProperties = channelProperty.IsBitMask ? Array.Empty<ProjectChannelProperty>() : channelProperty.SubChannels.Select(From).ToArray(),
                SyncTask = syncTaskInstanceName
            };
        }

        /// <summary>
        /// Recursion stops at bit-mask channels and at channels with no sub-channels. A bit-mask
        /// parent drops its whole sub-channel tree.
        /// </summary>
        internal static ProjectChannelProperty From(ResultChannelProperty channelProperty)
        {
            return new ProjectChannelProperty
            {
                Id = channelProperty.ChannelId,
                Value = channelProperty.Value,
                DefaultValue = channelProperty.DefaultValue,
                ForcedAsInput = channelProperty.IsSwitchableAsInput,
                SubProperties = channelProperty.IsBitMask ? Array.Empty<ProjectChannelProperty>() : channelProperty.SubChannels.Select(From).ToArray()
            };
        }
    }
}
