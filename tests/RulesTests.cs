/*
 * Unit tests that need no host. They check debug-flag parsing, instance-name generation,
 * Translator's copying of bus components and channel properties into application and generator
 * types, and InjectAgent's choice among Ninject bindings by metadata.
 */
using System.Collections.Immutable;
using AgentModel.Contract;
using Ninject;
using PluginsBridge.Messages;
using UniformResourceName;
using SourceChannel = SourceGenerator.PublicComponents.ChannelProperty;
using SourceBit = SourceGenerator.PublicComponents.BitProperty;

namespace ProjectBuilding.Application.Tests;

public class RulesTests
{
    /// <summary>
    /// A leading "/", "-" or "--" is accepted in any case, and any argument position counts.
    /// "debugging" is expected to fail, so the whole argument must be the flag. No arguments gives
    /// false.
    /// </summary>
    [Theory]
    [InlineData(true, "/debug")]
    [InlineData(true, "-DEBUG")]
    [InlineData(true, "x", "--Debug")]
    [InlineData(false, "debugging")]
    [InlineData(false)]
    public void CommandLineArguments_FindDebugWhateverItsPrefixAndCase(bool expected, params string[] args)
    {
        Assert.Equal(expected, new CommandLineArguments(args).IsDebug);
    }

    [Fact]
    public void CommandLineArguments_TakeNullAsNoArguments()
    {
        Assert.False(new CommandLineArguments(null).IsDebug);
    }

    /// <summary>
    /// A free name comes back unchanged. Otherwise the lowest unused suffix is taken, matching
    /// without regard to case: with Pump, pump_1 and PUMP_3 taken, 2 is the first free suffix.
    /// "pump_" carries no number, so 1 stays free. Spaces and parentheses are compared literally,
    /// and the result keeps the casing of the requested name.
    /// </summary>
    [Theory]
    [InlineData("Pump", new[] { "Valve" }, "Pump")]
    [InlineData("Pump", new[] { "Pump", "pump_1", "PUMP_3" }, "Pump_2")]
    [InlineData("Pump", new[] { "PUMP", "pump_" }, "Pump_1")]
    [InlineData("Pump (A)", new[] { "Pump (A)", "pump (a)_1" }, "Pump (A)_2")]
    public void InstanceName_KeepsAFreeNameElseTakesTheLowestFreeSuffixIgnoringCase(string name, string[] taken,
        string expected)
    {
        Assert.Equal(expected, new GenerateInstanceNameService().GenerateInstanceNameBy(name, taken).Unwrap());
    }

    [Fact]
    public void Translator_CopiesTheBusComponentsIntoTheApplicationMessages()
    {
        var urn = new Urn("urn:plugin:io");
        var parent = Guid.NewGuid();
        var id = Guid.NewGuid();

        var component = Translator.From(new ProjectBuilding.Messages.ProjectComponent(id, urn));
        var buildable = Translator.From(
            new ProjectBuilding.Messages.BuildableProjectComponent(id, "DI8", "c1", urn, parent));

        Assert.Equal((id, urn), (component.UniqueId, component.PluginUrn));
        // Casting to Guid? makes the expected tuple's type match the nullable ParentComponentUId.
        Assert.Equal((id, "DI8", "c1", urn, (Guid?)parent), (buildable.UniqueId, buildable.TargetComponentId,
            buildable.ConnectorId, buildable.PluginUrn, buildable.ParentComponentUId));
    }

    [Fact]
    public void Translator_CopiesNestedSubChannelsAndKeepsTheBitmaskChannelIdOfBits()
    {
        var channel = new ChannelProperty
        {
            ChannelId = "ch", Value = "Main.x", DefaultValue = "0", IsSwitchableAsInput = true,
            SubChannels =
            [
                new ChannelProperty
                {
                    ChannelId = "sub", Value = "1",
                    SubChannels = [new BitChannelProperty { BitmaskChannelId = "mask", BitNumber = 3, Value = "b" }]
                }
            ]
        };

        var result = Translator.From(channel);

        // IsSwitchableAsInput is expected to become ForcedAsInput, and ChannelId to become Id.
        Assert.Equal(("ch", "Main.x", "0", true), (result.Id, result.Value, result.DefaultValue, result.ForcedAsInput));
        var sub = Assert.IsType<SourceChannel>(Assert.Single(result.SubProperties));
        Assert.Equal(("sub", "1"), (sub.Id, sub.Value));
        var bit = Assert.IsType<SourceBit>(Assert.Single(sub.SubProperties));
        // A bit's Id is expected from BitmaskChannelId, two levels down. SyncTask stays null
        // because Translator alone does not assign it.
        Assert.Equal(("mask", 3, "b"), (bit.Id, bit.BitNumber, bit.Value));
        Assert.Null(bit.SyncTask);
    }

    [Fact]
    public void Translator_RefusesASubChannelOfAnUnknownKind()
    {
        // A sub-channel that is neither ChannelProperty nor BitChannelProperty is expected to make
        // Translator throw InvalidOperationException.
        var channel = new ChannelProperty { ChannelId = "ch", SubChannels = [new OtherChannelProperty()] };

        Assert.Throws<InvalidOperationException>(() => Translator.From(channel));
    }

    [Fact]
    public void InjectAgent_PicksTheBindingWhoseMetadataHoldsTheAskedAgentType()
    {
        // A bare kernel without the module holds two bindings of the same service that differ only
        // in metadata stored under the attribute's full type name. AgentUser's parameter asks for
        // GenerateCodeService, so it must get "generator" and not "dispatcher".
        using var kernel = new StandardKernel();
        var key = typeof(InjectAgentAttribute).FullName!;
        kernel.Bind<IAgent<object>>().To<NamedAgent>().WithMetadata(key, InjectingAgentType.ProjectBuildingMessageDispatcher)
            .WithConstructorArgument("name", "dispatcher");
        kernel.Bind<IAgent<object>>().To<NamedAgent>().WithMetadata(key, InjectingAgentType.GenerateCodeService)
            .WithConstructorArgument("name", "generator");

        Assert.Equal("generator", ((NamedAgent)kernel.Get<AgentUser>().Agent).Name);
    }

    /// <summary>
    /// A channel kind that Translator does not know.
    /// </summary>
    private sealed class OtherChannelProperty : BaseChannelProperty;

    private sealed class NamedAgent(string name) : IAgent<object>
    {
        public string Name { get; } = name;
        public Task Send(object message) => Task.CompletedTask;
    }

    private sealed class AgentUser([InjectAgent(InjectingAgentType.GenerateCodeService)] IAgent<object> agent)
    {
        public IAgent<object> Agent { get; } = agent;
    }
}
