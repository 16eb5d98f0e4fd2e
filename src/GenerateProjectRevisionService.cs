/*
 * Builds every project component through its plugin and derives the project revision from the
 * results. One build command goes out per component, each with its own single-message reply
 * channel. A successful reply adds the built component to a shared bag and signals a trigger sized
 * to the component count; a failed reply signals an error. The trigger's two callbacks send either
 * success with the hash of the bag or failure on the caller's result channel.
 */
using System.Collections.Concurrent;
using AgentModel;
using FunctionalProgramming;
using MessageBus;
using PluginsBridge.Messages.Commands;
using ProjectBuilding.Application.Messages;
using ProjectBuilding.Messages.CommandResults;

namespace ProjectBuilding.Application;

public class GenerateProjectRevisionService : IGenerateProjectRevisionService
{
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IComputeHashService _computeHashService;

    public GenerateProjectRevisionService(IMessageBus messageBus, IReturnAddress returnAddress,
        IComputeHashService computeHashService)
    {
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _computeHashService = computeHashService;
    }

    public Task GenerateRevision(FList<ProjectComponent> projectComponents,
        MessageBus.MessageHeaders.ReturnAddressHeader<GenerateProjectRevisionResult> header)
    {
        // ConcurrentBag permits Add from several threads at once, and its enumeration order is not
        // fixed, so the hash service receives the components in no set order.
        return Prelude.Some(
                new ConcurrentBag<PluginsBridge.Messages.BuildedProjectComponent>())
            .Tap(buildedComponents =>
            {
                // The bag and the trigger exist before any command is sent, since every reply
                // handler below closes over both.
                return Prelude.Some(Trigger.CreateByCount(projectComponents.Count(),
                        async () =>
                        {
                            await header.ResultChannel.Send(
                                GenerateProjectRevisionResult.AsSuccess(
                                    _computeHashService.Compute(buildedComponents)));
                        },
                        async () =>
                        {
                            await header.ResultChannel.Send(GenerateProjectRevisionResult.AsFailure());
                        }))
                    .Tap(async trigger =>
                    {
                        await projectComponents.ForEach(async component =>
                        {
                            await Prelude
                                .Some(_returnAddress.CreateHeader(_returnAddress
                                    .CreateSingleMessageChannel<PluginsBridge.Messages.CommandResults
                                        .BuildProjectComponentResult>(result =>
                                    {
                                        // A reply with IsFailure set skips the Add and reaches
                                        // SignalError through GetOrElse. Any other reply adds its
                                        // component and then calls Signal, so each reply signals
                                        // the trigger once.
                                        return Prelude
                                            .Some(result)
                                            .Where(r => !r.IsFailure)
                                            .Tap(r =>
                                            {
                                                buildedComponents.Add(r.Component);
                                            })
                                            .Map(_ => trigger.Signal())
                                            .GetOrElse(trigger.SignalError);
                                    })))
                                .Tap(async returnHeader =>
                                {
                                    // The command names the component by UniqueId and PluginUrn
                                    // and carries the reply header that routes the plugin's result
                                    // to the handler above.
                                    await _messageBus.Send(new BuildProjectComponentCommand(returnHeader,
                                        component.UniqueId, component.PluginUrn));
                                });
                        });
                    });
            });
    }
}
