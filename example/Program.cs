// The host's part, as the application does it with this module: reads a project description, builds
// the kernel from the module and the stand-ins, then changes the target, asks for the revision,
// generates code and compiles it, printing every result, event, footer message and error.
using System.Text;
using System.Text.Json;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using FunctionalProgramming;
using JalmenexAlta.Messages.Commands;
using MessageBus;
using Ninject;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using ProjectBuilding.Application;
using ProjectBuilding.Application.Domain.Events;
using ProjectBuilding.Application.Messages;
using ProjectBuilding.Messages.CommandResults;
using ProjectBuilding.Messages.Events;
using SourceGenerator;
using SourceGenerator.PublicComponents;
using UniformResourceName;

// The debug switch may sit anywhere among the arguments; CommandLineArguments decides which
// argument it is.
var debug = new CommandLineArguments(args).IsDebug;
// Each argument is tested alone, so the first argument that is not the debug switch is taken as
// the description path. With no such argument, the usage message is thrown.
var descriptionFile = args.FirstOrDefault(arg => !new CommandLineArguments([arg]).IsDebug)
                      ?? throw new ArgumentException("usage: ProjectBuilding.Example DESCRIPTION.json [--debug]");
var description = JsonSerializer.Deserialize<ProjectDescription>(File.ReadAllText(descriptionFile))!;
// Paths in the description are resolved against this folder. For example, with /p/desc.json and
// ProjectFile "app/app.proj", the project file is /p/app/app.proj and outputPath is /p/app/Build.
var folder = Path.GetDirectoryName(Path.GetFullPath(descriptionFile))!;
var projectFile = Path.Combine(folder, description.ProjectFile);
var outputPath = Path.Combine(Path.GetDirectoryName(projectFile)!, "Build");

var bus = new InProcessMessageBus();
bus.Subscribe<BuildProjectComponentCommand>(
    new StandInPlugin(description.Components.Select(c => c.Built).OfType<BuildedProjectComponent>()).Handle);
// These subscriptions come before any service runs because the bus delivers a message only to the
// subscribers it holds at the moment of Send.
bus.Subscribe<CodeGenerationInitializedEvent>(e => Print($"event: code generation initialized for target {e.TargetUId}"));
bus.Subscribe<AddMessageToFooter>(m => Print($"footer: {m.Exception.Message}"));

// The module's services need the six bindings that follow. The using declaration disposes the
// kernel when the program returns, on any of its return paths.
using var kernel = new StandardKernel(new ProjectBuildingModule());
kernel.Bind<IMessageBus>().ToConstant(bus);
kernel.Bind<IReturnAddress>().To<ReturnAddress>();
kernel.Bind<ISourceGeneratorLibrary>().To<SourceGeneratorLibrary>().InSingletonScope();
kernel.Bind<ICancellationAgent>().To<CancellationAgent>();
kernel.Bind<IAgent<Exception>>().ToConstant(new PrintingAgent<Exception>(e => $"error: {e.Message}"));
// Returning null tells PrintingAgent to print nothing, so logs stay silent without the debug
// switch. With it, a log "x" with two arguments prints "log: x" and then each described argument
// on its own indented line.
kernel.Bind<IAgent<LogMessage>>().ToConstant(new PrintingAgent<LogMessage>(log => debug
    ? string.Join("\n  ", [$"log: {log.Text}", .. log.Arguments.Select(Describe)])
    : null));

var target = await kernel.Get<IChangeCodeGenerationTargetService>()
    .Handle(new ChangeCurrentTarget(Path.Combine(folder, description.TargetFile), description.TargetId));
// The success branch of Match is never taken here, because IsFailure was checked first. Returning
// from top-level code makes Fail's 1 the exit code.
if (target.IsFailure) return Fail(target.Match(_ => "", e => $"change target failed: {e.Message}"));
await Print("target changed");

// ToFList keeps the components in description order. Reply gives the service a header whose
// channel completes the awaited result.
var revision = await Reply<GenerateProjectRevisionResult>(header => kernel.Get<IGenerateProjectRevisionService>()
    .GenerateRevision(description.Components.Select(c => Translator.From(
        new ProjectBuilding.Messages.ProjectComponent(c.UniqueId, new Urn(c.PluginUrn)))).ToFList(), header));
// A failed revision carries a null Revision, so passing this check is what makes
// revision.Revision! non-null below.
if (revision.IsFailure) return Fail("project revision failed");
await Print($"revision: {revision.Revision}");

