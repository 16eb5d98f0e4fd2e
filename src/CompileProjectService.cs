/*
 * Compiles a project's in-memory source files and reports the outcome to the request's own
 * handler. Handle puts output in a Build folder beside the project file and uses a scratch folder
 * under the bin catalog, named by process id. It clears the scratch folder, writes the sources
 * into it in parallel through SaveFiles, then runs the compiler from scratch to output. Success
 * sends the output directory and any failure in the chain sends a failure notice. Failed writes
 * are also posted to the footer over the message bus.
 */
using AgentModel.Contract;

using FunctionalProgramming;

using MessageBus;

using Open.ChannelExtensions;

using JalmenexAlta.Messages.Commands;

using ProjectBuilding.Application.Domain.Events;
using ProjectBuilding.Application.Messages;

using SourceGenerator.PublicComponents;

using System.Globalization;
using System.Threading.Channels;

namespace ProjectBuilding.Application
{
    internal class CompileProjectService : ICompileProjectService
    {
        private readonly IRunCompiler _runCompiler;
        private readonly IDeleteDirectory _deleteDirectory;
        private readonly ISaveFileToDirectory _saveFileToDirectory;
        private readonly IMessageBus _messageBus;
        private readonly AgentModel.Implementations.ICancellationAgent _cancellationAgent;
        public CompileProjectService(IRunCompiler runCompiler,
            IAgent<Exception> errorHandler,
            IDeleteDirectory deleteDirectory,
            ISaveFileToDirectory saveFileToDirectory,
            IMessageBus messageBus,
            AgentModel.Implementations.ICancellationAgent cancellationAgent)
        {
            _runCompiler = runCompiler;
            _deleteDirectory = deleteDirectory;
            _saveFileToDirectory = saveFileToDirectory;
            _messageBus = messageBus;
            _cancellationAgent = cancellationAgent;
        }

        /// <summary>
        /// Each Bind step runs only if the previous Result succeeded, and the agent's cancellation
        /// source is scoped to the delete, save and compile steps.
        /// </summary>
        public Task Handle(CompileSourceFiles c)
        {
            // Example: project C:\p\app.proj gives output C:\p\Build, and process 4120 gives
            // scratch folder <BinCatalog>\4120, so separate processes never share one scratch
            // folder.
            return Prelude.Ok(Path.Combine(Path.GetDirectoryName(c.ProjectFileName)!, "Build")).Bind(outputDirectory =>
                    Prelude.Ok(Path.Combine(PathExtensions.BinCatalog,
                            Environment.ProcessId.ToString(CultureInfo.InvariantCulture)))
                        .Bind(basePath => TaskEx.Using(_cancellationAgent.CreateCancellationSource(), cancellation =>
                                _deleteDirectory.Delete(basePath)
                                    .Bind(_ => SaveFiles(c.SourceFiles, basePath, cancellation.Token), cancellation.Token)
                                    .Bind(_ => _runCompiler.Run(basePath, outputDirectory)
                                        .Map(compiled => outputDirectory, CancellationToken.None), cancellation.Token)),
                            CancellationToken.None),
                    CancellationToken.None)
                .Match(
                    outputDirectory => c.Handler.Send(SourceFilesCompilingCompleted.AsSuccess(outputDirectory)),
                    _ => c.Handler.Send(SourceFilesCompilingCompleted.AsFailure()),
                    CancellationToken.None);
        }

        /// <summary>
        /// Folds the per-file results into one Result: the first failure is kept and later results
        /// cannot overwrite it.
        /// </summary>
        private Task<Result<Unit>> SaveFiles(IReadOnlyCollection<SourceFile> sourceFiles, string basePath, CancellationToken token)
        {
            return Prelude.TryCatch(async () =>
            {
                Result<Unit> commonResult = Prelude.Ok(Unit.Default);
                char[] separator = ['\\', '/'];
                // Names are split on either slash kind, empty segments dropped, and rejoined with
                // the platform separator; "src//a\b.cs" becomes src/a/b.cs under basePath on
                // Linux.
                var source = Channel.CreateUnbounded<(string Path, byte[] Data)>().Source(sourceFiles.Select(item => (Path.Combine(basePath, string.Join(Path.DirectorySeparatorChar, item.Name.Split(separator, StringSplitOptions.RemoveEmptyEntries))), item.Source)), token);
                // One worker per logical processor sets how many saves PipeAsync may run at once.
                var workers = Environment.ProcessorCount;
                Func<(string Path, byte[] Data), ValueTask<Result<Unit>>> writerAsync = async (tuple) =>
                {
                    return await _saveFileToDirectory.Save(tuple.Path, tuple.Data);
                };

                await source.PipeAsync(workers, writerAsync, cancellationToken: token).ReadAllAsync(async (result) =>
                {
                    // While commonResult is still Ok it takes this result; once it has failed it
                    // stays failed.
                    commonResult = commonResult.Bind(_ => result);
                    // Every failed write is shown in the footer, so errors after the first are
                    // still reported.
                    await result.MatchError((ex) => _messageBus.Send(new AddMessageToFooter(ex)));
                }, token);

                return commonResult;
            }, token);
        }
    }
}
