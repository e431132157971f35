/*
 * Writes output lines to standard console output; the buffer and console-mode calls do nothing.
 */
namespace Mtc.Outputs
{
   using System;

   public class ConsoleOutput : IOutput
  {
    public void WriteLine(string format, params object[] args)
    {
      Console.WriteLine(format, args);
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
