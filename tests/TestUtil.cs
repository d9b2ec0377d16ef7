// Helpers shared by the tests: fresh temporary folders, and the host's part of WPF (the pack: scheme).
using System;
using System.IO;

namespace Tests
{
	static class TestUtil
	{
		static readonly object s_lock = new object();

		// A new empty folder under the system's temporary folder.
		public static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "mellatix_tests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// WPF registers the pack: scheme at start; the tests do the same once.
		public static void RegisterPackScheme()
		{
			lock (s_lock) {
				if (!UriParser.IsKnownScheme("pack")) {
					UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
				}
			}
		}
	}
}
