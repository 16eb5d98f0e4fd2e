/*
 * Runs the compiler for a project file under a bin path, reporting the outcome as Result<Unit>.
 */
using FunctionalProgramming;

namespace ProjectBuilding.Application;

/// <summary>
/// Интерфейс определяющий компиляцию исходных файлов в объектный файл.
/// </summary>
public interface IRunCompiler
{
    Task<Result<Unit>> Run(string binPath, string projectFileName);
}
