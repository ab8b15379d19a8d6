using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace NortaRo.Core.Media.Ffmpeg;

// Keeps the first and the last part of what a process printed, each about half of the cap; lines dropped in
// between show as "[...]".
internal sealed class CappedLog(int cap)
{
    /// <summary>
    /// Each half is at least one character, so a cap of 0 or 1 still keeps a head and a tail.
    /// </summary>
    private readonly int _headCap = Math.Max(1, cap / 2);
    private readonly int _tailCap = Math.Max(1, cap - cap / 2);
    private readonly StringBuilder _head = new();
    private readonly Queue<string> _tail = new();
    private int _tailLength;
    private bool _dropped;

    public void AddLine(string line)
    {
        // _head doubles as the lock object because stdout and stderr readers may add lines
        // concurrently.
        lock (_head)
        {
            // The head check happens before appending, so the head may overrun its cap by one
            // whole line.
            if (_head.Length < _headCap) { _head.Append(line).Append('\n'); return; }
            _tail.Enqueue(line);
            _tailLength += line.Length + 1;
            // The newest line always stays even if it alone exceeds the tail cap; each dropped
            // line marks the gap.
            while (_tailLength > _tailCap && _tail.Count > 1) { _tailLength -= _tail.Dequeue().Length + 1; _dropped = true; }
        }
    }

    public override string ToString()
    {
        lock (_head)
        {
            var sb = new StringBuilder(_head.ToString());
            if (_dropped) sb.Append("[...]\n");
            foreach (var line in _tail) sb.Append(line).Append('\n');
            return sb.ToString();
        }
    }
}
