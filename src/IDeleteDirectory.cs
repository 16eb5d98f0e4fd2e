using FunctionalProgramming;

namespace ProjectBuilding.Application;

/// <summary>
///     Определяет механизм удаления директории.
/// </summary>
public interface IDeleteDirectory
{
    /// <summary>
    ///     Удаляет директорию.
    /// </summary>
    /// <param name="path">Путь к директории</param>
    Result<Unit> Delete(string path);
}
