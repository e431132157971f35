using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Mtc.Commands.Restore
{
	public partial class RestoreCommand
	{
		/// <summary>
		/// Polls once a second until none of the listed processes runs; without a list it returns
		/// at once.
		/// </summary>
		private static void WaitForProcessShutdown(int[]? processIds)
		{
			if (processIds == null)
			{
				return;
			}

			while (Process.GetProcesses().Select(p => p.Id).Any(id => processIds.Contains(id)))
			{
				Thread.Sleep(1000);
			}
		}
	}
}
