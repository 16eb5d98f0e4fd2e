/*
 * Turns a GenerateCode request into generated source files. Each project component is sent to its
 * plugin as a separate build command with a one-shot reply channel. Each successful reply is
 * posted back to this agent as an AggregatorMessage. The first failed reply reports failure and
 * stops later replies from being handled. Replies of one request share a result list. Once the
 * list holds as many results as there were components, the results are paired with their sources
 * and turned into a node tree of programs, tasks, POUs and hierarchical standard components. The
 * source generator library turns that tree and the request's environment defines into files, or a
 * failure, which is sent to the request's handler.
 */
using MessageBus;
using FunctionalProgramming;
using AgentModel;
using SourceGenerator;
using SourceGenerator.Infrastructure;
using SourceGenerator.PublicComponents;
using System.Collections.Immutable;
using AgentModel.Implementations;
using AgentModel.Contract;
using ProjectBuilding.Application.Domain.Events;
using PluginsBridge.Messages;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProjectBuilding.Application.Messages;
using ProjectBuilding.Application.Properties;
namespace ProjectBuilding.Application;

/// <summary>
/// Оркестратор генерции кода
/// </summary>
internal class GenerateCodeService : BaseAgent
{
	private readonly ISourceGeneratorLibrary _sourceGeneratorLibrary;
	private readonly IMessageBus _messageBus;
	/// <summary>
	/// Passed to the base class, and also sent any exception thrown by MakeSources.
	/// </summary>
	private readonly IAgent<Exception> _errorHandler;
	private readonly ICancellationAgent _cancellationAgent;
	private readonly IReturnAddress _returnAddress;
	private readonly IAgent<LogMessage> _logAgent;
	/// <summary>
	/// One instance is used for every request; the list of names already taken is passed in on each
	/// call.
	/// </summary>
	private readonly GenerateInstanceNameService _generateInstanceNameService = new GenerateInstanceNameService();

	public GenerateCodeService(
		ISourceGeneratorLibrary sourceGeneratorLibrary,
		IMessageBus messageBus,
		IAgent<Exception> errorHandler,
		ICancellationAgent cancellationAgent,
		IReturnAddress returnAddress,
		IAgent<LogMessage> logAgent)
		: base(errorHandler)
	{
		_sourceGeneratorLibrary = sourceGeneratorLibrary;
		_messageBus = messageBus;
		_errorHandler = errorHandler;
		_cancellationAgent = cancellationAgent;
		_returnAddress = returnAddress;
		_logAgent = logAgent;

		// Build replies come back as AggregatorMessage sent to Self, so aggregation runs in this
		// agent's own handler rather than in the reply callback.
		RegisterHandler<GenerateCode>(HandleGenerateCode);
		RegisterHandler<AggregatorMessage>(HandleAggregatorMessage);
	}

	/// <summary>
	/// Carries one successful build reply back to this agent. ResultCollection is the same list
	/// instance for every message of one request, so each message adds to what earlier ones
	/// collected. MessageCount is the number of components the request started with.
	/// </summary>
	internal sealed class AggregatorMessage(
		List<BuildProjectComponentResult> resultCollection,
		BuildProjectComponentResult newResult,
		DomainEventHandler handler,
		int messageCount,
		ImmutableArray<BuildableProjectComponent> projectComponents,
		IReadOnlyCollection<EnvironmentDefine> environmentDefinitions) {
		public List<BuildProjectComponentResult> ResultCollection { get; } = resultCollection;

		public BuildProjectComponentResult NewResult { get; } = newResult;
		public DomainEventHandler Handler { get; } = handler;
		public int MessageCount { get; } = messageCount;
		public ImmutableArray<BuildableProjectComponent> ProjectComponents { get; } = projectComponents;
		public IReadOnlyCollection<EnvironmentDefine> EnvironmentDefinitions { get; } = environmentDefinitions;
	}

