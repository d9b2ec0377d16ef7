/*
 * Turns text that arrives in arbitrary pieces into whole lines for one callback. Out splits each
 * piece at "\r\n", "\r" or "\n". OutputImplement holds text that has no line end in a buffer until
 * a later line end completes it, then passes the joined line to the callback with its ending
 * removed.
 */
namespace mellatix;

using System;
using System.Text;

public class OutputDelegate
{
    protected OutputDelegateManager.Output _delegate;
    protected StringBuilder  _buffer = new StringBuilder();
    /// <summary>
    /// Whether the last non-empty string given to Out ended in "\r"; an empty string leaves the
    /// flag unchanged.
    /// </summary>
    protected bool _lastReturn;

    public OutputDelegate(OutputDelegateManager.Output @delegate)
    {
        _delegate = @delegate;
    }

    public OutputDelegateManager.Output Delegate {
        get { return _delegate; }
    }

    public void Out(string outString)
    {
        int j = 0;
        int i = 0;
        while(j < outString.Length)
        {
            char ch = outString[j++];
            switch(ch)
            {
            case '\r':
                // Peeks past the "\r": for "ab\r\ncd", j reaches 4 and Substring(0, 2) gives "ab";
                // after a lone "\r", j steps back so the next character is scanned normally.
                ch = j < outString.Length ? outString[j] : '\0';
                j++;
                if(ch == '\n')
                {
                    OutputImplement(outString.Substring(i, j-2-i)+"\n");
                }
                else
                {
                    j--;
                    OutputImplement(outString.Substring(i, j-1-i)+"\n");
                }
                i = j;
                break;
            case '\n':
                // The "\n" of a "\r\n" split between two calls ends no second line.
                if(j > 1 || !_lastReturn)
                {
                    OutputImplement(outString.Substring(i, j-i));
                }
                i = j;
                break;
            }
        }
        if(outString.Length > 0)
        {
            _lastReturn = outString[outString.Length-1] == '\r';
        }
        if(i < outString.Length)
        {
            OutputImplement(outString.Substring(i));
        }
    }

    void OutputImplement(string outString)
    {
        // A lone "\n" gives an empty Str, so a blank line reaches the callback as an empty string.
        if(outString.EndsWith("\n"))
        {
            string Str = outString.Substring(0, outString.Length-1);
            if(_buffer.Length > 0)
            {
                _buffer.Append(Str);
                _delegate(_buffer.ToString());
                _buffer.Clear();
            }
            else
            {
                _delegate(Str);
            }
        }
        else
        {
            _buffer.Append(outString);
        }
    }
}
