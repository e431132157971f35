/*
 * Holds the cancellation token that a command reads while it runs.
 */
using System.Threading;

namespace Mtc.Commands
{
    public class CommandExecutionContext
    {
        public CancellationToken CancellationToken { get; }

        public CommandExecutionContext(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }
    }
}
