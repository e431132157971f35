using System;
using System.Collections.Generic;
using System.IO;
using Finkit.ManicTime.Shared.AppSettings;
using Mtc;
using Mtc.Outputs;
using Xunit;

// Output is one static list of sinks, so tests that read it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Collects what the commands write through Output while it is alive.
    /// </summary>
    public sealed class CapturedOutput : IOutput, IDisposable
    {
        public List<string> Lines { get; } = new List<string>();

        public CapturedOutput() => Output.Outs.Add(this);

        public string Text => string.Join("\n", Lines);

        public void WriteLine(string format, params object[] args) =>
            Lines.Add(args == null || args.Length == 0 ? format : string.Format(format, args));

        public void StartBuffer() { }
        public void FlushBuffer() { }
        public void SetConsoleMode(bool consoleMode) { }

        public void Dispose() => Output.Outs.Remove(this);
    }

    /// <summary>
    /// A fresh data directory, and settings initialized over it as Program's start does.
    /// </summary>
    public sealed class TestDataDirectory : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mtc-tests-" + Guid.NewGuid().ToString("N"));

        public GlobalAppSettings Settings { get; } = new GlobalAppSettings();

        public TestDataDirectory()
        {
            Directory.CreateDirectory(Path);
            Settings.Initialize(new GlobalAppSettingsSnapshot(Path));
        }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
