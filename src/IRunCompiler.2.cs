using FunctionalProgramming;

namespace ProjectBuilding.Application
{
    public interface IRunCompiler
    {
        /// <summary>
        /// Builds the named project found under binPath; a compile failure comes back as a failed
        /// Result.
        /// </summary>
        Task<Result<Unit>> Run(string binPath, string projectFileName);
    }
}