// The module binds GenerateCodeService with metadata under InjectAgentAttribute's name; Matches
// selects that binding among the IAgent<object> bindings.
var agent = kernel.Get<IAgent<object>>(new InjectAgentAttribute(InjectingAgentType.GenerateCodeService).Matches);
// The service reports completion through the DomainEventHandler. Completed casts whatever event it
// receives to CodeGenerationCompleted, so a different event type would throw inside the handler.
var generated = await Completed<CodeGenerationCompleted>(handler => agent.Send(new GenerateCode(
    [.. description.Components.Select(c => Translator.From(new ProjectBuilding.Messages.BuildableProjectComponent(
        c.UniqueId, c.TargetComponentId, c.ConnectorId, new Urn(c.PluginUrn), c.ParentComponentUId)))],
    handler, description.ProjectId, description.TargetId, description.TargetVersion, revision.Revision!, outputPath,
    Path.GetDirectoryName(projectFile)!)));
if (generated.IsFailure) return Fail("code generation failed");
// Each generated file's bytes are decoded as UTF-8 only for printing.
foreach (var file in generated.SourceFiles) await Print($"generated {file.Name}:\n{Encoding.UTF8.GetString(file.Source)}");

var compiled = await Completed<SourceFilesCompilingCompleted>(handler => kernel.Get<ICompileProjectService>()
    .Handle(new CompileSourceFiles([.. generated.SourceFiles], handler, projectFile, outputPath)));
// A successful compile lists every file found in the compiling path, one per indented line.
await Print(compiled.IsSuccessful()
    ? string.Join("\n  ", [$"compiled into {compiled.ProjectCompilingPath}:", .. Directory.GetFiles(compiled.ProjectCompilingPath!)])
    : "compiling failed");

// The building-completed event is formed here from the compile result alone.
var built = compiled.IsSuccessful()
    ? ProjectBuildingCompleted.AsSuccessfully(compiled.ProjectCompilingPath!)
    : ProjectBuildingCompleted.AsFailure();
await Print(built.IsSuccessful() ? $"project building completed: {built.Path}" : "project building failed");
return built.IsSuccessful() ? 0 : 1;

// Print returns the write's Task so it can serve directly as a bus subscription handler.
static Task Print(string text) => Console.Out.WriteLineAsync(text);

static int Fail(string text)
{
    Console.WriteLine(text);
    return 1;
}

// Cases are tried in order. Anything else falls back to ToString, and a null from ToString becomes
// empty text.
static string Describe(object argument) => argument switch
{
    ProjectNodeContainerInstanced node => $"{node.GetType().Name} {node.InstanceName}",
    ProjectNodeContainer node => $"{node.GetType().Name} {node.Id}",
    _ => argument.ToString() ?? ""
};

// The handler passes each event to the result channel as T. Because that channel is
// single-message, only the first event completes the wait.
Task<T> Completed<T>(Func<DomainEventHandler, Task> start) where T : DomainEvent =>
    Reply<T>(channel => start(new DomainEventHandler(e => channel.ResultChannel.Send((T)e))));

// Reply is not static because it reads kernel, which it captures from the top-level code.
async Task<T> Reply<T>(Func<MessageBus.MessageHeaders.ReturnAddressHeader<T>, Task> start)
{
    var done = new TaskCompletionSource<T>();
    var returnAddress = kernel.Get<IReturnAddress>();
    // The channel exists before start runs, so a reply sent during start, before its task ends,
    // already completes done.
    await start(returnAddress.CreateHeader(returnAddress.CreateSingleMessageChannel<T>(reply =>
    {
        // TrySetResult is used because a completed source makes any later call harmless instead of
        // throwing.
        done.TrySetResult(reply);
        return Task.CompletedTask;
    })));
    // With no reply in 30 seconds, WaitAsync throws TimeoutException. Nothing catches it, so the
    // program ends with that exception.
    return await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
}

/// <summary>A project as the example reads it; paths are relative to the description file.</summary>
internal sealed record ProjectDescription(Guid ProjectId, string TargetId, string TargetVersion, string TargetFile,
    string ProjectFile, ComponentDescription[] Components);

/// <summary>A component and the form the stand-in plugin builds it in; without one, the plugin fails.</summary>
internal sealed record ComponentDescription(Guid UniqueId, string TargetComponentId, string ConnectorId,
    string PluginUrn, Guid? ParentComponentUId, BuildedProjectComponent? Built);

/// <summary>Prints what it is sent, as the host's error and log agents.</summary>
internal sealed class PrintingAgent<T>(Func<T, string?> format) : IAgent<T>
{
    /// <summary>
    /// A null from format means the message is dropped silently.
    /// </summary>
    public Task Send(T message) => format(message) is { } text ? Console.Out.WriteLineAsync(text) : Task.CompletedTask;
}
