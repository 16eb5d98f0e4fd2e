/*
 * Requests a build of every project component and reports one revision result. A Trigger is
 * created with the component count and two callbacks. One sends a success result whose hash is
 * computed over the collected built components; the other sends a failure. Each component gets its
 * own single-message reply channel, and its reply adds to a bag shared by all handlers before it
 * signals the trigger. The bag and trigger exist before any command is sent, so even an early
 * reply finds them.
 */
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using PluginsBridge.Messages.CommandResults;
using ProjectBuilding.Application.Messages;
using System.Collections.Concurrent;
using ProjectBuilding.Messages.CommandResults;
using AgentModel;
using PluginsBridge.Messages.Commands;

namespace ProjectBuilding.Application
{
    public class GenerateProjectRevisionService : IGenerateProjectRevisionService
    {
        private readonly IMessageBus _messageBus;
        private readonly IReturnAddress _returnAddress;
        private readonly IComputeHashService _computeHashService;

        public GenerateProjectRevisionService(IMessageBus messageBus,
            IReturnAddress returnAddress, IComputeHashService computeHashService)
        {
            _messageBus = messageBus;
            _returnAddress = returnAddress;
            _computeHashService = computeHashService;
        }

        public Task GenerateRevision(FList<ProjectComponent> projectComponents,
            ReturnAddressHeader<GenerateProjectRevisionResult> header)
        {
            // A ConcurrentBag is used because each component's reply handler adds to it
            // independently.
            return Prelude.Some(new ConcurrentBag<BuildedProjectComponent>())
                .Tap(async buildedComponents =>
                {
                    await Prelude.Some(Trigger
                        .CreateByCount(projectComponents.Count(),
                            async () => await header.ResultChannel.Send(GenerateProjectRevisionResult.AsSuccess(_computeHashService.Compute(buildedComponents))),
                            async () => await header.ResultChannel.Send(GenerateProjectRevisionResult.AsFailure())))
                        .Tap(async trigger =>
                        {
                            await projectComponents.ForEach(async component =>
                                await Prelude.Some(_returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<BuildProjectComponentResult>(
                                    result => Prelude.Some(result)
                                        .Where(r => !r.IsFailure)
                                        .Tap(r => buildedComponents.Add(r.Component))
                                        .Map(_ => trigger.Signal())
                                        .GetOrElse(trigger.SignalError))))
                                .Tap(async returnHeader => await _messageBus.Send(new BuildProjectComponentCommand(returnHeader,
                                    component.UniqueId,
                                    component.PluginUrn))));
                        });
                });
        }
    }
}
