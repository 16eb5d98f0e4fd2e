/*
 * Saves raw bytes under a file name, reporting the outcome as Result<Unit>.
 */
using FunctionalProgramming;

namespace ProjectBuilding.Application;

/// <summary>
/// Определяет механизм сохранения файла в выходную директорию.
/// </summary>
public interface ISaveFileToDirectory
{
    Task<Result<Unit>> Save(string fileName, byte[] data);
}
