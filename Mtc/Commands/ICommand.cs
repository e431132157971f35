/*
 * Contract for console commands: description, help, blocking execution and cancelability.
 */
namespace Mtc.Commands {
    public interface ICommand {
        string Info { get; }
        void Help();
        CommandResult Execute(string[] args);
        bool CanCancel { get; }
    }
}
