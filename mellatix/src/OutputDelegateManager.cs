/*
 * Routes notices, warnings and errors to the callbacks registered for each kind. When none is
 * registered, output goes to the console: standard output for notices and warnings, standard error
 * for errors. Every callback is wrapped in its own OutputDelegate, so each keeps a separate buffer
 * of unfinished lines. The formatting overloads format the text first and then take the same path
 * as the plain ones.
 */
namespace mellatix;

using System;
using System.Collections.Generic;

public class OutputDelegateManager
{
    public delegate void Output(string outString);

    protected OutputDelegate defaultNotifyDelegate;
    protected OutputDelegate defaultWarningDelegate;
    protected OutputDelegate defaultErrorDelegate;
    protected List<OutputDelegate> notifyDelegates = new List<OutputDelegate>();
    protected List<OutputDelegate> warningDelegates = new List<OutputDelegate>();
    protected List<OutputDelegate> errorDelegates = new List<OutputDelegate>();

    public OutputDelegateManager()
    {
        defaultNotifyDelegate = new OutputDelegate(DefaultNotifyOrWarning);
        // Separate from the notice default although it calls the same method, so a partial notice
        // line and a partial warning line never share one buffer.
        defaultWarningDelegate = new OutputDelegate(DefaultNotifyOrWarning);
        defaultErrorDelegate = new OutputDelegate(DefaultError);
    }

    /// <summary>
    /// The console defaults are kept, so after this call every kind falls back to them; partial
    /// lines buffered in the removed wrappers are dropped with them.
    /// </summary>
    public void ClearDelegates()
    {
        notifyDelegates.Clear();
        warningDelegates.Clear();
        errorDelegates.Clear();
    }

    public void AddNotifyDelegate(Output @delegate)
    {
        // Adding the same callback twice makes it receive each message twice, through two
        // wrappers.
        if(@delegate != null)
        {
            notifyDelegates.Add(new OutputDelegate(@delegate));
        }
        else
        {
            throw new ArgumentException("A delegate should not be null.");
        }
    }

    public void AddWarningDelegate(Output @delegate)
    {
        if(@delegate != null)
        {
            warningDelegates.Add(new OutputDelegate(@delegate));
        }
        else
        {
            throw new ArgumentException("A delegate should not be null.");
        }
    }

    public void AddErrorDelegate(Output @delegate)
    {
        if(@delegate != null)
        {
            errorDelegates.Add(new OutputDelegate(@delegate));
        }
        else
        {
            throw new ArgumentException("A delegate should not be null.");
        }
    }

    public void RemoveNotifyDelegate(Output @delegate)
    {
        if(@delegate != null)
        {
            // Delegate equality compares target and method, so an equal delegate created elsewhere
            // also matches; only the first match is removed, and a callback that is not found is
            // ignored.
            for(int i = 0; i < notifyDelegates.Count; i++)
            {
                if(notifyDelegates[i].Delegate == @delegate)
                {
                    notifyDelegates.RemoveAt(i);
                    break;
                }
            }
        }
        else
        {
            throw new ArgumentException("A delegate should not be null.");
        }
    }

    public void RemoveWarningDelegate(Output @delegate)
    {
        if(@delegate != null)
        {
            for(int i = 0; i < warningDelegates.Count; i++)
            {
                if(warningDelegates[i].Delegate == @delegate)
                {
                    warningDelegates.RemoveAt(i);
                    break;
                }
            }
        }
        else
        {
            throw new ArgumentException("A delegate should not be null.");
        }
    }

    public void RemoveErrorDelegate(Output @delegate)
    {
        if(@delegate != null)
        {
            for(int i = 0; i < errorDelegates.Count; i++)
            {
                if(errorDelegates[i].Delegate == @delegate)
                {
                    errorDelegates.RemoveAt(i);
                    break;
                }
            }
        }
        else
        {
            throw new ArgumentException("A delegate should not be null.");
        }
    }

    public void Notify(string message)
    {
        // The default runs only when no callback is registered; otherwise each registered one gets
        // the message in the order it was added.
        if(notifyDelegates.Count > 0)
        {
            foreach(OutputDelegate @delegate in notifyDelegates)
            {
                @delegate.Out(message);
            }
        }
        else
        {
            defaultNotifyDelegate.Out(message);
        }
    }

    public void Notify(string format, params object[] args)
    {
        // A call with just a string binds to Notify(string) rather than this overload, so its text
        // is never passed through OldC.sprintf.
        Notify(OldC.sprintf(format, args));
    }

    public void Warn(string message)
    {
        if(warningDelegates.Count > 0)
        {
            foreach(OutputDelegate @delegate in warningDelegates)
            {
                @delegate.Out(message);
            }
        }
        else
        {
            defaultWarningDelegate.Out(message);
        }
    }

    public void Warn(string format, params object[] args)
    {
        Warn(OldC.sprintf(format, args));
    }

    public void Error(string message)
    {
        if(errorDelegates.Count > 0)
        {
            foreach(var @delegate in errorDelegates)
            {
                @delegate.Out(message);
            }
        }
        else
        {
            defaultErrorDelegate.Out(message);
        }
    }

    public void Error(string format, params object[] args)
    {
        Error(OldC.sprintf(format, args));
    }

    /// <summary>
    /// Each wrapper strips the line end before calling, and WriteLine adds it back.
    /// </summary>
    static void DefaultNotifyOrWarning(string message)
    {
        Console.Out.WriteLine(message);
    }

    static void DefaultError(string message)
    {
        Console.Error.WriteLine(message);
    }
}
