// Stand-in for the application's SourceGenerator library: a name/value define handed to the
// generator with the node tree.
namespace SourceGenerator.Infrastructure;

public sealed record EnvironmentDefine(string Name, string Value);
