// Stand-in for the TNet networking library: TNet.List<T>, the library's own list with public
// `size` and `buffer` (the buffer may be longer than size; entries past size are unused).
using System;

namespace TNet
{
	public class List<T>
	{
		/// <summary>Storage; only the first <see cref="size"/> entries are in use.</summary>
		public T[] buffer = new T[0];

		/// <summary>Number of entries in use.</summary>
		public int size = 0;

		public T this[int i]
		{
			get
			{
				if (i < 0 || i >= size) throw new ArgumentOutOfRangeException("i");
				return buffer[i];
			}
			set
			{
				if (i < 0 || i >= size) throw new ArgumentOutOfRangeException("i");
				buffer[i] = value;
			}
		}

		public void Add(T item)
		{
			if (size == buffer.Length) Array.Resize(ref buffer, Math.Max(8, buffer.Length * 2));
			buffer[size++] = item;
		}

		public void Clear()
		{
			Array.Clear(buffer, 0, buffer.Length);
			size = 0;
		}

		public bool Remove(T item)
		{
			System.Collections.Generic.EqualityComparer<T> cmp = System.Collections.Generic.EqualityComparer<T>.Default;
			for (int i = 0; i < size; i++)
			{
				if (cmp.Equals(buffer[i], item))
				{
					size--;
					Array.Copy(buffer, i + 1, buffer, i, size - i);
					buffer[size] = default(T);
					return true;
				}
			}
			return false;
		}
	}
}
