/*
 * A log message whose text is the localized CompilerLoggerText resource. Its payload is the
 * environment definitions followed by the project node containers, joined into one object
 * sequence.
 */
using AgentModel.Contract;
using SourceGenerator.Infrastructure;
using SourceGenerator.PublicComponents;
using FunctionalProgramming;
using ProjectBuilding.Application.Properties;

namespace ProjectBuilding.Application.Messages;

public class LogCompiler : LogMessage
{
    public LogCompiler(FList<ProjectNodeContainer> projectNodeContainers,
        FList<EnvironmentDefine> environmentDefinitions) :
        base(Resources.CompilerLoggerText, environmentDefinitions.Concat<object>(projectNodeContainers))
    {
    }
}
