/*
 * Generic list wrapper that implements IList<T> by forwarding every member to one inner List<T>.
 * The array constructor copies the given elements into a new list. The Collection property exposes
 * that same inner list, so changes made through it and through this wrapper are seen by both.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// A way of specifing the Entity Collection.
	/// </summary>
	public class EntityCollection<T> : IList<T>
	{

		protected List<T> m_collection;

		public EntityCollection(T[] collection)
		{
			m_collection = new List<T>(collection);
		}
		public EntityCollection()
		{
			m_collection = new List<T>();
		}

		/// <summary>
		/// Setting this replaces the list that every other member forwards to, and the wrapper no
		/// longer touches the old list.
		/// </summary>
		public List<T> Collection
		{
			get { return m_collection; }
			set { m_collection = value; }
		}

		#region IList<T> Members

		public int IndexOf(T item)
		{
			return m_collection.IndexOf(item);
		}

		public void Insert(int index, T item)
		{
			m_collection.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			m_collection.RemoveAt(index);
		}

		public T this[int index]
		{
			get
			{
				return m_collection[index];
			}
			set
			{
				m_collection[index] = value;
			}
		}
		#endregion

		#region ICollection<T> Members

		public void Add(T item)
		{
			m_collection.Add(item);
		}

		public void Clear()
		{
			m_collection.Clear();
		}

		public bool Contains(T item)
		{
			return m_collection.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			m_collection.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return m_collection.Count; }
		}

		/// <summary>
		/// Always false, so callers of ICollection&lt;T&gt; are offered Add, Insert, Remove and
		/// Clear.
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(T item)
		{
			return m_collection.Remove(item);
		}

		#endregion

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return m_collection.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_collection.GetEnumerator();
		}

		#endregion
	}
}
