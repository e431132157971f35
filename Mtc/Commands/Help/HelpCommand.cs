/*
 * Prints usage text for the mtc tool. Given a command name, it asks the factory for that command
 * and shows that command's own help. Otherwise it lists every command the factory creates, except
 * this one, each with its lowercased name and Info line, between a fixed header and footer.
 */
using System.Linq;

namespace Mtc.Commands.Help
{
	public class HelpCommand : ICommand
	{
		private readonly CommandFactory _commandFactory;

		public string Info => "Displays help for selected command";

		public bool CanCancel
		{
			get { return false; }
		}

		public HelpCommand(CommandFactory commandFactory)
		{
			_commandFactory = commandFactory;
		}

		public void Help()
		{
			Output.WriteLine("usage: mtc help <command>");
		}

		public CommandResult Execute(string[] args)
		{
			Output.SetConsoleMode(true);

			// start buffer
			Output.StartBuffer();

			// An empty argument list and a name for which Create returns null both fall through to
			// the general listing.
			var command = (args == null || args.Length == 0) ? null : _commandFactory.Create(args[0]);
			if (command != null)
			{
				command.Help();
			}
			else
			{
				DisplayHelp();
			}

			// flush buffer
			Output.FlushBuffer();

			return new CommandResult(null, waitForCloseButton: true);
		}

		public void DisplayHelp()
		{
			Output.WriteLine("usage: mtc [/ui] <command> [<args>]");
			Output.WriteLine();
			Output.WriteLine("Available commands:");

			// Excluding this command's own type keeps help out of its own listing.
			foreach (ICommand cmd in _commandFactory.CreateAll().Where(c => c.GetType() != GetType()).ToArray())
			{
				// {0, -12} left-aligns each name in a 12-character column so the Info texts line
				// up.
				Output.WriteLine("  {0, -12} {1}", _commandFactory.GetCommandName(cmd.GetType()).ToLowerInvariant(), cmd.Info);
			}

			Output.WriteLine();
			Output.WriteLine("Run 'mtc help <command>' for more help on each command.");
		}
	}
}
