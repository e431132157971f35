using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Common.Messaging
{
    public enum MessageKind
    {
        Request,
        Response,
        End,
        Error
    }

    /// <summary>
    /// One message on the tracker's pipe, written as one line of JSON: a request (Type names the
    /// request class), a response, the end of an exchange, or an error answer.
    /// </summary>
    public class Message
    {
        public MessageKind Kind { get; set; }

        public string Type { get; set; }

        public JToken Body { get; set; }

        public ExceptionInfo Error { get; set; }

        /// <summary>
        /// Returns null when the other side has closed the pipe.
        /// </summary>
        public static async Task<Message> ReadAsync(TextReader reader, CancellationToken cancellationToken)
        {
            var line = await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false);
            return line == null ? null : JsonConvert.DeserializeObject<Message>(line);
        }

        public async Task WriteAsync(TextWriter writer, CancellationToken cancellationToken)
        {
            await writer.WriteLineAsync(JsonConvert.SerializeObject(this, Formatting.None).AsMemory(), cancellationToken).ConfigureAwait(false);
            await writer.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