	private Task HandleGenerateCode(GenerateCode c)
	{
		// With no components nothing is built, and success is reported with no files.
		if (c.ProjectComponents.Length == 0)
		{
			return c.Handler.Send(CodeGenerationCompleted.AsSuccess([]));
		}

		// These four defines go unchanged to the logger and to MakeSources.
		var environmentDefinitions = new[]
		{
			new EnvironmentDefine(@"project_ID", c.ProjectUniqueId.ToString()),
			new EnvironmentDefine(@"target_ID", c.TargetUniqueId),
			new EnvironmentDefine(@"target_version", c.TargetVersion),
			new EnvironmentDefine(@"project_rev", c.ProjectRevision),
		};
		// Both are shared by every reply callback of this request. commandResults becomes each
		// AggregatorMessage's ResultCollection. continueExecution is cleared on the first failed
		// reply, so later replies are dropped.
		var commandResults = new List<BuildProjectComponentResult>();
		bool continueExecution = true;

		// Replies are not awaited here; they arrive later through the channels created in
		// SendBuildCommand.
		return Task.WhenAll(
			c.ProjectComponents.Select(
				component => SendBuildCommand(c.Handler, c.ProjectComponents, component)));

		Task SendBuildCommand(DomainEventHandler handler, ImmutableArray<BuildableProjectComponent> components, BuildableProjectComponent projectComponent)
		{
			// Each component gets its own single-message reply channel, and that channel's header
			// travels in the command so the reply reaches the callback here. The callback forwards
			// the reply only while continueExecution is still true.
			return Prelude.Some(_returnAddress.CreateSingleMessageChannel<BuildProjectComponentResult>(result =>
				Prelude.Some(continueExecution)
					.Where(continueEx => continueEx)
					.Tap(_ => HandleBuildResult(handler, components, result))))
				.Tap(returnChannel => _messageBus.Send(new BuildProjectComponentCommand(
						_returnAddress.CreateHeader(returnChannel),
						projectComponent.UniqueId,
						projectComponent.PluginUrn)));
		}

		Task HandleBuildResult(DomainEventHandler handler, ImmutableArray<BuildableProjectComponent> components, BuildProjectComponentResult result)
		{
			// A failed reply sends failure to the handler and then clears continueExecution. A
			// successful one is posted to Self with components.Length as the count to reach, for
			// example 3 for three components.
			return TaskEx.AsTask(
					Prelude.Some((handler, components, result)))
				.IfElse(
					tuple => tuple.result.IsFailure,
					tuple => Prelude.Some(tuple.handler.Send(CodeGenerationCompleted.AsFailure()))
						.Tap(_ => continueExecution = false)
						.Unwrap(),
					tuple => Self.Send(new AggregatorMessage(
						commandResults,
						tuple.result,
						tuple.handler,
						tuple.components.Length,
						tuple.components,
						environmentDefinitions)));
		}
	}

