/*
 * Maps plugin build results into the code generator's project model. Channel and bit properties
 * are copied field by field. Sub-properties are either converted recursively from the plugin's
 * sub-channels or supplied ready-made, with an optional sync task instance name. Task, program and
 * POU nodes join a buildable component's ids with the built component's instance name and data.
 * The two public overloads convert message-level components into their application counterparts.
 */
using System.Collections.Immutable;
using SourceGenerator.PublicComponents;
using PluginsBridge.Messages;
using ChannelProperty = SourceGenerator.PublicComponents.ChannelProperty;

namespace ProjectBuilding.Application;

public static class Translator
{
    /// <summary>
    /// Recurses through SubChannels via the private BaseChannelProperty overload, so a nested
    /// channel tree of any depth is copied; SyncTask stays unset at every level.
    /// </summary>
    internal static ChannelProperty From(PluginsBridge.Messages.ChannelProperty channelProperty)
    {
        return new ChannelProperty
        {
            Id = channelProperty.ChannelId,
            Value = channelProperty.Value,
            DefaultValue = channelProperty.DefaultValue,
            ForcedAsInput = channelProperty.IsSwitchableAsInput,
            SubProperties = channelProperty.SubChannels.Select(From).ToArray()
        };
    }

    /// <summary>
    /// Uses the given sub-properties in place of SubChannels, which are ignored here.
    /// </summary>
    internal static ChannelProperty From(PluginsBridge.Messages.ChannelProperty channelProperty,
        ImmutableArray<BaseProperty> subProperties, string syncTaskInstanceName)
    {
        return new ChannelProperty
        {
            Id = channelProperty.ChannelId,
            Value = channelProperty.Value,
            DefaultValue = channelProperty.DefaultValue,
            ForcedAsInput = channelProperty.IsSwitchableAsInput,
            SubProperties = subProperties,
            SyncTask = syncTaskInstanceName
        };
    }

    internal static ChannelProperty From(PluginsBridge.Messages.ChannelProperty channelProperty,
        ImmutableArray<BaseProperty> subProperties)
    {
        return new ChannelProperty
        {
            Id = channelProperty.ChannelId,
            Value = channelProperty.Value,
            DefaultValue = channelProperty.DefaultValue,
            ForcedAsInput = channelProperty.IsSwitchableAsInput,
            SubProperties = subProperties
        };
    }

    /// <summary>
    /// Only the top-level property gets the sync task name; sub-properties converted from
    /// SubChannels carry no SyncTask.
    /// </summary>
    internal static ChannelProperty From(PluginsBridge.Messages.ChannelProperty channelProperty,
        string syncTaskInstanceName)
    {
        return new ChannelProperty
        {
            Id = channelProperty.ChannelId,
            Value = channelProperty.Value,
            DefaultValue = channelProperty.DefaultValue,
            ForcedAsInput = channelProperty.IsSwitchableAsInput,
            SubProperties = channelProperty.SubChannels.Select(From).ToArray(),
            SyncTask = syncTaskInstanceName
        };
    }

    /// <summary>
    /// BitmaskChannelId becomes the Id, so bits taken from the same bitmask channel share an Id and
    /// differ only by BitNumber.
    /// </summary>
    internal static BitProperty From(BitChannelProperty bitProperty)
    {
        return new BitProperty
        {
            BitNumber = bitProperty.BitNumber,
            ForcedAsInput = bitProperty.IsSwitchableAsInput,
            Id = bitProperty.BitmaskChannelId,
            Value = bitProperty.Value
        };
    }

    internal static BitProperty From(BitChannelProperty bitProperty, string syncTaskInstanceName)
    {
        return new BitProperty
        {
            BitNumber = bitProperty.BitNumber,
            ForcedAsInput = bitProperty.IsSwitchableAsInput,
            Id = bitProperty.BitmaskChannelId,
            Value = bitProperty.Value,
            SyncTask = syncTaskInstanceName
        };
    }

    /// <summary>
    /// Ids come from the buildable component, and instance name and properties come from the built
    /// task. Linked programs are passed in already converted, so program nodes must be translated
    /// before their task.
    /// </summary>
    internal static ProjectNodeTask From(Application.Messages.BuildableProjectComponent component,
        BuildedTaskComponent response, ImmutableArray<ProjectNodeProgram> linkedPrograms)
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
    /// Program and POU nodes are built alike: ids from the component, and instance name and file
    /// name from the build response.
    /// </summary>
    internal static ProjectNodeProgram From(Application.Messages.BuildableProjectComponent component,
        BuildedProgramComponent response)
    {
        return new ProjectNodeProgram
        {
            Id = component.TargetComponentId,
            VisuId = component.ConnectorId,
            InstanceName = response.Name,
            FileName = response.FileName
        };
    }

    internal static ProjectNodePOU From(Application.Messages.BuildableProjectComponent component,
        BuildedPouComponent response)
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
    /// Dispatches on the runtime type of a sub-channel. Any kind other than channel or bit throws
    /// InvalidOperationException, which aborts the whole property conversion.
    /// </summary>
    private static BaseProperty From(BaseChannelProperty property) => property switch
    {
        PluginsBridge.Messages.ChannelProperty channel => From(channel),
        BitChannelProperty bit => From(bit),
        _ => throw new InvalidOperationException()
    };

    public static Application.Messages.ProjectComponent From(ProjectBuilding.Messages.ProjectComponent c)
    {
        return new Application.Messages.ProjectComponent(c.UniqueId, c.PluginUrn);
    }

    /// <summary>
    /// Copies field by field; ParentComponentUId passes through unchanged, null included.
    /// </summary>
    public static Application.Messages.BuildableProjectComponent From(ProjectBuilding.Messages.BuildableProjectComponent c)
    {
        return new Application.Messages.BuildableProjectComponent(c.UniqueId, c.TargetComponentId, c.ConnectorId,
            c.PluginUrn, c.ParentComponentUId);
    }
}
