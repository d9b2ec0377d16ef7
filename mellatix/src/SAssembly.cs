namespace mellatix;

using System;
using System.Reflection;

/// <summary>
/// Wraps one loaded assembly, for resource lookups and add-on records.
/// </summary>
public class SAssembly
{
    Assembly _asm;

    public Assembly RefAssembly {
        get {
            return _asm;
        }
    }

    public SAssembly(Assembly asm)
    {
        _asm = asm;
    }

    /// <summary>
    /// The assembly of the running program.
    /// </summary>
    public static SAssembly GetEntry()
    {
        return new SAssembly(Assembly.GetEntryAssembly());
    }

    public static SAssembly GetTypeAssembly(Type type)
    {
        return new SAssembly(type.Assembly);
    }

    /// <summary>
    /// A file that cannot be loaded as an assembly yields null.
    /// </summary>
    public static SAssembly LoadFromDLL(string path)
    {
        try {
            return new SAssembly(Assembly.LoadFrom(path));
        }
        catch(Exception) {
            return null;
        }
    }
}
