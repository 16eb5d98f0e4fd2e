/*
 * Contract for handling a ChangeCurrentTarget message. The outcome comes back as Result<Unit>,
 * which holds success or an error but no payload.
 */
using System.Resources;
using AgentModel;
using FunctionalProgramming;
using ProjectBuilding.Application.Domain.Events;
using ProjectBuilding.Application.Messages;
using UniformResourceName;

namespace ProjectBuilding.Application
{
    public interface IChangeCodeGenerationTargetService
    {
        Task<Result<Unit>> Handle(ChangeCurrentTarget msg);
    }
}
