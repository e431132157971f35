/*
 * Maps command names to command types and creates instances through an injected resolver. A
 * command's name is its type name with a trailing "Command" removed, matched without regard to
 * case. Create looks up one command by name, and CreateAll builds every registered command.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Shared.Helpers;

namespace Mtc.Commands
{
    public class CommandFactory
    {
        private const string CommandSuffix = "Command";

        private readonly Type[] _commandTypes;
        private readonly Func<Type, object> _resolveCommand;

        public CommandFactory(Type[] commandTypes, Func<Type, object> resolveCommand)
        {
            _commandTypes = commandTypes;
            _resolveCommand = resolveCommand;
        }

        /// <summary>
        /// Resolves every registered type; the cast throws InvalidCastException if the resolver
        /// returns something that is not an ICommand.
        /// </summary>
        public ICommand[] CreateAll() => _commandTypes.Select(t => (ICommand) _resolveCommand(t)).ToArray();

        public ICommand Create(string name)
        {
            var commands = FindCommandTypes(name);

            if (commands.Length == 0) return null;
            // Two types can share a name when they differ only by namespace or by case, for
            // example Wait.WaitCommand and Other.waitcommand.
            if (commands.Length > 1) throw new ArgumentException($"Multiple commands with name '{name}' found: {string.Join(", ", commands.Select(t => t.FullName))}");

            return (ICommand) _resolveCommand(commands[0]);
        }

        public string GetCommandName(Type commandType)
        {
            // The suffix check ignores case, and types without the suffix get an empty name.
            if (!commandType.Name.EndsWith(CommandSuffix, StringComparison.OrdinalIgnoreCase)) return "";
            // For "SetPasswordCommand" (18 characters), Left receives 18 - 7 = 11.
            return commandType.Name.Left(commandType.Name.Length - CommandSuffix.Length);
        }

        private Type[] FindCommandTypes(string name) => _commandTypes.Where(t => GetCommandName(t).EqualsIgnoringCase(name)).ToArray();
    }
}
