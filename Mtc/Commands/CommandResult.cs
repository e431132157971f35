/*
 * Carries a command's outcome: an optional process to start afterwards and a flag that the shown
 * commands set to true on error paths.
 */
using System.Diagnostics;

namespace Mtc.Commands
{
    public class CommandResult
    {
        public ProcessStartInfo ProcessStartInfo { get; private set; }
        public bool WaitForCloseButton { get; private set; }

        public CommandResult(ProcessStartInfo processStartInfo, bool waitForCloseButton)
        {
            ProcessStartInfo = processStartInfo;
            WaitForCloseButton = waitForCloseButton;
        }
    }
}
