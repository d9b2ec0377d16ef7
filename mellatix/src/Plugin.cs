/*
 * Describes loaded add-ons and collects them into named groups. A Plugin records where an add-on
 * came from and the type its instances are made from, and CreateInstance builds one from that
 * type. PluginGroup keeps plugins in the order they were added, with lookups by name and by DLL
 * file. These lookups return null instead of throwing when they miss.
 */
namespace mellatix;

using System;
using System.Collections;
using System.Collections.Generic;

public class Plugin
{
    string _dllfile;
    SAssembly _asm;
    string _group;
    string _name;
    string _desc;
    SType _type;

    public string DLLFile {
        get {
            return _dllfile;
        }
    }

    public SAssembly Asm {
        get {
            return _asm;
        }
    }

    public string Group {
        get {
            return _group;
        }
    }

    public string Name {
        get {
            return _name;
        }
    }

    public string Description {
        get {
            return _desc;
        }
    }

    public SType RefType {
        get {
            return _type;
        }
    }

    public Plugin(string dllfile, SAssembly asm, string group, string name, string desc, SType type)
    {
        _dllfile = dllfile;
        _asm = asm;
        _group = group;
        _name = name;
        _desc = desc;
        _type = type;
    }

    /// <summary>
    /// Activator.CreateInstance needs a public parameterless constructor, and the cast throws
    /// InvalidCastException if the type does not implement IPluginBase.
    /// </summary>
    public IPluginBase CreateInstance()
    {
        return (IPluginBase)Activator.CreateInstance(RefType.RefType);
    }
}

/// <summary>
/// Wraps the type that an add-on's instances are made from.
/// </summary>
public class SType
{
    Type _type;

    public Type RefType {
        get {
            return _type;
        }
    }

    public SType(Type type)
    {
        _type = type;
    }
}

/// <summary>
/// Implemented by the class of each add-on; its members are the callers' own.
/// </summary>
public interface IPluginBase
{
}

public class PluginGroup : IEnumerable<Plugin>
{
    string _name;
    List<Plugin> _plugins;
    Dictionary<string, Plugin> _pluginHash;
    /// <summary>
    /// Keyed by DLL file; when several plugins come from one file, only the last one added is kept
    /// here.
    /// </summary>
    Dictionary<string, Plugin> _dllHash;

    public string Name {
        get {
            return _name;
        }
    }

    public int Count {
        get {
            return _plugins.Count;
        }
    }

    public Plugin this[int index] {
        get {
            if(index >= 0 && index < Count)
            {
                return _plugins[index];
            }
            return null;
        }
    }

    public Plugin this[string name] {
        get {
            // A missing name, and also a null one, ends in the catch and gives null.
            try {
                return _pluginHash[name];
            }
            catch(Exception) {
                return null;
            }
        }
    }

    public Plugin GetPulginFromDLLFile(string file)
    {
        try {
            return _dllHash[file];
        }
        catch(Exception) {
            return null;
        }
    }

    public PluginGroup(string name)
    {
        _name = name;
        _plugins = new List<Plugin>();
        _pluginHash = new Dictionary<string, Plugin>();
        _dllHash = new Dictionary<string, Plugin>();
    }

    public bool AddPlugin(Plugin plugin)
    {
        // Names must be unique: a plugin whose name is already held is refused with false, and
        // nothing changes.
        if(_pluginHash.ContainsKey(plugin.Name))
        {
            return false;
        }
        _plugins.Add(plugin);
        _pluginHash[plugin.Name] = plugin;
        _dllHash[plugin.DLLFile] = plugin;
        return true;
    }

    public IEnumerator<Plugin> GetEnumerator()
    {
        // Yields plugins in the order they were added; adding a plugin during enumeration makes
        // the list enumerator throw InvalidOperationException.
        foreach(Plugin plugin in _plugins)
        {
            yield return plugin;
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
