/*
 * Blocks until none of the given process IDs is running and then returns an optional shell command
 * to launch. The cancellation token from the shared execution context is checked before parsing
 * and on every poll. A cancel request therefore ends the command with OperationCanceledException,
 * not with a result.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Mtc;

namespace Mtc.Commands.Wait
{
    public class WaitCommand : ICommand
    {
        private readonly CommandExecutionContext _executionContext;

        public string Info => "Waits for ManicTime to stop";
        public bool CanCancel => true;

        public WaitCommand(CommandExecutionContext executionContext)
        {
            _executionContext = executionContext;
        }

        public void Help()
        {
            Output.WriteLine(Info);
            Output.WriteLine("Usage: mtc wait <process id list> [/c:<shell command>] [/ca:<shell command args>]");
            Output.WriteLine();
            Output.WriteLine("  <process id list>        Comma-separated id list of processes to wait");
            Output.WriteLine("  /c:<shell command>       Shell command to execute after wait completes");
            Output.WriteLine("  /ca:<shell command args> Shell command arguments");
            Output.WriteLine();
            Output.WriteLine("Example:  mtc wait 1056,3094");
        }

        public CommandResult Execute(string[] args)
        {
            _executionContext.CancellationToken.ThrowIfCancellationRequested();

            var arguments = new WaitCommandArguments(args);

            // When Error is empty, WaitCommandArguments has ensured that ProcessIds is non-null
            // and non-empty, so the loop below is safe.
            if (!string.IsNullOrEmpty(arguments.Error))
            {
                Output.WriteLine(arguments.Error);
                return new CommandResult(null, true);
            }

            Output.WriteLine("Waiting for ManicTime to stop...");

            // The process list is re-read on each one-second poll, and the loop ends once none of
            // the running IDs is in the list.
            while (Process.GetProcesses().Select(p => p.Id).Any(id => arguments.ProcessIds.Contains(id)))
            {
                _executionContext.CancellationToken.ThrowIfCancellationRequested();
                Thread.Sleep(1000);
            }

            return new CommandResult(arguments.ShellCommand != null ?
                new ProcessStartInfo(arguments.ShellCommand, arguments.ShellCommandArguments) :
                null, false);
        }
    }
}