	/// <summary>
	/// Each message adds its result to the shared list. Only the message that brings the list up to
	/// MessageCount builds the tree: with three components, the first two messages stop at the
	/// count check and the third goes on. If cancellation is already requested, the message stops
	/// before its result is added.
	/// </summary>
	private Task HandleAggregatorMessage(AggregatorMessage msg)
	{
		// AggregateResults yields a dictionary of all components, and each helper removes the
		// entries it turns into nodes, so the order matters. Programs come first, then tasks,
		// which need the program nodes, then POUs, and standard components last, since
		// CreateStandartNodes throws on any other kind. Programs linked to a task are dropped from
		// the top level, and standard nodes are given the instance names already used. Any entry
		// still left afterwards, such as a standard component whose parent is absent, throws
		// InvalidOperationException.
		return TaskEx.Using(
			_cancellationAgent.CreateCancellationSource(),
			cancellation => Prelude.Some(FList<ProjectNodeContainer>.Empty)
				.Where(_ => !cancellation.Token.IsCancellationRequested)
				.Tap(_ => msg.ResultCollection.Add(msg.NewResult))
				.Where(_ => msg.ResultCollection.Count >= msg.MessageCount)
				.Bind(projectNodes => Prelude.Some(AggregateResults(
						msg.ResultCollection.Select(result => result.Component).ToFList(),
						msg.ProjectComponents))
					.Bind(components => Prelude.Some(CreateProgramNodes(components))
						.Map(programs => (programs, tasks: CreateTaskNodes(components, programs)))
						.Map(tuple => tuple with
						{
							programs = FilterUnlinkedPrograms(tuple.programs, tuple.tasks)
						})
						.Map(tuple => (tuple.tasks, nodes: FList<ProjectNodeContainerInstanced>.Empty
							.AddRangeFirst(tuple.programs)
							.AddRangeFirst(tuple.tasks)
							.AddRangeFirst(CreatePouNodes(components))))
						.Map(tuple => tuple.nodes.AddRangeFirst(CreateStandartNodes(
							components,
							tuple.nodes.Select(node => node.InstanceName).ToList(),
							tuple.tasks)))
						.Map(nodes => projectNodes.AddRangeFirst(nodes))
						.If(_ => components.Any(), _ => throw new InvalidOperationException())))
				.Tap(_ => _logAgent.Send(new LogMessage(Properties.Resources.Logger_CodeGenerationStarted)))
				.Tap(projectNodes => _logAgent.Send(new LogCompiler(projectNodes, msg.EnvironmentDefinitions.ToFList())))
				.Tap(projectNodes =>
				{
					// Exceptions from MakeSources are caught into a Result, so a generator failure
					// is reported to the handler as a failure instead of escaping.
					Result<IEnumerable<SourceFile>> data = Prelude.TryCatch(() =>
						_sourceGeneratorLibrary.MakeSources(projectNodes, msg.EnvironmentDefinitions, cancellation.Token));

					return data.Match(
						files => msg.Handler.Send(CodeGenerationCompleted.AsSuccess([.. files])),
						async ex =>
						{
							// On failure the exception goes to the error handler and a failure
							// goes to the request's handler, both sent together.
							await Task.WhenAll(
								_errorHandler.Send(ex),
								msg.Handler.Send(CodeGenerationCompleted.AsFailure()))
								.ConfigureAwait(false);
						});
				}));
	}

	/// <summary>
	/// Pairs each requested component with the built result that has the same UniqueId and keys the
	/// pair by that id. A component with no result throws InvalidOperationException. Results
	/// matching no component are ignored, and if two results share an id the first one is used. Two
	/// requested components with the same id make ToDictionary throw.
	/// </summary>
	private static Dictionary<Guid, (BuildableProjectComponent, BuildedProjectComponent)> AggregateResults(
		FList<BuildedProjectComponent> resultCollection,
		ImmutableArray<BuildableProjectComponent> sourceCollection) =>
		Prelude.Some(sourceCollection)
			.Map(source => source.Select(component =>
				resultCollection.FirstOrDefault(item => item.UniqueId == component.UniqueId)
					.AsOption()
					.Map(resultComponent => (component, resultComponent))
					.GetOrElse(() => throw new InvalidOperationException())).ToFList())
			.Map(list => list.ToDictionary(tuple => tuple.Item1.UniqueId))
			.GetOrElse(() => throw new InvalidOperationException());

	/// <summary>
	/// Takes only entries whose result is a BuildedProgramComponent, translates them and removes
	/// them from the dictionary; other entries are left for later helpers.
	/// </summary>
	private static FList<ProjectNodeProgram> CreateProgramNodes(
		Dictionary<Guid, (BuildableProjectComponent source, BuildedProjectComponent result)> unprocessedComponents)
	{
		return unprocessedComponents.Values.Aggregate(
			FList<ProjectNodeProgram>.Empty,
			(result, tuple) => tuple.result
				.AsOption<BuildedProgramComponent>()
				.Map(buildedProgramComponent => Translator.From(
					tuple.source,
					buildedProgramComponent))
				.Map(result.AddFirst)
				.Tap(_ => unprocessedComponents.Remove(tuple.source.UniqueId))
				.GetOrElse(() => result));
	}

