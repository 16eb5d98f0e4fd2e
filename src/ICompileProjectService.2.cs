/*
 * Contract for handling a CompileSourceFiles request. The returned Task completes with no result
 * value.
 */
using System.Resources;
using AgentModel;
using FunctionalProgramming;
using ProjectBuilding.Application.Messages;
using UniformResourceName;

namespace ProjectBuilding.Application
{
    public interface ICompileProjectService
    {
        Task Handle(CompileSourceFiles c);
    }
}
