/*
 * Starts the compiler that the PROJECTBUILDING_COMPILER setting (an environment variable) names,
 * with the sources folder and the output folder. No setting, or a non-zero exit, is a failed Result
 * carrying the compiler's message.
 */
using System.Diagnostics;
using FunctionalProgramming;

namespace ProjectBuilding.Application;

internal class RunCompiler : IRunCompiler
{
    public const string CompilerSetting = "PROJECTBUILDING_COMPILER";

    public Task<Result<Unit>> Run(string binPath, string outputDirectory)
    {
        return Prelude.TryCatch(async () =>
        {
            var compiler = Environment.GetEnvironmentVariable(CompilerSetting)
                           ?? throw new InvalidOperationException($"The {CompilerSetting} setting names no compiler.");
            using var process = Process.Start(new ProcessStartInfo(compiler, [binPath, outputDirectory])
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            })!;
            var output = process.StandardOutput.ReadToEndAsync();
            var error = await process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            return process.ExitCode == 0
                ? Prelude.Ok(Unit.Default)
                : Prelude.Failure(new InvalidOperationException(
                    $"{compiler} exited with {process.ExitCode}: {error}{await output}".Trim()));
        }, CancellationToken.None);
    }
}