	/// <summary>
	/// Works like CreateProgramNodes for BuildedTaskComponent entries; each task node holds the
	/// program nodes it links, found by FindProgramsForTask.
	/// </summary>
	private static FList<ProjectNodeTask> CreateTaskNodes(
		Dictionary<Guid, (BuildableProjectComponent source, BuildedProjectComponent result)> unprocessedComponents,
		FList<ProjectNodeProgram> programs)
	{
		return unprocessedComponents.Values.Aggregate(
			FList<ProjectNodeTask>.Empty,
			(result, tuple) => tuple.result
				.AsOption<BuildedTaskComponent>()
				.Map(buildedTaskComponent => Translator.From(
					tuple.source,
					buildedTaskComponent,
					FindProgramsForTask(buildedTaskComponent.LinkedPrograms, programs)))
				.Map(result.AddFirst)
				.Tap(_ => unprocessedComponents.Remove(tuple.source.UniqueId))
				.GetOrElse(() => result));
	}

	/// <summary>
	/// Returns the linked programs sorted by link Order, matching ProgramName to InstanceName while
	/// ignoring case; links with orders 2 and 1 put the order-1 program first. A name that matches
	/// no program, or more than one, throws InvalidOperationException.
	/// </summary>
	private static ImmutableArray<ProjectNodeProgram> FindProgramsForTask(ImmutableArray<ProgramLink> links, FList<ProjectNodeProgram> programs)
	{
		List<ProjectNodeProgram> nodes = [];
		foreach (var node in links
			.OrderBy(link => link.Order)
			.Select(link => programs.SingleOrDefault(program => 
			string.Equals(program.InstanceName, link.ProgramName, StringComparison.OrdinalIgnoreCase)) ?? throw new InvalidOperationException()))
		{
			nodes.Add(node);
		}

		return [.. nodes];
	}

	/// <summary>
	/// Drops every program that appears inside some task's Nodes, compared by instance name
	/// ignoring case, so a linked program is emitted only under its task. A task with null Nodes
	/// links nothing.
	/// </summary>
	private static FList<ProjectNodeProgram> FilterUnlinkedPrograms(
		FList<ProjectNodeProgram> programs,
		FList<ProjectNodeTask> tasks)
	{
		return Prelude.Some(tasks.SelectMany(task => task.Nodes ?? []).OfType<ProjectNodeProgram>()
			.Select(program => program.InstanceName)
			.ToHashSet(StringComparer.OrdinalIgnoreCase))
			.Map(linkedProgramNames => programs.Where(program => !linkedProgramNames.Contains(program.InstanceName)).ToFList())
			.Unwrap();
	}

	/// <summary>
	/// Works like CreateProgramNodes for BuildedPouComponent entries.
	/// </summary>
	private static FList<ProjectNodePOU> CreatePouNodes(
		Dictionary<Guid, (BuildableProjectComponent source, BuildedProjectComponent result)> unprocessedComponents)
	{
		return unprocessedComponents.Values.Aggregate(
			FList<ProjectNodePOU>.Empty,
			(result, tuple) => tuple.result
				.AsOption<BuildedPouComponent>()
				.Map(buildedPouComponent => Translator.From(
					tuple.source,
					buildedPouComponent))
				.Map(result.AddFirst)
				.Tap(_ => unprocessedComponents.Remove(tuple.source.UniqueId))
				.GetOrElse(() => result));
	}

	/// <summary>
	/// Every entry left at this point must be a BuildedStandardComponent, or
	/// InvalidOperationException is thrown. Only roots, which have no ParentComponentUId, are built
	/// here. Each root is removed by its result's UniqueId, which AggregateResults made equal to
	/// the source's. Its descendants are built and removed by CreateStandartNode.
	/// </summary>
	private FList<ProjectNodeStandart> CreateStandartNodes(
		Dictionary<Guid, (BuildableProjectComponent source, BuildedProjectComponent result)> unprocessedComponents,
		List<string> existNames,
		FList<ProjectNodeTask> tasks)
	{
		return unprocessedComponents.Values.Aggregate(
			FList<ProjectNodeStandart>.Empty,
			(list, tuple) => tuple.result
				.AsOption<BuildedStandardComponent>()
				.ThrowIfNone<InvalidOperationException>()
				.Where(_ => !tuple.source.ParentComponentUId.HasValue)
				.Tap(component => unprocessedComponents.Remove(component.UniqueId))
				.Map(hierarchicalComponent => CreateStandartNode(
						tuple.source,
						hierarchicalComponent,
						unprocessedComponents,
						existNames,
						tasks))
				.Map(list.AddFirst)
				.GetOrElse(() => list));
	}

