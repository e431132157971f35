namespace Mtc.Commands.Restore
{
	public partial class RestoreCommand
	{
		// PLACEHOLDER (issue 4)
		private static void WaitForProcessShutdown(int[]? processIds)
		{
		}
	}
}
