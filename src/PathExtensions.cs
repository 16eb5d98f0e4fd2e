/*
 * Builds the per-user data path: the user's ApplicationData folder, created if missing, then
 * company, product and entry assembly version folders.
 */
using FunctionalProgramming;

namespace ProjectBuilding.Application;

internal sealed class PathExtensions
{
    public static string CompanyName => "Jalmenex";
    public static string ProductName => "Alta";

    /// <summary>
    /// Empty when there is no entry assembly or it has no version; Path.Combine then omits that
    /// segment.
    /// </summary>
    public static string ProductVersion =>
        System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? string.Empty;

    public static string UserAppDataPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
            Environment.SpecialFolderOption.Create), CompanyName, ProductName, ProductVersion);

    /// <summary>
    /// The folder under the per-user data path where sources are written for compiling.
    /// </summary>
    public static string BinCatalog => Path.Combine(UserAppDataPath, "Bin");
}
