/*
 * Runs the compiler on the sources under a bin path into an output folder, reporting the outcome as
 * Result<Unit>.
 */
using FunctionalProgramming;

namespace ProjectBuilding.Application;

/// <summary>
/// Интерфейс определяющий компиляцию исходных файлов в объектный файл.
/// </summary>
public interface IRunCompiler
{
    Task<Result<Unit>> Run(string binPath, string outputDirectory);
}
