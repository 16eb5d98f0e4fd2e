// Stand-in for the application's AgentModel library: hands out cancellation sources.
namespace AgentModel.Implementations;

public interface ICancellationAgent
{
    CancellationTokenSource CreateCancellationSource();
}

public sealed class CancellationAgent : ICancellationAgent
{
    public CancellationTokenSource CreateCancellationSource() => new();
}
