/*
 * A message asking to switch the code-generation target, carrying the target's file name and
 * unique id as strings.
 */
namespace ProjectBuilding.Application.Messages;

public sealed class ChangeCurrentTarget
{
    public string TargetFileName { get; }
    public string TargetUId { get; }

    public ChangeCurrentTarget(string targetFileName, string targetUId)
    {
        TargetFileName = targetFileName;
        TargetUId = targetUId;
    }
}
