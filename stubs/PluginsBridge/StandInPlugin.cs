// A plain stand-in for the plugins that build components (they are not rebuilt here): it answers
// each BuildProjectComponentCommand from the built components it was given, by UniqueId, and with a
// failure for an id it does not hold. A host subscribes Handle to its bus.
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;

namespace PluginsBridge.Messages;

public sealed class StandInPlugin(IEnumerable<BuildedProjectComponent> components)
{
    public Task Handle(BuildProjectComponentCommand command) => command.ReturnAddress.ResultChannel.Send(
        components.FirstOrDefault(component => component.UniqueId == command.UniqueId) is { } built
            ? BuildProjectComponentResult.AsSuccess(built)
            : BuildProjectComponentResult.AsFailure());
}
