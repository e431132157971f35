/*
 * Contract for line output with buffering and a switchable console mode.
 */
namespace Mtc.Outputs {
    public interface IOutput {
        void WriteLine(string format, params object[] args);

        void StartBuffer();

        void FlushBuffer();

        void SetConsoleMode(bool consoleMode);
    }
}
