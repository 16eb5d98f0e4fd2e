/*
 * Picks an instance name that does not clash, ignoring case, with the names already in use. A free
 * requested name is returned as is; otherwise the lowest free numeric suffix is appended.
 */
using FunctionalProgramming;

namespace ProjectBuilding.Application;

public class GenerateInstanceNameService
{
    internal Option<string> GenerateInstanceNameBy(string name, IEnumerable<string> existNames)
    {
        var names = existNames.ToArray();

        if (!names.Contains(name, StringComparer.OrdinalIgnoreCase)) return name; // имя не занято, можно не перегенерировать

        return Prelude.Some(names)
            .Map(names => names.SelectMany(n => System.Text.RegularExpressions.Regex.Matches(n, "^" + System.Text.RegularExpressions.Regex.Escape(name) + "_(\\d*)$",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase |
                    System.Text.RegularExpressions.RegexOptions.Compiled))
                .Select(item =>
                {
                    // A match such as name_ with no digits parses as 0, which never blocks an
                    // index.
                    return int.TryParse(item.Groups[1].Value, out var value) ? value : 0;
                })
                .OrderBy(item => item).ToArray())
            .Bind(indexes =>
            {
                // Example: name Pump with existing Pump, pump_1 and PUMP_3 collects indexes 1 and
                // 3 and yields Pump_2. If every index from 1 to 999998 is taken, None is returned.
                for (var ind = 1; ind < 999999; ind++)
                    if (!indexes.Contains(ind))
                        return (Option<string>)($"{name}_{ind}");
                return Prelude.None;
            });
    }
}