	/// <summary>
	/// Builds the children first. Every remaining standard entry whose ParentComponentUId equals
	/// this source's UniqueId is removed and built recursively, so the whole subtree leaves the
	/// dictionary. Because children are built before FromHierarchicalComponent picks this node's
	/// name, descendants take their instance names first.
	/// </summary>
	private ProjectNodeStandart CreateStandartNode(
		BuildableProjectComponent source,
		BuildedStandardComponent result,
		Dictionary<Guid, (BuildableProjectComponent source, BuildedProjectComponent result)> unprocessedComponents,
		List<string> existNames,
		FList<ProjectNodeTask> tasks)
	{
		return Prelude.Some(unprocessedComponents.Values.Aggregate(
			FList<ProjectNodeStandart>.Empty,
			(list, childComponent) => childComponent.result
				.AsOption<BuildedStandardComponent>().ThrowIfNone<InvalidOperationException>()
				.Where(_ => childComponent.source.ParentComponentUId == source.UniqueId)
				.Tap(_ => unprocessedComponents.Remove(childComponent.source.UniqueId))
				.Map(hierarchicalComponent => CreateStandartNode(
					childComponent.source,
					hierarchicalComponent,
					unprocessedComponents,
					existNames,
					tasks))
				.Map(list.AddFirst)
				.GetOrElse(list))).Map(childNodes => FromHierarchicalComponent(source, result, existNames, tasks, childNodes)).Unwrap();
	}

	/// <summary>
	/// Takes the name, properties and nested children from the built result, but the Id and
	/// ConnectorId from the requested component.
	/// </summary>
	private ProjectNodeStandart FromHierarchicalComponent(
		BuildableProjectComponent source,
		BuildedStandardComponent component,
		List<string> existNames,
		FList<ProjectNodeTask> tasks,
		FList<ProjectNodeStandart> childProjectComponents)
	{
		return FromComponentWithChildren(
			component.Name,
			source.TargetComponentId,
			component.Properties,
			component.Children,
			existNames,
			tasks,
			childProjectComponents,
			source.ConnectorId);
	}

	/// <summary>
	/// A named nested child gets its own instance name and nested children, but no connector and no
	/// hierarchical children.
	/// </summary>
	private ProjectNodeStandart FromNamedNestedComponent(
		NamedBuildedNestedComponent component,
		List<string> existNames,
		FList<ProjectNodeTask> tasks)
	{
		return FromComponentWithChildren(
			component.Name,
			component.TargetComponentId,
			component.Properties,
			component.Children,
			existNames,
			tasks,
			[]);
	}

	/// <summary>
	/// Instance names are unique only within the shared name list. A node's name is added to that
	/// list before its children are built, so that its named children, later siblings and parents
	/// get different names.
	/// </summary>
	private ProjectNodeStandart FromComponentWithChildren(
		string componentName,
		string componentId,
		ImmutableArray<PluginsBridge.Messages.ChannelProperty> properties,
		ImmutableArray<BuildedNestedComponent> children,
		List<string> existNames,
		FList<ProjectNodeTask> tasks,
		FList<ProjectNodeStandart> additionalChildren,
		string? connectorId = null)
	{
		// The chosen name goes into the shared list at once, so every node named later in this
		// request is checked against it. If no name is returned, InvalidOperationException is
		// thrown.
		Option<string> instanceNameResult = _generateInstanceNameService.GenerateInstanceNameBy(componentName, existNames);
		instanceNameResult = instanceNameResult.ThrowIfNone<InvalidOperationException>().Tap(existNames.Add);

		return instanceNameResult
			.Bind(instanceName => Prelude.Some((CreateProperties(properties, tasks),
				children.Select<BuildedNestedComponent, ProjectNodeContainer>(child =>
				{
					// Named nested children become standard nodes with instance names; unnamed
					// ones become passive components without a name. Hierarchical children are
					// appended after all nested ones.
					if (child is NamedBuildedNestedComponent namedChild)
						return FromNamedNestedComponent(namedChild, existNames, tasks);
					else
						return FromNestedComponent(child, tasks);
				}).Concat(additionalChildren)))
					.Map(tuple => new ProjectNodeStandart()
					{
						Id = componentId,
						InstanceName = instanceName,
						Properties = [.. tuple.Item1],
						Nodes = [.. tuple.Item2],
						VisuId = connectorId,
					}))
			.Unwrap();
	}

