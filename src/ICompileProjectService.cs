/*
 * Contract for handling a CompileSourceFiles request asynchronously.
 */
using ProjectBuilding.Application.Messages;

namespace ProjectBuilding.Application;

public interface ICompileProjectService
{
    Task Handle(CompileSourceFiles c);
}
