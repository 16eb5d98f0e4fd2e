/*
 * Ninject constraint attribute. A binding is accepted only if its metadata, under a key equal to
 * this attribute type's full name, holds the same InjectingAgentType. Bindings that lack the key
 * never match.
 */
using Ninject;
using Ninject.Planning.Bindings;

namespace ProjectBuilding.Application
{
    public class InjectAgentAttribute: ConstraintAttribute
    { 
        private InjectingAgentType _agentType;
        public InjectAgentAttribute(InjectingAgentType agentType) 
        {
            _agentType = agentType;
        }

        public override bool Matches(IBindingMetadata metadata)
        {
            return metadata.Has(this.GetType().FullName) && metadata.Get<InjectingAgentType>(this.GetType().FullName)== _agentType;
        }
    }
}
