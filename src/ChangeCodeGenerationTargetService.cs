/*
 * Handles a ChangeCurrentTarget message by pointing the source generator library at the message's
 * target file name, then sends CodeGenerationInitializedEvent carrying the target's UId. The event
 * is sent from the Finally step that follows the TryCatch-wrapped call, and the Result of that
 * call is returned to the caller.
 */
using FunctionalProgramming;

using MessageBus;

using ProjectBuilding.Application.Messages;
using ProjectBuilding.Messages.Events;

using SourceGenerator;

namespace ProjectBuilding.Application
{
    internal class ChangeCodeGenerationTargetService : IChangeCodeGenerationTargetService
    {
        private readonly ISourceGeneratorLibrary _sourceGeneratorLibrary;
        private readonly IMessageBus _messageBus;

        public ChangeCodeGenerationTargetService(ISourceGeneratorLibrary sourceGeneratorLibrary, IMessageBus messageBus)
        {
            _sourceGeneratorLibrary = sourceGeneratorLibrary;
            _messageBus = messageBus;
        }

        public Task<Result<Unit>> Handle(ChangeCurrentTarget msg)
        {
            return Prelude.TryCatch(() => _sourceGeneratorLibrary.SetCurrentDeviceTarget(msg.TargetFileName)).Finally(()
                => _messageBus.Send(new CodeGenerationInitializedEvent(msg.TargetUId)));
        }
    }
}
