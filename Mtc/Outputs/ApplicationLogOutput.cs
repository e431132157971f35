/*
 * Sends output lines to the application log as info entries; buffering and console mode do nothing
 * here.
 */
namespace Mtc.Outputs
{
   using Finkit.ManicTime.Shared.Logging;

   public class ApplicationLogOutput : IOutput
  {
    public void WriteLine(string format, params object[] args)
    {
      ApplicationLog.WriteInfo(format, args);
    }

    public void StartBuffer()
    {
    }

    public void FlushBuffer()
    {
    }

    public void SetConsoleMode(bool consoleMode)
    {
    }
  }
}
