/*
 * Connects to a local named pipe and runs request/response exchanges over it as JSON text lines.
 * ConnectAsync must succeed first, because it creates the pipe, reader and writer that
 * EnumerateAsync and DisconnectAsync use. One exchange writes a single Request message and then
 * reads messages until an End, an error, the end of the stream, or the callback asks to stop.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Common.Messaging
{
    /// <summary>
    /// Talks to the running tracker over a local named pipe, one JSON message per line.
    /// </summary>
    public class MessageClient
    {
        /// <summary>
        /// Pipe name used when the constructor is given none.
        /// </summary>
        public const string PipeName = "Tracker.Messages";

        private readonly string _pipeName;
        private NamedPipeClientStream _pipe;
        private StreamReader _reader;
        private StreamWriter _writer;

        public MessageClient(string pipeName = PipeName)
        {
            _pipeName = pipeName;
        }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Throws TimeoutException when no tracker accepts the connection within the timeout.
        /// </summary>
        public async Task ConnectAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            // "." means this machine. The Asynchronous option makes the awaited connect, reads and
            // writes truly asynchronous.
            var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                // The timeout is passed as whole milliseconds, so 1.5 seconds becomes 1500.
                await pipe.ConnectAsync((int)timeout.TotalMilliseconds, cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                // Disposing the unconnected pipe before rethrowing keeps a failed attempt from
                // holding a handle, and the fields stay unset.
                pipe.Dispose();
                throw;
            }
            // State is set only after the connect succeeds, so IsConnected stays false after a
            // timeout or cancellation.
            _pipe = pipe;
            _reader = new StreamReader(pipe, new UTF8Encoding(false));
            // UTF8Encoding(false) keeps the writer from putting a byte-order mark ahead of the
            // first JSON line.
            _writer = new StreamWriter(pipe, new UTF8Encoding(false));
            IsConnected = true;
        }

        /// <summary>
        /// Must follow a successful ConnectAsync, since the fields it disposes are set only there.
        /// Disposing the writer first flushes buffered text while the pipe is still open.
        /// </summary>
        public Task DisconnectAsync(CancellationToken cancellationToken)
        {
            IsConnected = false;
            _writer.Dispose();
            _reader.Dispose();
            _pipe.Dispose();
            _pipe = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends the request and hands each response to onResponse until the tracker ends the
        /// exchange or onResponse returns false. An error answer throws MessageHandlerException.
        /// </summary>
        public async Task EnumerateAsync<TResponse>(object request, Func<TResponse, CancellationToken, Task<bool>> onResponse, CancellationToken cancellationToken)
        {
            // The request is labelled with its short CLR type name, without the namespace, and its
            // body is serialized by Json.NET.
            await new Message
            {
                Kind = MessageKind.Request,
                Type = request.GetType().Name,
                Body = JToken.FromObject(request)
            }.WriteAsync(_writer, cancellationToken).ConfigureAwait(false);

            while (true)
            {
                var message = await Message.ReadAsync(_reader, cancellationToken).ConfigureAwait(false);
                // A null message means the stream ended before any End message arrived.
                if (message == null)
                {
                    throw new IOException("The tracker closed the connection before ending the exchange.");
                }
                switch (message.Kind)
                {
                    case MessageKind.Response:
                        // Each Response body is converted to TResponse. When the callback returns
                        // false, the method returns at once and any later messages of this
                        // exchange stay unread on the pipe.
                        if (!await onResponse(message.Body.ToObject<TResponse>(), cancellationToken).ConfigureAwait(false))
                        {
                            return;
                        }
                        break;
                    case MessageKind.End:
                        return;
                    case MessageKind.Error:
                        throw new MessageHandlerException(message.Error);
                    default:
                        // Any other kind, such as a Request coming back, ends the exchange with an
                        // exception.
                        throw new InvalidDataException($"Unexpected message from the tracker: {message.Kind}");
                }
            }
        }
    }
}
