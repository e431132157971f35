/*
 * Runs the asynchronous migration synchronously, with Ctrl+C cancelling it rather than ending the
 * process, and supplies one assembly from a file when the runtime asks for it, logging load
 * failures to standard error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

internal partial class Program
{
	private static readonly Stopwatch ElapsedStopwatch = Stopwatch.StartNew();
	private static bool _pauseOnExit;

	private static int Main(string[] args)
	{
		var cancellationSource = new CancellationTokenSource();
		Console.CancelKeyPress += (sender, e) =>
		{
			// Cancelling the event keeps the process alive so RunAsync can observe the token.
			e.Cancel = true;
			cancellationSource.Cancel();
		};
		AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

		int exitCode = RunAsync(args, cancellationSource.Token).GetAwaiter().GetResult();

		if (!_pauseOnExit)
			return exitCode;

		Console.WriteLine(ElapsedStopwatch.Elapsed);
		Console.WriteLine(string.Format("", exitCode));
		Console.ReadKey();
		return exitCode;
	}

	private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
	{
		try
		{
			// Only this one name is served; other requests get null from this handler.
			if (string.Equals(args.Name, ""))
				return LoadMigratorAssembly();
			return null;
		}
		catch (Exception ex)
		{
			Assembly requestingAssembly = args.RequestingAssembly;
			string requestingName = requestingAssembly == null ? null : requestingAssembly.FullName;
			Console.Error.WriteLine(string.Format("", args.Name, requestingName, ex));
			return null;
		}
	}

	private static Assembly LoadMigratorAssembly()
	{
		string folder = Path.Combine("", "");
		string assemblyName = "";
		FileInfo file = new FileInfo(Path.Combine(folder, string.Format("", assemblyName)));
		// The thrown exception is caught in ResolveAssembly and becomes a null result.
		if (!file.Exists)
			throw new FileNotFoundException(file.FullName);
		return Assembly.LoadFrom(file.FullName);
	}
}
