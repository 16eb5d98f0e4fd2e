// Stand-in for the application's PluginsBridge.Messages library: the command that asks a plugin to
// build one component, and its reply.
using MessageBus.MessageHeaders;
using PluginsBridge.Messages.CommandResults;
using UniformResourceName;

namespace PluginsBridge.Messages.Commands
{
    public sealed class BuildProjectComponentCommand(ReturnAddressHeader<BuildProjectComponentResult> returnAddress,
        Guid uniqueId, Urn pluginUrn)
    {
        public ReturnAddressHeader<BuildProjectComponentResult> ReturnAddress { get; } = returnAddress;
        public Guid UniqueId { get; } = uniqueId;
        public Urn PluginUrn { get; } = pluginUrn;
    }
}

namespace PluginsBridge.Messages.CommandResults
{
    public sealed class BuildProjectComponentResult
    {
        private BuildProjectComponentResult(BuildedProjectComponent? component) => Component = component!;

        /// <summary>The built component; not set on a failure.</summary>
        public BuildedProjectComponent Component { get; }

        public bool IsFailure => Component is null;

        public static BuildProjectComponentResult AsSuccess(BuildedProjectComponent component) => new(component);

        public static BuildProjectComponentResult AsFailure() => new(null);
    }
}
