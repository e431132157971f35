/*
 * Parses wait arguments: a positional comma-separated ID list first, then /c and /ca switches. For
 * "1056,3094 /c:app.exe", the result is ProcessIds [1056, 3094] and ShellCommand "app.exe". An
 * unknown switch or a blank /c value sets Error and stops parsing.
 */
using System;
using System.Linq;

namespace Mtc.Commands.Wait
{
    public class WaitCommandArguments
    {
        public string Error { get; private set; }

        public int[] ProcessIds { get; private set; }
        public string ShellCommand { get; private set; }
        public string ShellCommandArguments { get; private set; }

        public WaitCommandArguments(string[] args)
        {
            if (args.Length > 0)
            {
                try
                {
                    // If the first argument is a switch, such as "/c:x", it fails to parse as an
                    // ID and produces "Invalid process ID list".
                    ProcessIds = args[0].Split(',').Select(id => Convert.ToInt32(id)).ToArray();
                }
                catch (Exception)
                {
                    // The loop below still runs after this error, and a later switch error
                    // replaces the message.
                    Error = "Invalid process ID list";
                }
            }

            foreach (var arg in args.Skip(1))
            {
                if (arg.StartsWith("/c:"))
                {
                    ShellCommand = GetArgumentValue(arg);

                    if (string.IsNullOrEmpty(ShellCommand))
                    {
                        Error = "Invalid shell command";
                        return;
                    }

                    continue;
                }

                if (arg.StartsWith("/ca:"))
                {
                    ShellCommandArguments = GetArgumentValue(arg);
                    continue;
                }

                Error = "Invalid command argument: " + arg;
                return;
            }

            // A missing list is reported only when no earlier error exists, so it never hides a
            // more specific message.
            if (Error == null && (ProcessIds == null || ProcessIds.Length == 0))
            {
                Error = "Missing process ID list";
            }
        }

        /// <summary>
        /// Same parsing rules as in SetPasswordCommandArguments: the value is split at the first
        /// colon and trimmed, and a blank value gives null.
        /// </summary>
        private static string GetArgumentValue(string arg)
        {
            int position = arg.IndexOf(':');

            if (position != -1)
            {
                string value = arg.Substring(position + 1);

                if (value.Trim() != "")
                {
                    return value.Trim();
                }
            }

            return null;
        }
    }
}
