/*
 * Holds an immutable pair of values. Equality compares both components with their default
 * comparers, so pairs of equal values are equal and hash alike. Text formatting passes both
 * values' strings to Localization.LocalizedText.A.
 */
using System;
using System.Collections.Generic;

namespace Gameplay;

internal sealed class Pair<T0, T1>
{
	private readonly T0 first;

	private readonly T1 second;

	public T0 First
	{
		get
		{
			return this.first;
		}
	}

	public T1 Second
	{
		get
		{
			return this.second;
		}
	}

	public Pair(T0 first, T1 second)
	{
		this.first = first;
		this.second = second;
	}

	public override bool Equals(object? obj)
	{
		Pair<T0, T1>? other = obj as Pair<T0, T1>;
		// A reference to the same object returns true at once; a null obj, or one of another type,
		// fails the cast and returns false.
		if ((object)this != other)
		{
			if (other != null)
			{
				return EqualityComparer<T0>.Default.Equals(this.first, other.first) && EqualityComparer<T1>.Default.Equals(this.second, other.second);
			}
			return false;
		}
		return true;
	}

	public override int GetHashCode()
	{
		return unchecked((273169514 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.first!)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.second!));
	}

	public override string ToString()
	{
		return string.Format(null, Localization.LocalizedText.A(), new object?[]
		{
			this.first?.ToString(),
			this.second?.ToString()
		});
	}
}
