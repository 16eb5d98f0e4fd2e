/*
 * Drives code generation for a request by sending one build command per component over the message
 * bus and waiting for one reply per component on its own return channel. Successful replies are
 * routed back into this agent as aggregator messages that share one result list. Once every
 * component has replied, the results are paired with their source components and consumed in a
 * fixed order into program, task, POU and standard nodes. The dictionary of unprocessed components
 * is the contract between those steps: each builder removes what it handles, and anything left
 * over fails the build. The finished node tree and environment defines go to the source generator,
 * and the outcome is reported through the request's handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using FunctionalProgramming;
using MessageBus;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectBuilding.Application.Messages;
using ProjectBuilding.Application.Properties;
using SourceGenerator;
using SourceGenerator.Infrastructure;
using SourceGenerator.PublicComponents;
using static FunctionalProgramming.Prelude;
using ChannelProperty = PluginsBridge.Messages.ChannelProperty;

namespace ProjectBuilding.Application
{
    /// <summary>
    /// Agent that turns a code-generation request into per-component build commands and, once all
    /// replies are in, into one node tree handed to the source generator.
    /// </summary>
    internal class GenerateCodeService : BaseAgent
    {
        private readonly ISourceGeneratorLibrary _sourceGeneratorLibrary;
        private readonly IMessageBus _messageBus;
        private readonly ICancellationAgent _cancellationAgent;
        private readonly IReturnAddress _returnAddress;
        private readonly IAgent<LogMessage> _logAgent;
        /// <summary>
        /// Given a base name and the names already taken, yields an instance name or nothing;
        /// nothing fails the node build.
        /// </summary>
        private readonly GenerateInstanceNameService _generateInstanceNameService;

        public GenerateCodeService(ISourceGeneratorLibrary sourceGeneratorLibrary, IMessageBus messageBus,
            IAgent<Exception> errorHandler, ICancellationAgent cancellationAgent, IReturnAddress returnAddress,
            IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
        {
            _sourceGeneratorLibrary = sourceGeneratorLibrary;
            _messageBus = messageBus;
            _cancellationAgent = cancellationAgent;
            _returnAddress = returnAddress;
            _logAgent = logAgent;

            // One name service per agent instance, used by every request this agent handles.
            _generateInstanceNameService = new ();
            
            // Build results come back through Self as AggregatorMessage, so collection and
            // assembly run in this agent's own handler rather than in the reply callback.
            RegisterHandler<Messages.GenerateCode>(HandleGenerateCode);
            RegisterHandler<AggregatorMessage>(HandleAggregatorMessage);
        }

        /// <summary>
        /// Fans out one build command per component and wires each reply into either a failure
        /// event or an aggregator message for this agent.
        /// </summary>
        private Task HandleGenerateCode(Messages.GenerateCode c)
        {
            // With no components no reply would ever arrive, so the aggregation below would never
            // run; success with no files is reported at once instead.
            if (c.ProjectComponents.Length == 0)
            {
                return c.Handler.Send(Domain.Events.CodeGenerationCompleted.AsSuccess(ImmutableArray<SourceFile>.Empty));
            }

            // Six name/value defines that are passed unchanged both to the compiler log and to
            // MakeSources.
            var environmentDefinitions = new[]
            {
                new EnvironmentDefine("project_ID", c.ProjectUniqueId.ToString()),
                new EnvironmentDefine("target_ID", c.TargetUniqueId),
                new EnvironmentDefine("target_version", c.TargetVersion),
                new EnvironmentDefine("project_rev", c.ProjectRevision),
                new EnvironmentDefine("dest_path", c.OutputPath),
                new EnvironmentDefine("user_package_path", c.ProjectDirectoryPath),
            };
            // One list shared by every AggregatorMessage of this request; it grows by one per
            // successful reply, and its count is compared with the component total to decide when
            // to assemble.
            var commandResults = new List<BuildProjectComponentResult>();

            // Cleared by the first failed reply; the Where in the reply callback then drops later
            // replies for this request, so they are not handled.
            var continueExecution = true;
            
            // The returned task covers sending the commands; replies arrive later on the return
            // channels.
            return Task.WhenAll(c.ProjectComponents.Select(
                component => SendBuildCommand(c.Handler, c.ProjectComponents, component)
            ));

            // Creates a single-message return channel per component, so each component's reply is
            // delivered once, then sends the build command addressed to that channel with the
            // component's id and plugin URN.
            Task SendBuildCommand(DomainEventHandler handler, ImmutableArray<BuildableProjectComponent> components,
                BuildableProjectComponent projectComponent) =>
                Some(_returnAddress.CreateSingleMessageChannel<BuildProjectComponentResult>(
                        result => Some(continueExecution)
                            .Where(continueEx => continueEx)
                            .Tap(_ => HandleBuildResult(handler, components, result))
                            .Ignore()))
                    .Tap(returnChannel => _messageBus.Send(new BuildProjectComponentCommand(
                        _returnAddress.CreateHeader<BuildProjectComponentResult>(returnChannel),
                        projectComponent.UniqueId,
                        projectComponent.PluginUrn))
                    );

            // A failed reply sends the failure event and stops the request; a successful one is
            // forwarded to this agent with the shared list, the component total and the
            // environment defines. Because a failed result is never added to the list, the count
            // can never reach the total, and assembly never runs for that request.
            Task HandleBuildResult(DomainEventHandler handler, ImmutableArray<BuildableProjectComponent> components,
                BuildProjectComponentResult result) =>
                Some((handler, components, result)).AsTask()
                    .IfElse(tuple => tuple.result.IsFailure,
                        tuple => Some(tuple.handler.Send(Domain.Events.CodeGenerationCompleted.AsFailure()))
                            .Tap(_ => { continueExecution = false; })
                            .Unwrap(),
                        tuple => Self.Send(new AggregatorMessage(
                            commandResults, 
                            tuple.result,
                            tuple.handler,
                            tuple.components.Length,
                            tuple.components,
                            environmentDefinitions
                        )));
        }

        /// <summary>
        /// Carries one reply plus the per-request state; ResultCollection is the same mutable list
        /// for every message of a request, not a snapshot.
        /// </summary>
        internal sealed class AggregatorMessage
        {
            public List<BuildProjectComponentResult> ResultCollection { get; }
            public BuildProjectComponentResult NewResult { get; }
            public DomainEventHandler Handler { get; }
            /// <summary>
            /// Total number of components in the request; assembly starts once ResultCollection
            /// holds at least this many results.
            /// </summary>
            public int MessageCount { get; }
            public ImmutableArray<BuildableProjectComponent> ProjectComponents { get; }
            public IReadOnlyCollection<EnvironmentDefine> EnvironmentDefinitions { get; }

            internal AggregatorMessage(List<BuildProjectComponentResult> resultCollection, BuildProjectComponentResult newResult, 
                DomainEventHandler handler, int messageCount, 
                ImmutableArray<BuildableProjectComponent> projectComponents,
                IReadOnlyCollection<EnvironmentDefine> environmentDefinitions)
            {
                ResultCollection = resultCollection;
                NewResult = newResult;
                Handler = handler;
                MessageCount = messageCount;
                ProjectComponents = projectComponents;
                EnvironmentDefinitions = environmentDefinitions;
            }
        }
        
        /// <summary>
        /// Adds the reply to the shared list and assembles only when that reply completes the set.
        /// For example, with three components the first two messages only add and stop, and the
        /// third reaches a count of three and runs the rest. A cancelled token skips even the add.
        /// When the set is incomplete or cancelled, nothing is sent to the handler.
        /// </summary>
        private Task HandleAggregatorMessage(AggregatorMessage msg)
        {
            // Order matters because each builder removes its entries from one shared dictionary:
            // programs first, then tasks that must resolve links to those programs, then POUs,
            // then standard nodes from whatever remains. Linked programs are kept only inside
            // their task. The instanced nodes' names seed existNames, so standard nodes avoid
            // them. A non-empty dictionary at the end fails the build. MakeSources exceptions are
            // caught into a failure, which is posted to the footer together with the failure
            // event.
            return _cancellationAgent.CreateCancellationSource().Using(cancellation =>
                Some(FList<ProjectNodeContainer>.Empty)
                    .Where(_ => !cancellation.Token.IsCancellationRequested)
                    .Tap(_ => msg.ResultCollection.Add(msg.NewResult))
                    .Where(_ => msg.ResultCollection.Count >= msg.MessageCount)
                    .Map(projectNodes => AggregateResults(
                                msg.ResultCollection.Select(result => result.Component).ToFList(),
                                msg.ProjectComponents
                            ).Bind(components =>
                                from programs in Ok(CreateProgramNodes(components))
                                from tasks in CreateTaskNodes(components, programs)
                                let unlinkedPrograms = FilterUnlinkedPrograms(programs, tasks)
                                let instancedNodes = FList<ProjectNodeContainerInstanced>.Empty
                                    .AddRangeFirst(unlinkedPrograms)
                                    .AddRangeFirst(tasks)
                                    .AddRangeFirst(CreatePouNodes(components))
                                from standartNodes in CreateStandartNodes(components,
                                    instancedNodes.Select(node => node.InstanceName).ToList(), tasks)
                                let allNodes = instancedNodes.AddRangeFirst(standartNodes)
                                from result in components.Any()
                                    ? Failure(new InvalidOperationException())
                                    : Ok(projectNodes.AddRangeFirst(allNodes))
                                select result
                            )
                    )
                    .Tap(result => result
                        .Tap(_ => _logAgent.Send(new LogMessage(Resources.Logger_CodeGenerationStarted)))
                        .Tap(projectNodes => _logAgent.Send(new LogCompiler(
                            projectNodes,
                            FList.CreateRange<EnvironmentDefine>(msg.EnvironmentDefinitions.ToArray()))
                        ))
                        .Bind(projectNodes => TryCatch(() => _sourceGeneratorLibrary.MakeSources(
                            projectNodes,
                            msg.EnvironmentDefinitions,
                            cancellation.Token
                        )))
                        .Match(
                            files => msg.Handler.Send(Domain.Events.CodeGenerationCompleted.AsSuccess([.. files])),
                            exception => Task.WhenAll(
                                _messageBus.Send(new AddMessageToFooter(exception)),
                                msg.Handler.Send(Domain.Events.CodeGenerationCompleted.AsFailure())
                            )
                        )
                    )
            );
        }
        
        /// <summary>
        /// Pairs each requested component with the built component that has the same UniqueId and
        /// keys the pair by that id. A requested component with no matching reply fails the whole
        /// result, and replies with unknown ids are ignored. Duplicate ids among the requested
        /// components make ToDictionary throw ArgumentException. The returned dictionary is then
        /// mutated by the node builders below.
        /// </summary>
        private static Result<Dictionary<Guid, (BuildableProjectComponent source, BuildedProjectComponent result)>> AggregateResults(
            FList<BuildedProjectComponent> resultCollection,
            ImmutableArray<BuildableProjectComponent> sourceCollection)
        {
            return Ok(sourceCollection)
                .Bind(source => source.Select(
                    component => resultCollection
                        .FirstOrDefault(item => item.UniqueId == component.UniqueId)
                        .AsOption()
                        .Map(resultComponent => (component, resultComponent))
                        .ToResult(() => new InvalidOperationException())
                    )
                    .Sequence()
                    .Map(list => list.ToDictionary(tuple => tuple.component.UniqueId))
                );
        }

        /// <summary>
        /// Translates every built program into a program node and removes its entry from the
        /// dictionary passed in; entries of other kinds stay for later builders.
        /// </summary>
        private static FList<ProjectNodeProgram> CreateProgramNodes(
            Dictionary<Guid, (BuildableProjectComponent source, BuildedProjectComponent result)> unprocessedComponents)
            => unprocessedComponents.Values.Aggregate(FList<ProjectNodeProgram>.Empty, (result, tuple) =>
                tuple.result.AsOption<BuildedProgramComponent>()
                    .Map(buildedProgramComponent => Translator.From(tuple.source, buildedProgramComponent))
                    .Map(result.AddFirst)
                    .Tap(_ => unprocessedComponents.Remove(tuple.source.UniqueId))
                    .GetOrElse(() => result));

        /// <summary>
        /// Translates every built task, resolving its linked programs among the program nodes
        /// already built, and removes its entry. The accumulator is a Result, so after the first
        /// unresolved link the later tasks are skipped and that failure is returned.
        /// </summary>
        private static Result<FList<ProjectNodeTask>> CreateTaskNodes(
            Dictionary<Guid, (BuildableProjectComponent source, BuildedProjectComponent result)> unprocessedComponents,
            FList<ProjectNodeProgram> programs) => unprocessedComponents.Values
            .Aggregate(Ok(FList<ProjectNodeTask>.Empty), (result, tuple) =>
                result.Bind(list => tuple.result
                    .AsOption<BuildedTaskComponent>()
                    .Match(component => FindProgramsForTask(component.LinkedPrograms, programs)
                            .Map(array => Translator.From(tuple.source, component, array))
                            .Map(list.AddFirst)
                            .Tap(_ => unprocessedComponents.Remove(tuple.source.UniqueId)),
                        () => list))
            );

        /// <summary>
        /// Resolves links in ascending Order. Each link must match exactly one program by instance
        /// name, ignoring case, or the whole lookup fails. For example, links B (Order 2) and A
        /// (Order 1) with programs named "a" and "B" give [a, B], while two programs both named "A"
        /// fail.
        /// </summary>
        private static Result<ImmutableArray<ProjectNodeProgram>> FindProgramsForTask(
            ImmutableArray<ProgramLink> links, FList<ProjectNodeProgram> programs) =>
            links.OrderBy(link => link.Order).Select(link => Ok(programs
                    .Where(program => string.Equals(program.InstanceName, link.ProgramName,
                        StringComparison.OrdinalIgnoreCase)))
                    .Ensure(list => !list.IsEmpty, () => new InvalidOperationException())
                    .Ensure(list => list.Tail.IsEmpty, () => new InvalidOperationException())
                    .Map(list => list.Head))
                .Sequence()
                .Map(enumerable => enumerable.ToImmutableArray());

        /// <summary>
        /// Collects, ignoring case, the instance names of programs placed inside any task and keeps
        /// only the programs not among them, so a linked program is not emitted both in its task
        /// and at top level. Tasks with null Nodes contribute no names.
        /// </summary>
        private static FList<ProjectNodeProgram> FilterUnlinkedPrograms(FList<ProjectNodeProgram> programs,
            FList<ProjectNodeTask> tasks) => Some(
            tasks
                .SelectMany(task => task.Nodes?.OfType<ProjectNodeProgram>() ?? Array.Empty<ProjectNodeProgram>())
                .Select(program => program.InstanceName!)
                .ToHashSet(StringComparer.OrdinalIgnoreCase)
        ).Map(linkedProgramNames => programs
            .Where(program => !linkedProgramNames.Contains(program.InstanceName!))
            .ToFList()
        ).Unwrap();

        /// <summary>
        /// Works like CreateProgramNodes: every built POU becomes a POU node and its entry is
        /// removed.
        /// </summary>
        private static FList<ProjectNodePOU> CreatePouNodes(
            Dictionary<Guid, (BuildableProjectComponent source, BuildedProjectComponent result)> unprocessedComponents
        ) => unprocessedComponents.Values.Aggregate(FList<ProjectNodePOU>.Empty, (result, tuple) =>
            tuple.result.AsOption<BuildedPouComponent>()
                .Map(buildedPouComponent => Translator.From(tuple.source, buildedPouComponent))
                .Map(result.AddFirst)
                .Tap(_ => unprocessedComponents.Remove(tuple.source.UniqueId))
                .GetOrElse(() => result));

        /// <summary>
        /// Runs on what remains after programs, tasks and POUs, so every entry must be a standard
        /// component, and any other kind fails. Only entries without a parent start a tree;
        /// children are removed while their parent's tree is built. An entry whose parent never
        /// starts a tree stays in the dictionary and triggers the leftover failure in the caller. A
        /// failed accumulator stays failed, because it is combined with every later root.
        /// </summary>
        private Result<FList<ProjectNodeStandart>> CreateStandartNodes(
            Dictionary<Guid, (BuildableProjectComponent source, BuildedProjectComponent result)> unprocessedComponents,
            List<string> existNames, FList<ProjectNodeTask> tasks) =>
            unprocessedComponents.Values.Aggregate(Ok(FList<ProjectNodeStandart>.Empty), (list, tuple) =>
                tuple.result.AsOption<BuildedStandardComponent>().ToResult(() => new InvalidOperationException())
                    .Bind(component =>
                        Some()
                            .Where(_ => !tuple.source.ParentComponentUId.HasValue)
                            .Tap(_ => unprocessedComponents.Remove(component.UniqueId))
                            .Map(_ => CreateStandartNode(tuple.source, component, unprocessedComponents, existNames, tasks)
                                .SelectMany(
                                    standart => list,
                                    (standart, standarts) => standarts.AddFirst(standart)
                                )
                            )
                            .GetOrElse(list)));

        /// <summary>
        /// Builds one standard node by first removing and recursively building every remaining
        /// entry whose ParentComponentUId is this component's id, then building the node itself
        /// with those child trees appended. Every remaining entry is checked, so a non-standard
        /// entry fails this scan even when it is not a child.
        /// </summary>
        private Result<ProjectNodeStandart> CreateStandartNode(BuildableProjectComponent source,
            BuildedStandardComponent result,
            Dictionary<Guid, (BuildableProjectComponent source, BuildedProjectComponent result)> unprocessedComponents,
            List<string> existNames, FList<ProjectNodeTask> tasks) =>
            unprocessedComponents.Values.Aggregate(Ok(FList<ProjectNodeStandart>.Empty), (list, childComponent) =>
                childComponent.result.AsOption<BuildedStandardComponent>().ToResult(() => new InvalidOperationException())
                    .Bind(component =>
                        Some()
                            .Where(_ => childComponent.source.ParentComponentUId == source.UniqueId)
                            .Tap(_ => unprocessedComponents.Remove(childComponent.source.UniqueId))
                            .Map(_ => CreateStandartNode(childComponent.source, component, unprocessedComponents,
                                    existNames, tasks)
                                .SelectMany(
                                    standart => list,
                                    (standart, standarts) => standarts.AddFirst(standart)
                                )
                            )
                            .GetOrElse(list)))
                .Bind(childNodes => FromHierarchicalComponent(source, result, existNames, tasks, childNodes));

        /// <summary>
        /// Builds a root or child standard component, passing the recursively built child trees as
        /// extra nodes and the source's ConnectorId as VisuId.
        /// </summary>
        private Result<ProjectNodeStandart> FromHierarchicalComponent(BuildableProjectComponent source,
            BuildedStandardComponent component, List<string> existNames, FList<ProjectNodeTask> tasks,
            FList<ProjectNodeStandart> childProjectComponents) => FromComponentWithChildren(component.Name,
            source.TargetComponentId, component.Properties, component.Children, existNames, tasks, childProjectComponents, source.ConnectorId);

        /// <summary>
        /// A named nested component becomes a full standard node with its own unique instance name,
        /// but with no extra children and no VisuId.
        /// </summary>
        private Result<ProjectNodeStandart> FromNamedNestedComponent(
            NamedBuildedNestedComponent component,
            List<string> existNames, FList<ProjectNodeTask> tasks) =>
            FromComponentWithChildren(component.Name, component.TargetComponentId, component.Properties,
                component.Children, existNames, tasks, FList<ProjectNodeStandart>.Empty, null);

        /// <summary>
        /// Reserves an instance name from componentName against existNames, builds the properties,
        /// then builds the nested children in order: named ones as standard nodes and the rest as
        /// passive components, followed by additionalChildren. Any failure (no name, a bad property
        /// or a failing child) fails the node. The name is appended to existNames before the
        /// children are built, so the named children and later nodes avoid it.
        /// </summary>
        private Result<ProjectNodeStandart> FromComponentWithChildren(string componentName, string componentId,
            ImmutableArray<BaseChannelProperty> channelProperties, ImmutableArray<BuildedNestedComponent> children,
            List<string> existNames, FList<ProjectNodeTask> tasks,
            FList<ProjectNodeStandart> additionalChildren,
            string? connectorId) =>
            _generateInstanceNameService.GenerateInstanceNameBy(componentName, existNames)
                .ToResult(() => new InvalidOperationException())
                .Tap(existNames.Add)
                .Bind(instanceName => CreateProperties(channelProperties, tasks)
                    .SelectMany(properties =>
                            children.Select(child => child is NamedBuildedNestedComponent component
                                    ? FromNamedNestedComponent(component, existNames, tasks)
                                        .Map(r => (ProjectNodeContainer)r)
                                    : FromNestedComponent(child, tasks)
                                        .Map(r => (ProjectNodeContainer)r)
                                ).Sequence()
                            .Map(containers => containers.Concat(additionalChildren)),
                        (properties, nestedNodes) => new ProjectNodeStandart()
                        {
                            Id = componentId,
                            InstanceName = instanceName,
                            Properties = [.. properties],
                            Nodes = [.. nestedNodes],
                            VisuId = connectorId
                        })
                );

        /// <summary>
        /// Unnamed nested components carry only an id and properties, with no instance name and no
        /// children.
        /// </summary>
        private static Result<ProjectNodePassiveComponent> FromNestedComponent(BuildedNestedComponent component,
            FList<ProjectNodeTask> tasks) =>
            CreateProperties(component.Properties, tasks)
                .Map(properties => new ProjectNodePassiveComponent()
                {
                    Id = component.TargetComponentId,
                    Properties = properties
                });

        /// <summary>
        /// Converts top-level properties, where a channel property may carry sub-channels. Any
        /// property type other than channel or bit fails, and one failing property fails the whole
        /// set.
        /// </summary>
        private static Result<ImmutableArray<BaseProperty>> CreateProperties(
            ImmutableArray<BaseChannelProperty> properties, FList<ProjectNodeTask> tasks)
        {
            return properties.Select(
                    property => property switch
                    {
                        ChannelProperty channelProperty => CreateChannelProperty(channelProperty, tasks),
                        BitChannelProperty bitChannelProperty => CreateBitProperty(bitChannelProperty, tasks),
                        _ => new InvalidOperationException()
                    })
                .Sequence()
                .Map(enumerable => enumerable.ToImmutableArray());
        }

        /// <summary>
        /// Converts the sub-channels first, then attaches the task instance name when the value
        /// belongs to a program that a task runs.
        /// </summary>
        private static Result<BaseProperty> CreateChannelProperty(ChannelProperty property, FList<ProjectNodeTask> tasks)
        {
            var instanceName = GetSyncTaskInstanceName(property.Value, tasks);

            return instanceName.Match(
                taskInstanceName => CreateChildrenProperties(property.SubChannels, tasks)
                    .Map<BaseProperty>(array => Translator.From(property, array, taskInstanceName)),
                () => CreateChildrenProperties(property.SubChannels, tasks)
                    .Map<BaseProperty>(array => Translator.From(property, array)));
        }
            
        /// <summary>
        /// Uses the same dispatch as CreateProperties, but channel sub-channels go through
        /// CreateChildProperty, which limits nesting to one level.
        /// </summary>
        private static Result<ImmutableArray<BaseProperty>> CreateChildrenProperties(
            ImmutableArray<BaseChannelProperty> properties, FList<ProjectNodeTask> tasks)
        {
            return properties.Select(
                    property => property switch
                    {
                        ChannelProperty channelProperty => CreateChildProperty(channelProperty, tasks),
                        BitChannelProperty bitChannelProperty => CreateBitProperty(bitChannelProperty, tasks),
                        _ => new InvalidOperationException()
                    })
                .Sequence()
                .Map(enumerable => enumerable.ToImmutableArray());
        }

        /// <summary>
        /// A sub-channel must have no sub-channels of its own; one that does fails the property
        /// set. For example, channel, then sub-channel, then sub-sub-channel fails.
        /// </summary>
        private static Result<BaseProperty> CreateChildProperty(ChannelProperty property, FList<ProjectNodeTask> tasks)
        {
            return Ok(property.SubChannels.Length).Ensure(it => it == 0, () => new InvalidOperationException())
                .Bind<BaseProperty>(_ => GetSyncTaskInstanceName(property.Value, tasks).Match(
                    taskInstanceName => Translator.From(property, taskInstanceName),
                    () => Translator.From(property)
                ));
        }

        /// <summary>
        /// Bit properties have no sub-channels, so only the task instance name is resolved.
        /// </summary>
        private static Result<BaseProperty> CreateBitProperty(BitChannelProperty property, FList<ProjectNodeTask> tasks)
        {
            var instanceName = GetSyncTaskInstanceName(property.Value, tasks);

            return instanceName.Match(
                taskInstanceName => Translator.From(property, taskInstanceName),
                () => Translator.From(property));
        }

        /// <summary>
        /// Returns the instance name of the first task containing a program whose instance name
        /// plus a dot is a prefix of the variable name, ignoring case. For example, "Main.Counter"
        /// matches program "MAIN", but "MainLoop.x" does not match "Main", because the dot is part
        /// of the prefix.
        /// </summary>
        private static Option<string> GetSyncTaskInstanceName(string variableName, FList<ProjectNodeTask> taskNodes)
            => variableName.AsOption().Map(varName => taskNodes
                .FirstOrDefault(taskNode => taskNode.Nodes?.OfType<ProjectNodeProgram>().Any(program =>
                    varName.StartsWith($"{program.InstanceName}.", StringComparison.OrdinalIgnoreCase)) == true)?.InstanceName);
    }
}
