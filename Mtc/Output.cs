/*
 * Static fan-out that forwards each write, buffer and console-mode call to every IOutput in Outs,
 * in the order they were added; callers register outputs by adding to the public list.
 */
using System.Collections.Generic;
using Mtc.Outputs;

namespace Mtc
{
  using System;

  public static class Output
  {
    static Output()
    {
      Outs = new List<IOutput>();
    }

    public static void WriteLine()
    {
      // An empty format string gives a blank line on every output.
      WriteLine("");
    }

    public static void WriteLine(string format, params object[] args)
    {
      EachOutput(o => o.WriteLine(format, args));
    }

    public static void StartBuffer()
    {
      EachOutput(o => o.StartBuffer());
    }

    public static void FlushBuffer()
    {
      EachOutput(o => o.FlushBuffer());
    }

    public static List<IOutput> Outs { get; private set; }

    public static void SetConsoleMode(bool consoleMode)
    {
      EachOutput(o => o.SetConsoleMode(consoleMode));
    }

    private static void EachOutput(Action<IOutput> action)
    {
      foreach (var output in Outs)
      {
        action(output);
      }
    }
  }
}
