// Stands in for the tracker's message server: accepts clients on the named pipe and
// answers each request line with responses, then an end or an error message.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Common.Export.Messaging;
using Finkit.ManicTime.Common.Messaging;
using Newtonsoft.Json.Linq;

namespace TrackerStub
{
    public class TrackerServer
    {
        private readonly string _pipeName;

        public TrackerServer(string pipeName)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Serves clients until the token is cancelled, then throws OperationCanceledException.
        /// The next pipe instance is made as soon as one connects, so the pipe stays open between
        /// clients.
        /// </summary>
        public async Task RunAsync(CancellationToken cancellationToken)
        {
            while (true)
            {
                var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await pipe.WaitForConnectionAsync(cancellationToken);
                }
                catch
                {
                    pipe.Dispose();
                    throw;
                }
                _ = ServeAsync(pipe, cancellationToken);
            }
        }

        private static async Task ServeAsync(NamedPipeServerStream pipe, CancellationToken cancellationToken)
        {
            using (pipe)
            {
                try
                {
                    await AnswerRequestsAsync(pipe, cancellationToken);
                }
                catch (IOException)
                {
                    // The client went away mid-exchange (writing to it failed).
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private static async Task AnswerRequestsAsync(Stream pipe, CancellationToken cancellationToken)
        {
            using var reader = new StreamReader(pipe, new UTF8Encoding(false), false, 1024, leaveOpen: true);
            using var writer = new StreamWriter(pipe, new UTF8Encoding(false), 1024, leaveOpen: true);
            Message request;
            while ((request = await Message.ReadAsync(reader, cancellationToken)) != null)
            {
                Message answer;
                try
                {
                    if (request.Type != nameof(ExportActivityRequest))
                    {
                        throw new NotSupportedException($"Unknown request: {request.Type}");
                    }
                    await ActivityExporter.ExportAsync(
                        request.Body.ToObject<ExportActivityRequest>(),
                        progress => new Message { Kind = MessageKind.Response, Body = JToken.FromObject(progress) }.WriteAsync(writer, cancellationToken),
                        cancellationToken);
                    answer = new Message { Kind = MessageKind.End };
                }
                catch (Exception exception) when (!(exception is OperationCanceledException))
                {
                    answer = new Message { Kind = MessageKind.Error, Error = new ExceptionInfo { Message = exception.Message } };
                }
                await answer.WriteAsync(writer, cancellationToken);
            }
        }
    }
}
