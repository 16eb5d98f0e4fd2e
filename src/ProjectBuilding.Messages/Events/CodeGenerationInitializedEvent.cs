/*
 * Bus event sent once a change of the code-generation target has been tried, carrying the target's
 * id.
 */
namespace ProjectBuilding.Messages.Events;

public class CodeGenerationInitializedEvent
{
    public string TargetUId { get; }

    public CodeGenerationInitializedEvent(string targetUId)
    {
        TargetUId = targetUId;
    }
}
