/*
 * Handles a ChangeCurrentTarget message, reporting the outcome as Result<Unit>.
 */
using FunctionalProgramming;
using ProjectBuilding.Application.Messages;

namespace ProjectBuilding.Application;

public interface IChangeCodeGenerationTargetService
{
    Task<Result<Unit>> Handle(ChangeCurrentTarget msg);
}
