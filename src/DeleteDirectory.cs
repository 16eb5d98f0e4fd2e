/*
 * Deletes a directory with everything in it; a directory that is not there counts as deleted.
 */
using FunctionalProgramming;

namespace ProjectBuilding.Application;

internal class DeleteDirectory : IDeleteDirectory
{
    public Result<Unit> Delete(string path)
    {
        return Prelude.TryCatch(() =>
        {
            if (Directory.Exists(path)) Directory.Delete(path, true);
        });
    }
}
