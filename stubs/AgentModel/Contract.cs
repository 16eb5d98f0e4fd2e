// Stand-in for the application's AgentModel library: the agent contract and the log message.
namespace AgentModel.Contract;

public interface IAgent<in T>
{
    Task Send(T message);
}

public class LogMessage
{
    public LogMessage(string text, IEnumerable<object>? arguments = null)
    {
        Text = text;
        Arguments = arguments?.ToArray() ?? [];
    }

    public string Text { get; }

    public IReadOnlyList<object> Arguments { get; }
}
