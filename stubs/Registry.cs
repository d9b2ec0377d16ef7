// Stand-in for the Windows registry (Microsoft.Win32.Registry), which .NET has nowhere else:
// keys are folders and values are files under the user's application-data folder, in
// registry/HKEY_CURRENT_USER, where Software exists from the start as on Windows.
using System;
using System.IO;

namespace Microsoft.Win32 {
  public static class Registry {
    public static RegistryKey CurrentUser {
      get {
        string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "registry", "HKEY_CURRENT_USER");
        Directory.CreateDirectory(Path.Combine(root, "Software"));
        return new RegistryKey(root, true);
      }
    }
  }

  public class RegistryKey : IDisposable {
    private string _dir;
    private bool _writable;

    internal RegistryKey(string dir, bool writable) {
      _dir = dir;
      _writable = writable;
    }

    // A missing key gives null.
    public RegistryKey OpenSubKey(string name, bool writable = false) {
      string dir = Path.Combine(_dir, name);
      return Directory.Exists(dir) ? new RegistryKey(dir, writable) : null;
    }

    public RegistryKey CreateSubKey(string name, bool writable) {
      if ( !_writable )
        throw new UnauthorizedAccessException("Cannot write to the registry key.");
      return new RegistryKey(Directory.CreateDirectory(Path.Combine(_dir, name)).FullName, writable);
    }

    // A missing value gives null; a value comes back as the text it was stored as.
    public object GetValue(string name) {
      string file = ValueFile(name);
      return File.Exists(file) ? File.ReadAllText(file) : null;
    }

    public void SetValue(string name, object value, RegistryValueKind valueKind) {
      if ( !_writable )
        throw new UnauthorizedAccessException("Cannot write to the registry key.");
      File.WriteAllText(ValueFile(name), Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
    }

    public void Dispose() {
    }

    private string ValueFile(string name) {
      return Path.Combine(_dir, Uri.EscapeDataString(name));
    }
  }
}
