// Stand-in for the application's MessageBus library: reply channels and the header that carries
// one with a command. A single-message channel passes on the first message only.
using AgentModel.Contract;
using MessageBus.MessageHeaders;

namespace MessageBus
{
    public interface IReturnAddress
    {
        IAgent<T> CreateSingleMessageChannel<T>(Func<T, Task> handler);

        ReturnAddressHeader<T> CreateHeader<T>(IAgent<T> channel);
    }

    public sealed class ReturnAddress : IReturnAddress
    {
        public IAgent<T> CreateSingleMessageChannel<T>(Func<T, Task> handler) => new SingleMessageChannel<T>(handler);

        public ReturnAddressHeader<T> CreateHeader<T>(IAgent<T> channel) => new(channel);

        private sealed class SingleMessageChannel<T>(Func<T, Task> handler) : IAgent<T>
        {
            private int _used;

            public Task Send(T message) => Interlocked.Exchange(ref _used, 1) == 0 ? handler(message) : Task.CompletedTask;
        }
    }
}

namespace MessageBus.MessageHeaders
{
    public sealed class ReturnAddressHeader<T>(IAgent<T> resultChannel)
    {
        public IAgent<T> ResultChannel { get; } = resultChannel;
    }
}
