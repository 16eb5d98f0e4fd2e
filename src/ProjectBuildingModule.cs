/*
 * The module's start: binds its services and the code-generation agent into the host's kernel. The
 * host binds what it provides: IMessageBus, IReturnAddress, ISourceGeneratorLibrary,
 * ICancellationAgent, IAgent<Exception> and IAgent<LogMessage>.
 */
using AgentModel.Contract;
using Ninject.Modules;

namespace ProjectBuilding.Application;

public class ProjectBuildingModule : NinjectModule
{
    public override void Load()
    {
        Bind<ICompileProjectService>().To<CompileProjectService>();
        Bind<IChangeCodeGenerationTargetService>().To<ChangeCodeGenerationTargetService>();
        Bind<IGenerateProjectRevisionService>().To<GenerateProjectRevisionService>();
        Bind<IComputeHashService>().To<ComputeHashService>();
        Bind<IDeleteDirectory>().To<DeleteDirectory>();
        Bind<ISaveFileToDirectory>().To<SaveFileToDirectory>();
        Bind<IRunCompiler>().To<RunCompiler>();
        // The agent is picked by InjectAgentAttribute, which reads this metadata.
        Bind<IAgent<object>>().To<GenerateCodeService>().InSingletonScope()
            .WithMetadata(typeof(InjectAgentAttribute).FullName, InjectingAgentType.GenerateCodeService);
    }
}
