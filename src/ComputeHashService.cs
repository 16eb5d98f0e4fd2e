/*
 * Hashes the built components' JSON forms, sorted so that their order does not count: the same
 * components give the same hash, and any change in built content gives another.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FunctionalProgramming;
using PluginsBridge.Messages;

namespace ProjectBuilding.Application;

internal class ComputeHashService : IComputeHashService
{
    public string Compute(IEnumerable<BuildedProjectComponent> projectComponents)
    {
        return Prelude.Some(projectComponents.Select(component => JsonSerializer.Serialize(component))
                .Order(StringComparer.Ordinal))
            .Map(texts => SHA256.HashData(Encoding.UTF8.GetBytes(string.Join('\n', texts))))
            .Map(Convert.ToHexString)
            .Unwrap();
    }
}
