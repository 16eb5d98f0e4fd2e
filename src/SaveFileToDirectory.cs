/*
 * Writes a file, creating the folders above it first.
 */
using FunctionalProgramming;

namespace ProjectBuilding.Application;

internal class SaveFileToDirectory : ISaveFileToDirectory
{
    public Task<Result<Unit>> Save(string fileName, byte[] data)
    {
        return Prelude.TryCatch(async () =>
        {
            // A bare file name has an empty folder part, which CreateDirectory rejects. TryCatch
            // turns that throw, like any failed write, into a failed Result.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName)!);
            await File.WriteAllBytesAsync(fileName, data);
            return Prelude.Ok(Unit.Default);
        }, CancellationToken.None);
    }
}
