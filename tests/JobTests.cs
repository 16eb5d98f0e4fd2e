/*
 * Tests run each job as the host would. A Ninject kernel is loaded from ProjectBuildingModule, and
 * the constructor binds the in-process bus, the return address, a singleton
 * SourceGeneratorLibrary, a cancellation agent and discarding error and log agents. The tests then
 * drive the services for code generation, compiling, target change and project revision.
 * StandInPlugin subscribers answer build commands on the bus, and a catch-all subscriber records
 * every message so tests can check what was published. Results come back through callbacks that
 * complete a TaskCompletionSource, which the helpers await, most of them with a ten-second limit.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Text;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using FunctionalProgramming;
using JalmenexAlta.Messages.Commands;
using MessageBus;
using Ninject;
using PluginsBridge.Messages;
using ProjectBuilding.Application.Domain.Events;
using ProjectBuilding.Application.Messages;
using ProjectBuilding.Messages.CommandResults;
using ProjectBuilding.Messages.Events;
using SourceGenerator;
using SourceGenerator.PublicComponents;
using UniformResourceName;
using ChannelProperty = PluginsBridge.Messages.ChannelProperty;

namespace ProjectBuilding.Application.Tests;

/// <summary>Each job as the host runs it: a kernel from the module and the stand-ins.</summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// Every buildable and project component carries this plugin urn. StandInPlugin matches
    /// commands only by UniqueId, so the urn does not affect which built component answers.
    /// </summary>
    private static readonly Urn Plugin = new("urn:plugin:test");
    /// <summary>
    /// Each test instance gets its own temporary folder. It holds the target file and the project
    /// path, and Dispose deletes it with everything in it.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly InProcessMessageBus _bus = new();
    /// <summary>
    /// Filled by the object subscriber registered in the constructor. Tests search it for
    /// AddMessageToFooter and CodeGenerationInitializedEvent.
    /// </summary>
    private readonly ConcurrentQueue<object> _busMessages = new();
    /// <summary>
    /// The constructor adds the bus, return address, generator and agent bindings on top of the
    /// module's own bindings.
    /// </summary>
    private readonly StandardKernel _kernel = new(new ProjectBuildingModule());

    public JobTests()
    {
        _bus.Subscribe<object>(message =>
        {
            _busMessages.Enqueue(message);
            return Task.CompletedTask;
        });
        _kernel.Bind<IMessageBus>().ToConstant(_bus);
        _kernel.Bind<IReturnAddress>().To<ReturnAddress>();
        // Singleton scope matters: _target lives on the instance. A target set through kernel.Get
        // in a test must be the one the services generate with, and ChangeTarget reads back
        // through the kernel what the service set.
        _kernel.Bind<ISourceGeneratorLibrary>().To<SourceGeneratorLibrary>().InSingletonScope();
        _kernel.Bind<ICancellationAgent>().To<CancellationAgent>();
        // Exceptions and log messages are dropped, so failures show only in results and bus
        // messages.
        _kernel.Bind<IAgent<Exception>>().ToConstant(new Ignoring<Exception>());
        _kernel.Bind<IAgent<LogMessage>>().ToConstant(new Ignoring<LogMessage>());
    }

    public void Dispose()
    {
        _kernel.Dispose();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Writes the given text to target.txt in the test folder and returns its path. A later call
    /// overwrites the same file, and the generator trims the text when it reads it.
    /// </summary>
    private string Target(string text = "test-target")
    {
        var file = Path.Combine(_folder, "target.txt");
        File.WriteAllText(file, text);
        return file;
    }

    /// <summary>
    /// Answers every BuildProjectComponentCommand from the given components, and answers with a
    /// failure for any other UniqueId.
    /// </summary>
    private void Plugins(params BuildedProjectComponent[] built) => _bus.Subscribe<PluginsBridge.Messages.Commands
        .BuildProjectComponentCommand>(new StandInPlugin(built).Handle);

    /// <summary>
    /// Resolves the agent whose binding metadata matches GenerateCodeService and sends it
    /// GenerateCode with target "T-1", version "2.0", revision "r7", destination "out" and package
    /// path "pkg". The defines test expects these fields as project_ID, target_ID, target_version,
    /// project_rev, dest_path and user_package_path, in that order. The outcome reaches handler,
    /// which is why Generate waits on the handler and not on Send.
    /// </summary>
    private Task SendGenerateCode(Func<DomainEvent, Task> handler, params BuildableProjectComponent[] components) =>
        _kernel.Get<IAgent<object>>(new InjectAgentAttribute(InjectingAgentType.GenerateCodeService).Matches)
            .Send(new GenerateCode([.. components], new DomainEventHandler(handler), Guid.Empty, "T-1", "2.0", "r7", "out", "pkg"));

    /// <summary>
    /// Only the first event completes the source, because TrySetResult ignores later ones. An event
    /// of another type would throw at the cast inside the handler. If nothing arrives within ten
    /// seconds, WaitAsync throws TimeoutException.
    /// </summary>
    private async Task<CodeGenerationCompleted> Generate(params BuildableProjectComponent[] components)
    {
        var done = new TaskCompletionSource<CodeGenerationCompleted>();
        await SendGenerateCode(e =>
        {
            done.TrySetResult((CodeGenerationCompleted)e);
            return Task.CompletedTask;
        }, components);
        return await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    private static BuildableProjectComponent Component(BuildedProjectComponent built, string id, Guid? parent = null) =>
        new(built.UniqueId, id, $"visu-{id}", Plugin, parent);

    /// <summary>
    /// Single throws when the name is missing or repeated, so each lookup also checks that exactly
    /// one file has that name.
    /// </summary>
    private static string Text(CodeGenerationCompleted completed, string name) =>
        Encoding.UTF8.GetString(completed.SourceFiles.Single(file => file.Name == name).Source);

    [Fact]
    public async Task GenerateCode_AssemblesTheNodeTreeAndHandsItToTheGenerator()
    {
        _kernel.Get<ISourceGeneratorLibrary>().SetCurrentDeviceTarget(Target());
        // Declaring the type as BuildedProjectComponent lets all seven declarators share one
        // declaration despite their different classes.
        BuildedProjectComponent main = new BuildedProgramComponent { UniqueId = Guid.NewGuid(), Name = "Main", FileName = "main.st" },
            second = new BuildedProgramComponent { UniqueId = Guid.NewGuid(), Name = "Second", FileName = "second.st" },
            aux = new BuildedProgramComponent { UniqueId = Guid.NewGuid(), Name = "Aux", FileName = "aux.st" },
            task = new BuildedTaskComponent
            {
                UniqueId = Guid.NewGuid(), Name = "Cyclic",
                LinkedPrograms = [new ProgramLink { ProgramName = "MAIN", Order = 2 }, new ProgramLink { ProgramName = "second", Order = 1 }]
            },
            pou = new BuildedPouComponent { UniqueId = Guid.NewGuid(), Name = "Utils", FileName = "utils.st" },
            motor = new BuildedStandardComponent
            {
                UniqueId = Guid.NewGuid(), Name = "Motor",
                Properties =
                [
                    new ChannelProperty
                    {
                        // The value refers to "main", a program linked to the Cyclic task, and the
                        // test expects sync-task=Cyclic on this channel. The bit's "aux" program
                        // is linked to no task and gets no sync-task.
                        ChannelId = "speed", Value = "main.Speed", DefaultValue = "0",
                        SubChannels = [new BitChannelProperty { BitmaskChannelId = "flags", BitNumber = 2, Value = "aux.On", IsSwitchableAsInput = true }]
                    }
                ],
                Children =
                [
                    new NamedBuildedNestedComponent
                    {
                        // A named nested component is expected as a Standart node with its name
                        // and target id and no visu. The unnamed one inside it is expected as a
                        // PassiveComponent shown by its id, LED.
                        Name = "Sensor", TargetComponentId = "AI1",
                        Children = [new BuildedNestedComponent { TargetComponentId = "LED", Properties = [new ChannelProperty { ChannelId = "led", Value = "1" }] }]
                    },
                    new NamedBuildedNestedComponent { Name = "Motor", TargetComponentId = "AI2" }
                ]
            },
            child = new BuildedStandardComponent { UniqueId = Guid.NewGuid(), Name = "Motor" };
        Plugins(main, second, aux, task, pou, motor, child);

        // child is listed first, before its parent motor, yet the test expects it as the last node
        // under Motor_1. The three components named Motor are expected as Motor_1, Motor_2 and
        // Motor.
        var completed = await Generate(Component(child, "M2", motor.UniqueId), Component(main, "P"),
            Component(second, "P"), Component(aux, "P"), Component(task, "T"), Component(pou, "U"), Component(motor, "M"));

        Assert.False(completed.IsFailure);
        // The names are sorted so the check does not depend on output order. Main and Second have
        // no file of their own because they appear inside Cyclic, and child has none because it is
        // nested under Motor_1.
        Assert.Equal(["Environment/defines.txt", "Nodes\\Aux.txt", "Nodes\\Cyclic.txt", "Nodes\\Motor_1.txt", "Nodes\\Utils.txt"],
            completed.SourceFiles.Select(file => file.Name).Order());
        // The links "MAIN" and "second" match the program names regardless of case. Second (Order
        // 1) is expected before Main (Order 2).
        Assert.Equal("Task Cyclic id=T visu=visu-T\n  Program Second id=P visu=visu-P file=second.st\n  Program Main id=P visu=visu-P file=main.st\n",
            Text(completed, "Nodes\\Cyclic.txt"));
        Assert.Equal("Program Aux id=P visu=visu-P file=aux.st\n", Text(completed, "Nodes\\Aux.txt"));
        Assert.Equal("POU Utils id=U visu=visu-U file=utils.st\n", Text(completed, "Nodes\\Utils.txt"));
        Assert.Equal("""
            Standart Motor_1 id=M visu=visu-M
              channel speed := main.Speed (default 0) sync-task=Cyclic
                bit flags.2 := aux.On forced-as-input
              Standart Sensor id=AI1
                PassiveComponent LED id=LED
                  channel led := 1 (default )
              Standart Motor_2 id=AI2
              Standart Motor id=M2 visu=visu-M2

            """.ReplaceLineEndings("\n"), Text(completed, "Nodes\\Motor_1.txt"));
        // The generator first writes the trimmed target line, then one define per request field.
        Assert.Equal("// target: test-target\n{define project_ID '00000000-0000-0000-0000-000000000000'}\n{define target_ID 'T-1'}\n"
                     + "{define target_version '2.0'}\n{define project_rev 'r7'}\n{define dest_path 'out'}\n{define user_package_path 'pkg'}\n",
            Text(completed, "Environment/defines.txt"));
    }

    [Fact]
    public async Task GenerateCode_FailsOnceWhenPluginsFailAndWhenATaskLinksAMissingProgram()
    {
        _kernel.Get<ISourceGeneratorLibrary>().SetCurrentDeviceTarget(Target());
        var events = new ConcurrentQueue<DomainEvent>();
        // No plugin holds this component or "B", so both builds fail.
        var unknown = new BuildedPouComponent { UniqueId = Guid.NewGuid() };
        // The task links a program name that no component in the request has.
        var task = new BuildedTaskComponent { UniqueId = Guid.NewGuid(), Name = "T", LinkedPrograms = [new ProgramLink { ProgramName = "Gone" }] };
        Plugins(task);
        await SendGenerateCode(e =>
        {
            events.Enqueue(e);
            return Task.CompletedTask;
        }, Component(unknown, "A"), Component(new BuildedPouComponent { UniqueId = Guid.NewGuid() }, "B"));
        // The agent handles in arrival order, so this request ends after the one above.
        var empty = await Generate();

        // Two failing components still give exactly one completion event, and it is a failure.
        Assert.True(Assert.IsType<CodeGenerationCompleted>(Assert.Single(events)).IsFailure);
        Assert.False(empty.IsFailure);
        // An empty request is expected to yield no files at all, not even the defines file the
        // generator always writes.
        Assert.Empty(empty.SourceFiles);

        // The footer message is checked as absent first, so the next assertion ties it to the
        // missing linked program.
        Assert.DoesNotContain(_busMessages, message => message is AddMessageToFooter);
        Assert.True((await Generate(Component(task, "T"))).IsFailure);
        Assert.Contains(_busMessages, message => message is AddMessageToFooter);
    }

    /// <summary>
    /// CallerFilePath is filled in at compile time with this source file's path, so the script
    /// resolves to stubs/compiler/compile.sh next to the tests folder whatever the working
    /// directory is.
    /// </summary>
    private static string Compiler([CallerFilePath] string path = "") =>
        Path.Combine(Path.GetDirectoryName(path)!, "..", "stubs", "compiler", "compile.sh");

    private async Task<SourceFilesCompilingCompleted> Compile(params SourceFile[] files)
    {
        // Sets the process-wide variable named by RunCompiler.CompilerSetting to the stub script
        // before each compile.
        Environment.SetEnvironmentVariable(RunCompiler.CompilerSetting, Compiler());
        var done = new TaskCompletionSource<SourceFilesCompilingCompleted>();
        await _kernel.Get<ICompileProjectService>().Handle(new CompileSourceFiles([.. files], new DomainEventHandler(e =>
        {
            done.TrySetResult((SourceFilesCompilingCompleted)e);
            return Task.CompletedTask;
        }), Path.Combine(_folder, "project.alta"), "out"));
        // No timeout here, unlike Generate and Revision.
        return await done.Task;
    }

    [Fact]
    public async Task CompileSources_WritesTheSourcesAndCompilesThemIntoBuildBesideTheProject()
    {
        // The names mix a backslash with a slash and start one with a slash. The test expects them
        // written as a/b/c.txt and d.txt.
        var completed = await Compile(new SourceFile("a\\b/c.txt", "abc"u8.ToArray()), new SourceFile("/d.txt", "d"u8.ToArray()));

        // Sources are expected under BinCatalog in a folder named after the process id.
        var sources = Path.Combine(PathExtensions.BinCatalog, Environment.ProcessId.ToString());
        Assert.Equal(Path.Combine(_folder, "Build"), completed.ProjectCompilingPath);
        Assert.Equal("abc", File.ReadAllText(Path.Combine(sources, "a", "b", "c.txt")));
        // The stub compiler's output is expected in a Build folder beside project.alta. Each file
        // appears as "@@ name length" followed by its content: 3 bytes for "abc", 1 for "d".
        Assert.Equal("@@ a/b/c.txt 3\nabc@@ d.txt 1\nd", File.ReadAllText(Path.Combine(_folder, "Build", "project.o")));

        // Compiling no files is expected to fail, and the process's source folder is expected to
        // be gone afterwards.
        Assert.False((await Compile()).IsSuccessful());
        Assert.False(Directory.Exists(sources));
    }

    [Fact]
    public async Task ChangeTarget_SetsTheTargetAndAnnouncesItEvenWhenThatFails()
    {
        var service = _kernel.Get<IChangeCodeGenerationTargetService>();

        // The first path exists and the second does not. Both requests are expected to announce
        // CodeGenerationInitializedEvent with their uid, in order, and only the second to fail.
        var set = await service.Handle(new ChangeCurrentTarget(Target("plc-9"), "uid-1"));
        var missing = await service.Handle(new ChangeCurrentTarget(Path.Combine(_folder, "none"), "uid-2"));

        Assert.False(set.IsFailure);
        Assert.True(missing.IsFailure);
        Assert.Equal(["uid-1", "uid-2"], _busMessages.OfType<CodeGenerationInitializedEvent>().Select(e => e.TargetUId));
        // With no nodes the generator returns only the defines file, so Single holds. Its first
        // line shows that plc-9 stayed the target after the failed change.
        Assert.StartsWith("// target: plc-9\n", Encoding.UTF8.GetString(_kernel.Get<ISourceGeneratorLibrary>()
            .MakeSources([], [], CancellationToken.None).Single().Source));
    }

    private async Task<GenerateProjectRevisionResult> Revision(params BuildedProjectComponent[] built)
    {
        var done = new TaskCompletionSource<GenerateProjectRevisionResult>();
        var returnAddress = _kernel.Get<IReturnAddress>();
        // Each built component becomes a ProjectComponent of its UniqueId and Plugin. The result
        // comes back on a single-message channel from the return address.
        await _kernel.Get<IGenerateProjectRevisionService>().GenerateRevision(
            built.Select(component => new ProjectComponent(component.UniqueId, Plugin)).ToFList(),
            returnAddress.CreateHeader(returnAddress.CreateSingleMessageChannel<GenerateProjectRevisionResult>(result =>
            {
                done.TrySetResult(result);
                return Task.CompletedTask;
            })));
        return await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task ProjectRevision_HashesTheBuiltComponentsInAnyOrderAndFailsWithAPlugin()
    {
        // changed keeps task's UniqueId and Name and adds one property, so only the built content
        // differs.
        BuildedProjectComponent program = new BuildedProgramComponent { UniqueId = Guid.NewGuid(), Name = "Main" },
            task = new BuildedTaskComponent { UniqueId = Guid.NewGuid(), Name = "T" },
            changed = new BuildedTaskComponent { UniqueId = task.UniqueId, Name = "T", Properties = [new ChannelProperty { Value = "x" }] },
            unknown = new BuildedPouComponent { UniqueId = Guid.NewGuid() };
        var before = new StandInPlugin([program, task]);
        var after = new StandInPlugin([program, changed]);
        var current = before;
        // The lambda reads current on every command, so assigning after further down switches the
        // answers without a second subscription.
        _bus.Subscribe<PluginsBridge.Messages.Commands.BuildProjectComponentCommand>(command => current.Handle(command));

        var first = await Revision(program, task);
        var reordered = await Revision(task, program);
        current = after;
        var other = await Revision(program, changed);

        Assert.NotNull(first.Revision);
        Assert.Equal(first.Revision, reordered.Revision);
        Assert.NotEqual(first.Revision, other.Revision);
        // The plugin holds no component with unknown's id, so the revision is expected to fail.
        Assert.True((await Revision(program, unknown)).IsFailure);
    }

    /// <summary>
    /// Accepts and discards every message.
    /// </summary>
    private sealed class Ignoring<T> : IAgent<T>
    {
        public Task Send(T message) => Task.CompletedTask;
    }
}
