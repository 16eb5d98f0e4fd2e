/*
 * A Ninject constraint attribute: a binding matches only if its metadata, keyed by this
 * attribute's full type name, holds the same InjectingAgentType.
 */
using Ninject;
using Ninject.Planning.Bindings;

namespace ProjectBuilding.Application;

public class InjectAgentAttribute(InjectingAgentType agentType) : ConstraintAttribute
{
    public override bool Matches(IBindingMetadata metadata)
    {
        return metadata.Has(GetType().FullName) && metadata.Get<InjectingAgentType>(GetType().FullName) == agentType;
    }
}
