using FunctionalProgramming;

namespace ProjectBuilding.Application
{
    public interface IRunCompiler
    {
        /// <summary>
        /// Compiles the sources under binPath into outputDirectory; a compile failure comes back as a
        /// failed Result.
        /// </summary>
        Task<Result<Unit>> Run(string binPath, string outputDirectory);
    }
}
