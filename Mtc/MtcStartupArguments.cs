/*
 * Splits the command line into a case-insensitive "/ui" flag, a command name, and the arguments
 * that follow that command.
 */
namespace Mtc
{
  using System.Linq;
  using Finkit.ManicTime.Shared.Helpers;

  public class MtcStartupArguments
  {
    private const string UiToken = "/ui";

    public bool Ui { get; set; }

    public string Command { get; set; }

    public string[] CommandArgs { get; set; }

    public string[] AllArguments { get; set; }

    /// <summary>
    /// The scan stops at the first argument not starting with "/". For ["/ui","backup","x"], Ui is
    /// true, Command is "backup" and CommandArgs is ["x"]; with no such argument, Command and
    /// CommandArgs stay null.
    /// </summary>
    public MtcStartupArguments(string[] args)
    {
      AllArguments = args;
      int offset = 0;
      foreach (var item in args)
      {
         offset++;
         if (item.EqualsIgnoringCase(UiToken))
        {
          Ui = true;
        }
         else if (!item.StartsWith("/"))
        {
          Command = item;

            CommandArgs = args.Skip(offset).ToArray();

         break;
        }
      }
    }
  }
}
