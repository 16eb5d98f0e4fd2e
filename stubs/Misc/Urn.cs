// Stand-in for the application's UniformResourceName library: a plugin's URN.
namespace UniformResourceName;

public sealed record Urn(string Value)
{
    public override string ToString() => Value;
}
