// Stand-in for the application's AgentModel library: domain events and the handler a request
// names for them.
namespace AgentModel;

public abstract class DomainEvent;

public sealed class DomainEventHandler(Func<DomainEvent, Task> handle)
{
    public Task Send(DomainEvent domainEvent) => handle(domainEvent);
}
