/*
 * Declares an asynchronous save of named bytes whose outcome comes back as a Result.
 */
using FunctionalProgramming;

namespace ProjectBuilding.Application;


public interface ISaveFileToDirectory
{
    Task<Result<Unit>> Save(string fileName, byte[] data);
}
