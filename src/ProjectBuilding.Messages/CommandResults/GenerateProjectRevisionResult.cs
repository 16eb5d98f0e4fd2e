/*
 * Reply to a revision request: the revision on success, none on failure.
 */
namespace ProjectBuilding.Messages.CommandResults;

public class GenerateProjectRevisionResult
{
    private GenerateProjectRevisionResult(string? revision)
    {
        Revision = revision;
    }

    public string? Revision { get; }

    public bool IsFailure => Revision is null;

    public static GenerateProjectRevisionResult AsSuccess(string revision)
    {
        return new GenerateProjectRevisionResult(revision);
    }

    public static GenerateProjectRevisionResult AsFailure()
    {
        return new GenerateProjectRevisionResult(null);
    }
}
