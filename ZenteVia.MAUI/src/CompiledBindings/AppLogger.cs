/*
 * Appends timestamped UTC lines to a debug log in the temp folder and, when the profile folder
 * resolves, a second copy under the user profile. Writes happen under one lock so lines from
 * different threads do not interleave, and every failure is swallowed so logging never throws to
 * the caller.
 */
using System.Text;

namespace CompiledBindings;

internal static class AppLogger
{
	private static readonly object Sync = new();

	public static void WriteLog(string message)
	{
		try
		{
			var line = $"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff}] {message}{Environment.NewLine}";

			lock (Sync)
			{
				foreach (var path in EnumeratePaths())
				{
					try
					{
						var directory = Path.GetDirectoryName(path);
						if (!string.IsNullOrWhiteSpace(directory))
						{
							Directory.CreateDirectory(directory);
						}

						File.AppendAllText(path, line, Encoding.UTF8);
					}
					catch
					{
						// Ignore individual path failures and continue with other candidates.
					}
				}
			}
		}
		catch
		{
			// Ignore logging failures.
		}
	}

	private static IEnumerable<string> EnumeratePaths()
	{
		// Yielded first, so the temp copy is attempted even when the profile folder cannot be
		// resolved.
		yield return Path.Combine(Path.GetTempPath(), "zentevia-debug.log");

		var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
		if (!string.IsNullOrWhiteSpace(userProfile))
		{
			yield return Path.Combine(userProfile, "zentevia-debug.log");
		}
	}
}
