/*
 * Parses the setpassword switches, each written as "/x:value". The first blank value for /t, /d or
 * /c, or the first unknown argument, sets Error and stops parsing. The caller must check Error
 * before it reads any other property. Matching uses case-sensitive StartsWith, so "/P:x" counts as
 * an unknown argument. A repeated switch overwrites the earlier value.
 */
using System;
using System.Linq;

namespace Mtc.Commands.SetPassword
{
    public class SetPasswordCommandArguments
    {
        /// <summary>
        /// Null when every argument was accepted.
        /// </summary>
        public string Error { get; }

        public string DatabaseDirectory { get; }
        public string TemporaryDirectory { get; }
        public string OldPassword { get; }
        public string NewPassword { get; }
        public string OldPasswordEncrypted { get; }
        public string NewPasswordEncrypted { get;  }

        // wait command arguments
        public string ShellCommand { get; }
        public string ShellCommandArguments { get; }
        /// <summary>
        /// Null when /w is absent, and Execute then skips waiting.
        /// </summary>
        public int[] ProcessIds { get; }

        public SetPasswordCommandArguments(string[] args)
        {
            foreach (var arg in args)
            {
                // "/pe:x" does not match "/p:" because its third character is 'e', so the order of
                // these checks does not matter.
                if (arg.StartsWith("/p:"))
                {
                    // "/p:" with a blank value gives null, which has the same effect as leaving
                    // out /p.
                    NewPassword = GetArgumentValue(arg);
                    continue;
                }

                if (arg.StartsWith("/o:"))
                {
                    OldPassword = GetArgumentValue(arg);
                    continue;
                }

                if (arg.StartsWith("/pe:"))
                {
                    NewPasswordEncrypted = GetArgumentValue(arg);
                    continue;
                }

                if (arg.StartsWith("/oe:"))
                {
                    OldPasswordEncrypted = GetArgumentValue(arg);
                    continue;
                }

                if (arg.StartsWith("/t:"))
                {
                    TemporaryDirectory = GetArgumentValue(arg);

                    // A blank /t value is rejected here instead of falling back to the database
                    // directory.
                    if (string.IsNullOrEmpty(TemporaryDirectory))
                    {
                        Error = "Invalid temporary directory";
                        return;
                    }

                    continue;
                }

                if (arg.StartsWith("/d:"))
                {
                    DatabaseDirectory = GetArgumentValue(arg);

                    if (string.IsNullOrEmpty(DatabaseDirectory))
                    {
                        Error = "Invalid database directory";
                        return;
                    }

                    continue;
                }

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

                if (arg.StartsWith("/w:"))
                {
                    try
                    {
                        var argValue = GetArgumentValue(arg);

                        // A blank value is turned into an exception so that it takes the same
                        // error path as a malformed list.
                        if (string.IsNullOrEmpty(argValue)) throw new ArgumentException();

                        // "12, 34" gives [12, 34], because Convert.ToInt32 allows surrounding
                        // spaces; "12,,34" fails on its empty entry.
                        ProcessIds = argValue.Split(',').Select(id => Convert.ToInt32(id)).ToArray();
                    }
                    catch (Exception)
                    {
                        // Unlike the other errors, this one does not stop the loop, so a later
                        // invalid argument replaces the message.
                        Error = "Invalid process ID list";
                    }

                    continue;
                }

                Error = "Invalid command argument: " + arg;
                return;
            }
        }

        /// <summary>
        /// The value is split at the first colon, so "/d:C:\Data" gives "C:\Data". The value is
        /// trimmed, and a blank or missing value gives null.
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
