/*
 * Picks an unused instance name. The requested name is returned as is when no existing name equals
 * it, ignoring case. Otherwise the result is name_N, where N is the smallest positive number not
 * already taken by an existing name of the form name_digits. None is returned only when 1 to
 * 999998 are all taken.
 */
using FunctionalProgramming;
using System.Text.RegularExpressions;

namespace ProjectBuilding.Application
{
    public class GenerateInstanceNameService
    {
        internal Option<string> GenerateInstanceNameBy(string name, IEnumerable<string> existNames)
        {
            string[] names = existNames.ToArray();
            if (!names.Contains(name, StringComparer.OrdinalIgnoreCase))
                return name;

            return Prelude.Some(names)
                .Map(names =>
                {
                    return names.SelectMany(n =>
                    {
                        // The anchored pattern needs the whole name to be the escaped base, an
                        // underscore and digits. The suffix may be empty, as in "Motor_", or too
                        // large to parse; both become 0, which never blocks since the search
                        // starts at 1.
                        MatchCollection matches = Regex.Matches(n, $"^{Regex.Escape(name)}_(\\d*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

                        return matches;
                    })
                        .Select(item =>
                        {
                            return int.TryParse(item.Groups[1].Value, out int p) ? p : 0;
                        })
                        .OrderBy(item => item);
                })
                .Map(indexes => indexes.ToArray())
                .Bind(indexes =>
                {
                    // Example: "Motor" with existing {"motor", "Motor_1", "MOTOR_3"} gives indexes
                    // [1, 3] and returns "Motor_2" in the requested casing.
                    for (int index = 1; index < 999999; index++)
                    {
                        if (!indexes.Contains(index))
                            return (Option<string>)$"{name}_{index}";
                    }

                    return Prelude.None;
                });
        }
    }
}
