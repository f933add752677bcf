using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace MelveDex.Tests
{
    /// <summary>Points the settings file at a temp folder before any test runs, so no test touches a real one.</summary>
    internal static class TestSettingsFolder
    {
        public static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "melvedex-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Path);
            // The plugins block pool threads while a terminal answers; with tests side by side, a listener task
            // queued behind them would start too late for the terminal's status lines.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            global::Plugin.Settings.CrossSettings.Folder = Path;
        }
    }
}
