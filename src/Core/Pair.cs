/*
 * Holds two read-only values with value semantics: Equals and GetHashCode both use the elements'
 * default equality comparers, so equal pairs hash alike, and ToString formats both elements
 * through a shared format string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using App.Strings;

namespace Core;

/// <summary>Immutable pair of two values with value equality.</summary>
internal sealed class Pair<TFirst, TSecond>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TFirst _first;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TSecond _second;

    public TFirst First => _first;

    public TSecond Second => _second;

    [DebuggerHidden]
    public Pair(TFirst first, TSecond second)
    {
        _first = first;
        _second = second;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        Pair<TFirst, TSecond> other = obj as Pair<TFirst, TSecond>;
        // Since && binds tighter than ||, this is true for the same instance, and otherwise only
        // for a non-null pair of the same closed type whose two elements are both equal.
        return (object)this == (object)other
            || other != null
            && EqualityComparer<TFirst>.Default.Equals(_first, other._first)
            && EqualityComparer<TSecond>.Default.Equals(_second, other._second);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // The unchecked block lets the constant seed product wrap rather than fail to compile.
        return (unchecked(273169514 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(_first)) * -1521134295
            + EqualityComparer<TSecond>.Default.GetHashCode(_second);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        string format = StringTable.PairFormat();
        object[] args = new object[2];
        TFirst first = _first;
        // Null elements become null arguments, which string.Format renders as empty text.
        args[0] = first != null ? first.ToString() : null;
        TSecond second = _second;
        args[1] = second != null ? second.ToString() : null;
        return string.Format((IFormatProvider)null, format, args);
    }
}
