using System.Text;

namespace AutoCorrect.Core.Autocorrect;

/// <summary>Tracks characters for the word currently being typed.</summary>
public sealed class WordBuffer
{
    private readonly StringBuilder _sb = new();
    private readonly object _gate = new();

    public int Length
    {
        get
        {
            lock (_gate)
            {
                return _sb.Length;
            }
        }
    }

    public string Current
    {
        get
        {
            lock (_gate)
            {
                return _sb.ToString();
            }
        }
    }

    public void Append(char c)
    {
        lock (_gate)
        {
            _sb.Append(c);
        }
    }

    public void Backspace()
    {
        lock (_gate)
        {
            if (_sb.Length > 0)
            {
                _sb.Length--;
            }
        }
    }

    public void Clear()
    {
        lock (_gate)
        {
            _sb.Clear();
        }
    }

    /// <summary>Takes the buffer and resets it.</summary>
    public string Take()
    {
        lock (_gate)
        {
            var s = _sb.ToString();
            _sb.Clear();
            return s;
        }
    }
}
