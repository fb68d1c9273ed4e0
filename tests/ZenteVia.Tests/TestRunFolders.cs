using System.Runtime.CompilerServices;

namespace ZenteVia.Tests;

/// <summary>
/// The started program logs to the temp folder and the user's home folder (AppLogger) and writes
/// DRC errors to the home folder. Before any test runs, both point into one folder of this run,
/// which is removed when the run ends, so no test writes outside its own folders.
/// </summary>
internal static class TestRunFolders
{
    [ModuleInitializer]
    internal static void Redirect()
    {
        var run = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zv_tests_" + Guid.NewGuid().ToString("N"))).FullName;
        Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(run, "home")).FullName);
        Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(run, "tmp")).FullName);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try { Directory.Delete(run, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        };
    }
}
