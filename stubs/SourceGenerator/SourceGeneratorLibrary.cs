// A plain stand-in for the application's source generator (the real one is not rebuilt): it reads
// the target file it is set to, and renders the node tree and the defines into text source files.
using System.Text;
using SourceGenerator.Infrastructure;
using SourceGenerator.PublicComponents;

namespace SourceGenerator;

public interface ISourceGeneratorLibrary
{
    void SetCurrentDeviceTarget(string targetFileName);

    IReadOnlyCollection<SourceFile> MakeSources(IEnumerable<ProjectNodeContainer> nodes,
        IEnumerable<EnvironmentDefine> environmentDefines, CancellationToken token);
}

public sealed class SourceGeneratorLibrary : ISourceGeneratorLibrary
{
    private string? _target;

    /// <summary>Reads the target file; a missing file throws and leaves the current target.</summary>
    public void SetCurrentDeviceTarget(string targetFileName) => _target = File.ReadAllText(targetFileName).Trim();

    /// <summary>One file of defines, and one file for each top-level node.</summary>
    public IReadOnlyCollection<SourceFile> MakeSources(IEnumerable<ProjectNodeContainer> nodes,
        IEnumerable<EnvironmentDefine> environmentDefines, CancellationToken token)
    {
        var target = _target ?? throw new InvalidOperationException("No device target is set.");
        var defines = new StringBuilder($"// target: {target}\n");
        foreach (var define in environmentDefines) defines.Append($"{{define {define.Name} '{define.Value}'}}\n");
        return
        [
            Text("Environment/defines.txt", defines),
            ..nodes.Select(node =>
            {
                token.ThrowIfCancellationRequested();
                return Text($"Nodes\\{Name(node)}.txt", Render(new StringBuilder(), node, 0));
            })
        ];
    }

    private static SourceFile Text(string name, StringBuilder text) => new(name, Encoding.UTF8.GetBytes(text.ToString()));

    private static string Name(ProjectNodeContainer node) =>
        node is ProjectNodeContainerInstanced { InstanceName.Length: > 0 } instanced ? instanced.InstanceName : node.Id;

    private static StringBuilder Render(StringBuilder text, ProjectNodeContainer node, int depth)
    {
        var kind = node.GetType().Name.Replace("ProjectNode", "");
        text.Append(' ', depth * 2).Append($"{kind} {Name(node)} id={node.Id}");
        if (node.VisuId is not null) text.Append($" visu={node.VisuId}");
        var fileName = node switch { ProjectNodeProgram p => p.FileName, ProjectNodePOU p => p.FileName, _ => null };
        if (fileName is not null) text.Append($" file={fileName}");
        text.Append('\n');
        foreach (var property in node.Properties) Render(text, property, depth + 1);
        foreach (var child in node.Nodes ?? []) Render(text, child, depth + 1);
        return text;
    }

    private static void Render(StringBuilder text, BaseProperty property, int depth)
    {
        text.Append(' ', depth * 2).Append(property is BitProperty bit
            ? $"bit {property.Id}.{bit.BitNumber} := {property.Value}"
            : $"channel {property.Id} := {property.Value} (default {(property as ChannelProperty)?.DefaultValue})");
        if (property.ForcedAsInput) text.Append(" forced-as-input");
        if (property.SyncTask is not null) text.Append($" sync-task={property.SyncTask}");
        text.Append('\n');
        foreach (var sub in (property as ChannelProperty)?.SubProperties ?? []) Render(text, sub, depth + 1);
    }
}
