/*
 * Contract for deleting the directory at a path, with failure returned as a Result value.
 */
using FunctionalProgramming;

namespace ProjectBuilding.Application
{
    public interface IDeleteDirectory
    {
        Result<Unit> Delete(string path);
    }
}
