// Stand-in for the application's PluginsBridge.Messages library: the components a plugin builds and
// their properties. The JSON attributes let a host read and write them as their own kinds.
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace PluginsBridge.Messages;

[JsonDerivedType(typeof(BuildedProgramComponent), "program")]
[JsonDerivedType(typeof(BuildedTaskComponent), "task")]
[JsonDerivedType(typeof(BuildedPouComponent), "pou")]
[JsonDerivedType(typeof(BuildedStandardComponent), "standard")]
public abstract class BuildedProjectComponent
{
    public Guid UniqueId { get; init; }
    public string Name { get; init; } = "";
}

public sealed class BuildedProgramComponent : BuildedProjectComponent
{
    public string FileName { get; init; } = "";
}

public sealed class BuildedPouComponent : BuildedProjectComponent
{
    public string FileName { get; init; } = "";
}

public sealed class BuildedTaskComponent : BuildedProjectComponent
{
    public ImmutableArray<BaseChannelProperty> Properties { get; init; } = [];
    public ImmutableArray<ProgramLink> LinkedPrograms { get; init; } = [];
}

public sealed class ProgramLink
{
    public string ProgramName { get; init; } = "";
    public int Order { get; init; }
}

public sealed class BuildedStandardComponent : BuildedProjectComponent
{
    public ImmutableArray<BaseChannelProperty> Properties { get; init; } = [];
    public ImmutableArray<BuildedNestedComponent> Children { get; init; } = [];
}

[JsonDerivedType(typeof(BuildedNestedComponent), "nested")]
[JsonDerivedType(typeof(NamedBuildedNestedComponent), "named")]
public class BuildedNestedComponent
{
    public string TargetComponentId { get; init; } = "";
    public ImmutableArray<BaseChannelProperty> Properties { get; init; } = [];
}

public sealed class NamedBuildedNestedComponent : BuildedNestedComponent
{
    public string Name { get; init; } = "";
    public ImmutableArray<BuildedNestedComponent> Children { get; init; } = [];
}

[JsonDerivedType(typeof(ChannelProperty), "channel")]
[JsonDerivedType(typeof(BitChannelProperty), "bit")]
public abstract class BaseChannelProperty
{
    public string Value { get; init; } = "";
    public bool IsSwitchableAsInput { get; init; }
}

public sealed class ChannelProperty : BaseChannelProperty
{
    public string ChannelId { get; init; } = "";
    public string DefaultValue { get; init; } = "";
    public ImmutableArray<BaseChannelProperty> SubChannels { get; init; } = [];
}

public sealed class BitChannelProperty : BaseChannelProperty
{
    public string BitmaskChannelId { get; init; } = "";
    public int BitNumber { get; init; }
}
