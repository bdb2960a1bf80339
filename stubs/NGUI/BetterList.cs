// Stand-in for the NGUI toolkit: its growable list, with the public size field and foreach.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BetterList<T> : IEnumerable<T>
{
	public delegate int CompareFunc(T left, T right);

	public T[] buffer;
	public int size = 0;

	public int Count { get { return size; } }

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; ++i)
			yield return buffer[i];
	}

	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length)
			System.Array.Resize(ref buffer, buffer == null ? 32 : buffer.Length * 2);
		buffer[size++] = item;
	}

	public void Clear()
	{
		// The used slots are emptied; NGUI's Clear only sets size to 0.
		if (buffer != null)
			System.Array.Clear(buffer, 0, size);
		size = 0;
	}

	public bool Contains(T item)
	{
		return IndexOf(item) >= 0;
	}

	int IndexOf(T item)
	{
		return buffer == null ? -1 : System.Array.IndexOf(buffer, item, 0, size);
	}

	public bool Remove(T item)
	{
		int i = IndexOf(item);
		if (i < 0)
			return false;
		RemoveAt(i);
		return true;
	}

	public void RemoveAt(int index)
	{
		if (index < 0 || index >= size)
			return;
		--size;
		System.Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	public T Pop()
	{
		if (size == 0)
			return default(T);
		T item = buffer[--size];
		buffer[size] = default(T);
		return item;
	}

	public T[] ToArray()
	{
		// A new array is returned; NGUI trims buffer to size and returns buffer itself.
		T[] copy = new T[size];
		if (size > 0)
			System.Array.Copy(buffer, copy, size);
		return copy;
	}

	/// <summary>
	/// Stable sort: items that compare equal keep their order.
	/// </summary>
	public void Sort(CompareFunc comparer)
	{
		if (size < 2)
			return;
		T[] sorted = buffer.Take(size).OrderBy(x => x, Comparer<T>.Create((a, b) => comparer(a, b))).ToArray();
		System.Array.Copy(sorted, buffer, size);
	}
}
