// Stand-in for the application's SourceGenerator library: the node tree and the property kinds it
// generates sources from, and the generated source file.
namespace SourceGenerator.PublicComponents;

public sealed class SourceFile(string name, byte[] source)
{
    public string Name { get; } = name;
    public byte[] Source { get; } = source;
}

public abstract class ProjectNodeContainer
{
    public string Id { get; init; } = "";
    public string? VisuId { get; init; }
    public IReadOnlyList<BaseProperty> Properties { get; init; } = [];
    public IReadOnlyList<ProjectNodeContainer>? Nodes { get; init; }
}

public abstract class ProjectNodeContainerInstanced : ProjectNodeContainer
{
    public string InstanceName { get; init; } = "";
}

public sealed class ProjectNodeProgram : ProjectNodeContainerInstanced
{
    public string? FileName { get; init; }
}

public sealed class ProjectNodePOU : ProjectNodeContainerInstanced
{
    public string? FileName { get; init; }
}

public sealed class ProjectNodeTask : ProjectNodeContainerInstanced;

public sealed class ProjectNodeStandart : ProjectNodeContainerInstanced;

public sealed class ProjectNodePassiveComponent : ProjectNodeContainer;

public abstract class BaseProperty
{
    public string Id { get; init; } = "";
    public string? Value { get; init; }
    public bool ForcedAsInput { get; init; }
    public string? SyncTask { get; init; }
}

public sealed class ChannelProperty : BaseProperty
{
    public string? DefaultValue { get; init; }
    public IReadOnlyList<BaseProperty> SubProperties { get; init; } = [];
}

public sealed class BitProperty : BaseProperty
{
    public int BitNumber { get; init; }
}
