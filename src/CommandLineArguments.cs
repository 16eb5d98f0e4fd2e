/*
 * Derives a debug flag from raw command-line arguments.
 */
namespace ProjectBuilding.Application;

public class CommandLineArguments
{
    public bool IsDebug { get; }

    public CommandLineArguments(string[]? args)
    {
        // Strips leading '/' and '-', so "/debug", "--Debug" and "-DEBUG" all match; null args
        // leaves IsDebug false.
        var arguments = args?.Select(item => item.TrimStart('/', '-')).ToArray() ?? Array.Empty<string>();

        IsDebug = arguments.Any(item => string.Equals(item, "debug", StringComparison.InvariantCultureIgnoreCase));
    }
}
