// Stand-in for Unity.Collections (not served by any registry here): a small working replacement.
// NativeArray and NativeList are value-type handles onto shared managed storage, so every copy of
// a handle (a job struct's field, say) reads and writes the same elements.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Jobs;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid,
        None,
        Temp,
        TempJob,
        Persistent
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory,
        ClearMemory
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    public struct NativeArray<T> : IEnumerable<T> where T : struct
    {
        private readonly T[] _buffer;
        private readonly int _length;

        /// <summary>
        /// Allocator and options are ignored and memory is always cleared, unlike Unity, which
        /// leaves UninitializedMemory unset.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            _buffer = new T[length];
            _length = length;
        }

        /// <summary>A view onto the first length elements of buffer, as NativeList.AsArray gives.</summary>
        internal NativeArray(T[] buffer, int length)
        {
            _buffer = buffer;
            _length = length;
        }

        public int Length => _length;

        public T this[int index]
        {
            get => _buffer[Check(index)];
            set => _buffer[Check(index)] = value;
        }

        private int Check(int index)
        {
            if ((uint)index >= (uint)_length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{_length}' Length.");
            }
            return index;
        }

        public T[] ToArray()
        {
            var copy = new T[_length];
            Array.Copy(_buffer, copy, _length);
            return copy;
        }

        /// <summary>
        /// This stub does nothing here, whereas Unity's Dispose frees the memory and makes later
        /// use throw.
        /// </summary>
        public void Dispose()
        {
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < _length; i++)
            {
                yield return _buffer[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeList<T> : IEnumerable<T> where T : struct
    {
        private sealed class Storage
        {
            public T[] items;
            public int length;
        }

        private readonly Storage _storage;

        public NativeList(Allocator allocator) : this(8, allocator)
        {
        }

        public NativeList(int initialCapacity, Allocator allocator)
        {
            _storage = new Storage { items = new T[Math.Max(1, initialCapacity)] };
        }

        public int Length => _storage.length;

        public bool IsEmpty => _storage.length == 0;

        public T this[int index]
        {
            get => AsArray()[index];
            set
            {
                var array = AsArray();
                array[index] = value;
            }
        }

        public void Add(in T value)
        {
            if (_storage.length == _storage.items.Length)
            {
                Array.Resize(ref _storage.items, _storage.items.Length * 2);
            }
            _storage.items[_storage.length++] = value;
        }

        public void RemoveAt(int index)
        {
            var array = AsArray();
            array[index] = default;
            Array.Copy(_storage.items, index + 1, _storage.items, index, _storage.length - index - 1);
            _storage.length--;
        }

        public void Clear()
        {
            _storage.length = 0;
        }

        public bool Contains(T value)
        {
            return Array.IndexOf(_storage.items, value, 0, _storage.length) >= 0;
        }

        public void Sort<U>(U comparer) where U : IComparer<T>
        {
            Array.Sort(_storage.items, 0, _storage.length, comparer);
        }

        /// <summary>A view of the current elements; it stays valid until the list grows.</summary>
        public NativeArray<T> AsArray() => new NativeArray<T>(_storage.items, _storage.length);

        public static implicit operator NativeArray<T>(NativeList<T> list) => list.AsArray();

        public void Dispose()
        {
        }

        public IEnumerator<T> GetEnumerator() => AsArray().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct SortJob<T> where T : struct, IComparable<T>
    {
        internal NativeList<T> list;

        /// <summary>
        /// Sorts at once and returns a default handle, unlike Unity, which schedules a job.
        /// </summary>
        public JobHandle Schedule(JobHandle dependsOn = default)
        {
            list.Sort(Comparer<T>.Default);
            return default;
        }
    }

    public static class NativeSortExtension
    {
        public static SortJob<T> SortJob<T>(this NativeList<T> list) where T : struct, IComparable<T>
        {
            return new SortJob<T> { list = list };
        }
    }
}
