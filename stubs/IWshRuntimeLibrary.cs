// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which is absent here and
// not served: a shortcut's Save() writes its fields as text lines to the shortcut's path.
using System;
using System.IO;

namespace IWshRuntimeLibrary {

	public interface IWshShortcut
	{
		String TargetPath { get; set; }
		String IconLocation { get; set; }
		String Arguments { get; set; }
		String WorkingDirectory { get; set; }
		int WindowStyle { get; set; }
		String Description { get; set; }
		void Save();
	}

	public class WshShell
	{
		public object CreateShortcut(String pathLink)
		{
			return new WshShortcut(pathLink);
		}
	}

	class WshShortcut : IWshShortcut
	{
		String _fullName;

		public String TargetPath { get; set; }
		public String IconLocation { get; set; }
		public String Arguments { get; set; }
		public String WorkingDirectory { get; set; }
		public int WindowStyle { get; set; }
		public String Description { get; set; }

		public WshShortcut(String fullName)
		{
			_fullName = fullName;
		}

		public void Save()
		{
			File.WriteAllLines(_fullName, new[] {
				"TargetPath=" + TargetPath,
				"IconLocation=" + IconLocation,
				"Arguments=" + Arguments,
				"WorkingDirectory=" + WorkingDirectory,
				"WindowStyle=" + WindowStyle,
				"Description=" + Description,
			});
		}
	}
}
