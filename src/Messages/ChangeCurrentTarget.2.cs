/*
 * Message naming the new code generation target by file name and unique id. Both are plain strings
 * that are stored without validation.
 */
using MessageBus;
using MessageBus.MessageHeaders;

namespace ProjectBuilding.Application.Messages
{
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
}
