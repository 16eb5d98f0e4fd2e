/*
 * Contract for starting revision generation for a component list; the outcome arrives on the
 * header's result channel, not through the returned Task.
 */
using ProjectBuilding.Application.Messages;
using ProjectBuilding.Messages.CommandResults;
using FunctionalProgramming;
using MessageBus.MessageHeaders;

namespace ProjectBuilding.Application;

public interface IGenerateProjectRevisionService
{
    Task GenerateRevision(FList<ProjectComponent> projectComponents,
        ReturnAddressHeader<GenerateProjectRevisionResult> header);
}
