/*
 * Entry point that parses the command line, sends output to either the console or a WPF output
 * window, builds the Autofac container and initializes global settings. It then resolves the named
 * command, or "help" when none is given, and runs it. In window mode the command runs on a
 * background task while the window's message loop runs at the end of Main. In console mode it runs
 * on the main thread, with Ctrl+C tied to a cancellation token. An assembly resolve handler copies
 * the SQLite and local-disk screenshot plugins into a temp folder and loads them from there.
 */
using Autofac;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Helpers;
using Finkit.ManicTime.Common.SystemInformation;
using Finkit.ManicTime.Common.UserSettings;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.Ioc.Autofac;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Logging.LogEntries;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders;
using Finkit.ManicTime.Shared.SystemInformation;
using Finkit.ManicTime.Shared.UserSettings.Dto;
using Mtc.Commands;
using Mtc.Outputs;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Mtc
{
  using System;

  internal class Program
  {
    /// <summary>
    /// Set during type initialization, before Main's body runs, and passed to WindowsSystemInfo as
    /// the start time.
    /// </summary>
    private static readonly DateTimeOffset ApplicationStartTime = DateTimeOffset.Now;
    /// <summary>
    /// Non-null only in /ui mode; the null checks throughout Main choose between window and console
    /// behaviour.
    /// </summary>
    private static OutputWindow _outputWindow;
    private static ManicTimeSettings _manicTimeSettings;

    private static ApplicationSettings _applicationSettings;
    private static GlobalAppSettings _globalAppSettings;

      [STAThread]
    private static void Main(string[] args)
    {
      try
      {
        MainAssembly.Current = typeof(Program).Assembly;

        // This must run before ConfigureContainer, which registers SynchronizationContext.Current
        // as an instance.
        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext());

        // Attached before the container is built, because MtcModule uses types from the plugin
        // assemblies that only this handler can locate.
        AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

        var mtcStartupArguments = new MtcStartupArguments(args);

        // Besides choosing outputs, this creates the settings objects that ConfigureContainer
        // registers, so it must come first.
        InitializeOutput(mtcStartupArguments);

        try
        {
          CommandResult commandResult = null;

          Output.WriteLine();

          IContainer container = ConfigureContainer();

          // Settings are initialized after the first container is built because they receive a
          // service locator over it.
          GlobalAppSettingsInitializer.InitializeSettings(
              _globalAppSettings,
              new AutofacServiceLocator(container),
              new DynamicSettings(),
              _manicTimeSettings,
              args,
              "Mtc",
              () => new RegistryDataAccess().GetManicTimeDir());



          // From here on every Output line also reaches the application log; earlier lines went
          // only to the console or window.
          Output.Outs.Add(
              new ApplicationLogOutput());

          ApplicationLog.WriteInfo(new ApplicationStartLogEntry());

          _globalAppSettings.InitializeDatabasePassword();

          var cancellationTokenSource = new CancellationTokenSource();

          // A second builder adds this assembly's modules, including MtcModule, and the
          // cancellation-aware execution context to the already built container, after settings
          // and the database password are ready.
          var builder = new ContainerBuilder();
          builder.RegisterAssemblyModules(Assembly.GetExecutingAssembly());
          builder.RegisterInstance(new CommandExecutionContext(cancellationTokenSource.Token));

          builder.UpdateContainer(container);

          var currentCommandName = mtcStartupArguments.Command ?? "help";

          var commandFactory = container.Resolve<CommandFactory>();
          // An unknown name yields null, which is reported below.
          var command = commandFactory.Create(currentCommandName);

          if (_outputWindow != null && command != null)
          {
            _outputWindow.SetTitle(commandFactory.GetCommandName(command.GetType()));
          }

          if (command == null)
          {
            Output.WriteLine("'{0}' is not a valid command.", mtcStartupArguments.Command);

            if (_outputWindow != null)
            {
              // With no follow-up action, the window just waits for the user to close it.
              _outputWindow.AllowClose(null);
            }
          }
          else
          {
            if (_outputWindow != null)
            {
              if (command.CanCancel)
              {
                _outputWindow.SetCancellationAction(() => cancellationTokenSource.Cancel());
              }

              // The command runs on a thread-pool task so the UI thread is free for the message
              // loop started at the end of Main. If the token is cancelled before the task starts,
              // or the command throws OperationCanceledException for this token, the task ends
              // canceled and commandResult stays null.
              Task.Factory.StartNew(() => commandResult = command.Execute(mtcStartupArguments.CommandArgs), cancellationTokenSource.Token).ContinueWith(t =>
                {
                  // Exception is set only when the task faulted; its full text goes to every
                  // output.
                  if (t.Exception != null)
                  {
                    Output.WriteLine(t.Exception.ToString());
                  }
                  if (t.IsCanceled)
                  {
                    _outputWindow.Close(() => Output.WriteLine("Cancelled."));
                  }
                  else
                  {
                    // If the command threw, commandResult is still null here and the window waits
                    // for the user to close it.
                    if (commandResult == null || commandResult.WaitForCloseButton)
                    {
                      // StartProcess does nothing for a null start info, so a failed command only
                      // leaves the window open.
                      _outputWindow.AllowClose(() => StartProcess(commandResult?.ProcessStartInfo));
                    }
                    else
                    {
                      _outputWindow.Close(() => StartProcess(commandResult.ProcessStartInfo));
                    }
                  }
                });
            }
            else
            {
              // The lock serializes overlapping Ctrl+C presses around cancelling and setting
              // e.Cancel.
              object cancellationLock = new object();
              bool cancellable = command.CanCancel;

              ConsoleCancelEventHandler cancelKeyPressHandler = (sender, e) =>
                {
                  lock (cancellationLock)
                  {
                    cancellationTokenSource.Cancel();
                    // For cancellable commands the process is kept alive so the command can stop
                    // on the token; otherwise Ctrl+C ends the process as usual after the token is
                    // cancelled.
                    e.Cancel = cancellable;
                  }
                };

              try
              {
                Console.CancelKeyPress += cancelKeyPressHandler;
                commandResult = command.Execute(mtcStartupArguments.CommandArgs);

                Output.WriteLine();
              }
              catch (OperationCanceledException x) when (x.CancellationToken == cancellationTokenSource.Token)
              {
                Output.WriteLine("Cancelled.");
              }
              finally
              {
                // The handler is removed on every path, including failures.
                Console.CancelKeyPress -= cancelKeyPressHandler;
              }

              // A process is started only after the command finishes normally; after cancellation
              // commandResult is null.
              if (commandResult?.ProcessStartInfo != null)
              {
                StartProcess(commandResult.ProcessStartInfo);
              }
            }
          }
        }
        catch (Exception e)
        {
          ApplicationLog.WriteError(e);
          // The message and the logs folder are written between StartBuffer and FlushBuffer; the
          // full exception goes to the log only.
          Output.StartBuffer();
          Output.WriteLine("Error executing command: {0}", e.Message);
          Output.WriteLine("See log for more details: {0}", _globalAppSettings.GetSnapshot().LogsDir());
          Output.FlushBuffer();

          _outputWindow?.AllowClose(null);
        }
      }
      catch (Exception e)
      {
        // Covers failures before or during output setup, which are written to whatever outputs
        // exist without logging.
        Output.WriteLine(e.ToString());
      }

      if (_outputWindow != null)
      {
        // In window mode the message loop starts only here, after the command task is launched;
        // Run blocks until the application shuts down.
        var app = new System.Windows.Application();
        app.Run(_outputWindow);
      }
    }

    /// <summary>
    /// Loads the two plugin assemblies by substring match on the requested name, otherwise probes
    /// the requesting assembly's folder. Returning null lets the load fail normally. Errors are
    /// written to Output and turned into null instead of being thrown from the handler.
    /// </summary>
    private static Assembly CurrentDomain_AssemblyResolve(
       object sender,
       ResolveEventArgs args)
    {
      try
      {
        if (args.Name.Contains("Shared.Storage.Sqlite"))
        {
          const string PLUGIN_NAME = "ManicTime.Storage.Sqlite";
          const string ASSEMBLY_FILE_NAME = "Shared.Storage.Sqlite.dll";

          return ResolvePluginAssembly(PLUGIN_NAME, ASSEMBLY_FILE_NAME);
        }

        if (args.Name.Contains("Shared.ScreenshotStorage.LocalDisk"))
        {
          const string PLUGIN_NAME = "ManicTime.ScreenshotStorage.LocalDisk";
          const string ASSEMBLY_FILE_NAME = "Shared.ScreenshotStorage.LocalDisk.dll";

          return ResolvePluginAssembly(PLUGIN_NAME, ASSEMBLY_FILE_NAME);
        }

        if (TryResolvePluginDependencyAssembly(args, out var requestedAssembly))
        {
          return requestedAssembly;
        }

        return null;
      }
      catch (Exception e)
      {
        Output.WriteLine("Error resolving assembly '{0}' from {1}': {2}",
           args.Name,
           args.RequestingAssembly?.FullName,
           e
        );
        return null;
      }
    }

    /// <summary>
    /// Copies the plugin's whole Lib folder to TempDir\pluginName when the temp copy of the
    /// requested file is missing or differs in size or last write time, then loads the temp copy.
    /// For example, Plugins\Packages\ManicTime.Storage.Sqlite\Lib\Shared.Storage.Sqlite.dll under
    /// the application folder is copied to
    /// &lt;TempDir&gt;\ManicTime.Storage.Sqlite\Shared.Storage.Sqlite.dll. Only the requested file
    /// is compared, so other Lib files are recopied only when it changes.
    /// </summary>
    private static Assembly ResolvePluginAssembly(string pluginName, string assemblyName)
    {
      var snapshot = _globalAppSettings.GetSnapshot();

      var packagesDir = new System.IO.DirectoryInfo(System.IO.Path.Combine(
          Finkit.ManicTime.Shared.Paths
              .ApplicationDir,
          "Plugins",
          "Packages"));

      var pluginLibDir = new System.IO.DirectoryInfo(
          System.IO.Path.Combine(packagesDir.FullName, $"{pluginName}\\Lib"));

      var tempPluginDir = new System.IO.DirectoryInfo(
          System.IO.Path.Combine(snapshot.TempDir(), pluginName));

      var packageAssemblyPath = new System.IO.FileInfo(
          System.IO.Path.Combine(pluginLibDir.FullName, assemblyName)
      );

      var tempAssemblyPath = new System.IO.FileInfo(
          System.IO.Path.Combine(tempPluginDir.FullName, assemblyName)
      );

      if (!packageAssemblyPath.Exists)
      {
        // The resolve handler catches this, prints it and returns null.
        throw new System.IO.FileNotFoundException(packageAssemblyPath.FullName);
      }

      if (!tempAssemblyPath.Exists ||
          tempAssemblyPath.Length != packageAssemblyPath.Length ||
          tempAssemblyPath.LastWriteTime != packageAssemblyPath.LastWriteTime)
      {
        if (!tempPluginDir.Exists)
        {
          tempPluginDir.Create();
        }

        foreach (var sourceFilePath in pluginLibDir
            .GetFiles("*.*", System.IO.SearchOption.AllDirectories))
        {
          // The folder's path relative to Lib is reused under the temp folder, so subfolders are
          // mirrored.
          var relativePath = Paths
              .GetRelativePath(
                  pluginLibDir.FullName,
                  sourceFilePath.DirectoryName);

          var targetDir = new System.IO.DirectoryInfo(System.IO.Path.Join(tempPluginDir.FullName, relativePath));

          if (!targetDir.Exists)
          {
            targetDir.Create();
          }

          var targetPath = System.IO.Path.Combine(
              targetDir.FullName, sourceFilePath.Name);

          // Existing files are overwritten, so a changed package replaces the whole temp copy file
          // by file.
          sourceFilePath.CopyTo(targetPath, true);

          if (FileHelper.IsBlocked(targetPath))
          {
            FileHelper.Unblock(targetPath);
          }
        }
      }

      // If the loaded assembly keeps its temp file location, its own dependencies are later found
      // by TryResolvePluginDependencyAssembly in that temp folder.
      return AssemblyLoadHelper.LoadAssembly(tempAssemblyPath.FullName);
    }

    private static bool TryResolvePluginDependencyAssembly(ResolveEventArgs args, out Assembly requestedAssembly)
    {
      var requestingAssemblyDir = args.RequestingAssembly == null
         ? null
         : Path.GetDirectoryName(args.RequestingAssembly.Location);

      // With no requesting assembly, or one loaded without a file, there is no folder to probe.
      if (string.IsNullOrEmpty(requestingAssemblyDir))
      {
        requestedAssembly = null;
        return false;
      }

      var requiredAssemblyName = new AssemblyName(args.Name);

      var requiredAssemblyPath = new FileInfo(Path.Combine(requestingAssemblyDir, requiredAssemblyName.Name + ".dll"));

      if (!requiredAssemblyPath.Exists)
      {
        requestedAssembly = null;
        return false;
      }

      requestedAssembly = Assembly.LoadFile(requiredAssemblyPath.FullName);

      return true;
    }

    /// <summary>
    /// A null start info is a no-op; launch failures are logged and not rethrown, so they do not
    /// change the command's outcome.
    /// </summary>
    private static void StartProcess(System.Diagnostics.ProcessStartInfo start)
    {
      if (start == null)
        return;

      try
      {
        ApplicationLog.WriteInfo("Starting {0} {1}", start.FileName, start.Arguments);

        System.Diagnostics.Process.Start(start);
      }
      catch (Exception e)
      {
        ApplicationLog.WriteError(e);
      }
    }

    private static void InitializeOutput(MtcStartupArguments args)
    {
      if (args.Ui)
      {
        // The window is shown before any message loop runs; Main starts that loop only at the end.
        _outputWindow = new OutputWindow();
        _outputWindow.Show();
        Output.Outs.Add(_outputWindow);
      }
      else
      {
        Output.Outs.Add(new ConsoleOutput());
      }

      // These settings objects are stored in static fields for ConfigureContainer and
      // GlobalAppSettingsInitializer to use.
      _manicTimeSettings = ManicTimeSettings.Load();

      SystemInfo.Current = new WindowsSystemInfo(ApplicationStartTime, args.AllArguments);

      var cmdLineArgs = new StartupArguments(args.AllArguments);

      _globalAppSettings = new GlobalAppSettings();

      _applicationSettings = new ApplicationSettings(cmdLineArgs, _globalAppSettings);
    }

    private static IContainer ConfigureContainer()
    {
      var cb = new ContainerBuilder();

      cb.Register(c => new AutofacServiceLocator(c.Resolve<IComponentContext>()))
        .As<IServiceLocator>()
        .InstancePerLifetimeScope();

      cb.RegisterInstance(_applicationSettings);
      cb.RegisterInstance(_globalAppSettings);

      // The snapshot is taken on first resolve, and that instance is reused afterwards.
      cb.Register(c => _globalAppSettings.GetSnapshot())
         .SingleInstance();

      // This is the dispatcher context installed at the start of Main.
      cb.RegisterInstance(System.Threading.SynchronizationContext.Current);

      cb.RegisterAssemblyModules(typeof(CommonModule).Assembly);
      cb.RegisterAssemblyModules(typeof(CyveTor.Client.ManicTimeClientModule).Assembly);

      IContainer container = null;

      // The lambda reads the variable at resolve time, after Build has assigned it, so resolving
      // IContainer returns this built container.
      cb.Register(c => container);

      container = cb.Build();

      return container;
   }
  }
}
