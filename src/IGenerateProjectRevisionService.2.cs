/*
 * Contract met by GenerateProjectRevisionService. The result is sent through the header's result
 * channel, not returned by the Task.
 */
using FunctionalProgramming;
using MessageBus.MessageHeaders;
using ProjectBuilding.Application.Messages;
using ProjectBuilding.Messages.CommandResults;

namespace ProjectBuilding.Application
{
    public interface IGenerateProjectRevisionService
    {
        Task GenerateRevision(FList<ProjectComponent> projectComponents, ReturnAddressHeader<GenerateProjectRevisionResult> header);
    }
}