	/// <summary>
	/// Passive nodes carry only the target id and properties; no instance name is generated for
	/// them.
	/// </summary>
	private static ProjectNodePassiveComponent FromNestedComponent(
		BuildedNestedComponent component,
		FList<ProjectNodeTask> tasks)
	{
		return Prelude.Some(CreateProperties(component.Properties, tasks))
			.Map(properties =>
				new ProjectNodePassiveComponent()
				{
					Id = component.TargetComponentId,
					Properties = properties
				})
			.Unwrap();
	}

	/// <summary>
	/// Each top-level property keeps its sub-channels. A property whose Value names a variable of a
	/// program inside a task also records that task's instance name.
	/// </summary>
	private static ImmutableArray<SourceGenerator.PublicComponents.ChannelProperty> CreateProperties(
		ImmutableArray<PluginsBridge.Messages.ChannelProperty> properties,
		FList<ProjectNodeTask> tasks)
	{
		List<SourceGenerator.PublicComponents.ChannelProperty> nodes = [];
		foreach (var node in properties.Select(property =>
			GetSyncTaskInstanceName(property.Value, tasks)
				.Match(taskInstanceName => Translator.From(
						property,
						CreateChildrenProperties(property.SubChannels.ToImmutableArray(), tasks),
						taskInstanceName),
					() => Translator.From(
						property,
						CreateChildrenProperties(property.SubChannels.ToImmutableArray(), tasks)))))
		{
			nodes.Add(node);
		}

		return [.. nodes];
	}

	/// <summary>
	/// Sub-channels may not have sub-channels of their own: a non-zero count throws
	/// InvalidOperationException, so properties are at most two levels deep.
	/// </summary>
	private static ImmutableArray<SourceGenerator.PublicComponents.ChannelProperty> CreateChildrenProperties(
		ImmutableArray<PluginsBridge.Messages.ChannelProperty> properties,
		FList<ProjectNodeTask> tasks)
	{
		List<SourceGenerator.PublicComponents.ChannelProperty> nodes = [];
		foreach (var node in properties.Select(property =>
			Prelude.Some(property.SubChannels.Count)
				.Where(subChannelsCount => subChannelsCount == 0)
				.OrElse(() => throw new InvalidOperationException())
				.Bind(_ => GetSyncTaskInstanceName(property.Value, tasks))
				.Match(
					taskInstanceName => Translator.From(property, taskInstanceName),
					() => Translator.From(property))))
		{
			nodes.Add(node);
		}

		return [.. nodes];
	}

	/// <summary>
	/// Finds the first task holding a program whose instance name plus a dot starts the variable
	/// name, ignoring case. With a task FastTask linking program MAIN, the value Main.Counter gives
	/// FastTask, while MAINX.Counter does not match. Tasks with null Nodes never match.
	/// </summary>
	private static Option<string> GetSyncTaskInstanceName(string variableName, FList<ProjectNodeTask> taskNodes)
	{
		return variableName.AsOption()
			.Map(varName => taskNodes.FirstOrDefault(taskNode => taskNode.Nodes?.OfType<ProjectNodeProgram>().Any(program => varName.StartsWith($"{program.InstanceName}.", StringComparison.OrdinalIgnoreCase)) ?? false)?.InstanceName);
	}
}
