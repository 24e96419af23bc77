using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Fennelia.Collections;

/// <summary>
/// A list of at most eight elements held inline, so a copy of the struct is a copy of its
/// elements and default is an empty list. The indexer reaches every slot, whatever count is.
/// </summary>
public struct NativeCollection8<T> where T : struct
{
    private InlineSlots8<T> _items;
    private int _count;

    /// <summary>
    /// Slots past the given values stay empty; for int they hold -1, since negative entries mark
    /// empty slots (CreateRegionCentersJob.IsIncludedInCollection).
    /// </summary>
    public NativeCollection8(T[] values)
    {
        this = default;
        foreach (T value in values)
        {
            AddLast(value);
        }
        if (typeof(T) == typeof(int))
        {
            ((Span<T>)_items)[_count..].Fill((T)(object)-1);
        }
    }

    public int count => _count;

    public T this[int index]
    {
        get => _items[index];
        set => _items[index] = value;
    }

    public void AddLast(T value) => InlineSlots.AddLast(_items, ref _count, value);

    public void Clear() => _count = 0;

    public bool Contains(T value) => InlineSlots.Contains<T>(_items, _count, value);
}

/// <summary>
/// A list of at most 32 elements held inline, with the same copy semantics as NativeCollection8.
/// </summary>
public struct NativeCollection32<T> where T : struct
{
    private InlineSlots32<T> _items;
    private int _count;

    public int count => _count;

    public T this[int index]
    {
        get => _items[index];
        set => _items[index] = value;
    }

    public void AddLast(T value) => InlineSlots.AddLast(_items, ref _count, value);

    public bool Contains(T value) => InlineSlots.Contains<T>(_items, _count, value);
}

[InlineArray(8)]
internal struct InlineSlots8<T>
{
    private T _element0;
}

[InlineArray(32)]
internal struct InlineSlots32<T>
{
    private T _element0;
}

internal static class InlineSlots
{
    public static void AddLast<T>(Span<T> items, ref int count, T value)
    {
        if (count == items.Length)
        {
            throw new InvalidOperationException($"The collection is full: it holds at most {items.Length} elements.");
        }
        items[count++] = value;
    }

    public static bool Contains<T>(ReadOnlySpan<T> items, int count, T value)
    {
        for (int i = 0; i < count; i++)
        {
            if (EqualityComparer<T>.Default.Equals(items[i], value))
            {
                return true;
            }
        }
        return false;
    }
}
