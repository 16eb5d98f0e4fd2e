/*
 * Log message for the compiler. It formats a resource text with the environment definitions and
 * project node containers.
 */
using AgentModel.Contract;
using FunctionalProgramming;
using SourceGenerator.Infrastructure;
using SourceGenerator.PublicComponents;
using System.Linq;

namespace ProjectBuilding.Application.Messages
{
    public class LogCompiler : LogMessage
    {
        public LogCompiler(FList<ProjectNodeContainer> projectNodeContainers, FList<EnvironmentDefine> environmentDefinitions)
            : base(Properties.Resources.CompilerLoggerText, new object[] { environmentDefinitions.Concat<object>(projectNodeContainers) })
        {
        }
    }
}
