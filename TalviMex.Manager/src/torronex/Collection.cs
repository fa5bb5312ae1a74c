/*
 * Keeps items in an array that grows by one slot when an add or insert overflows it and shrinks by
 * one slot when items are removed, with Count marking how many leading slots are in use. Add,
 * AddRange, InsertInto, RemoveRange (and so Remove and RemoveAt) and Clear raise ItemsChanged
 * afterwards; the indexer, Pop and MakeFirst do not.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace torronex
{
	public class Collection<T>
	{
		private		const int	step = 1;	// capacity increment
		protected	T[]		items;			// collection items
		protected	int		count;			// count of items
		private		EventHandler itemsChanged;
		public Collection()
		{
			Clear();
		}
		/// <summary>
		/// Count starts equal to capacity, so the collection holds that many default values and Add
		/// appends after them.
		/// </summary>
		public Collection( int capacity )
		{
			items = new T[capacity];
			count = capacity;
		}
		public event EventHandler ItemsChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{itemsChanged += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{itemsChanged -= value;}
		}
		public int Count
		{
			get{ return count; }
		}
		/// <summary>
		/// Bounds come from the array's length, not from Count.
		/// </summary>
		public T this[ int index ]
		{
			get{ return items[index]; }
			set{ items[index] = value; }
		}
		/// <summary>
		/// Example: Length 1 and Count 1; count becomes 2, a two-slot array gets the old item and
		/// the value, and 1 is returned as the new item's index.
		/// </summary>
		public int Add( T value )
		{
			count++;
			if ( count > items.Length )
			{
				T[] newitems = new T[count-1+step];
				for ( int i = count-2 ; i >= 0 ; i-- )
					{ newitems[i] = items[i]; }
				newitems[ count-1 ] = value;
				items = newitems;
			}
			else
				{ items[count-1] = value; }
			if ( null != itemsChanged ) itemsChanged.Invoke( this, null );
			return count-1;
		}
		public void AddRange( T[] Items )
		{
			if ( null == Items ) return;
			if ( null == items )
				{ items = Items; }
			else
			{
				if ( count+Items.Length > items.Length )
				{
					T[] newitems = new T[count+Items.Length];
					int inc = 0;
					for ( int i = 0, n = count ; i < n ; i++ )
						{ newitems[inc++] = items[i]; }
					for ( int i = 0, n = Items.Length ; i < n ; i++ )
						{ newitems[inc++] = Items[i]; }
					items = newitems;
				}
				else	// втыкаем в конец
				{
					int currentCount = count;
					for ( int i = 0, n = Items.Length ; i < n ; i++ )
						{ items[currentCount++] = Items[i]; }
				}
				count += Items.Length;
			}
			if ( null != itemsChanged ) itemsChanged.Invoke( this, null );
		}
		/// <summary>
		/// Items from index on move one slot right; the returned value is index itself.
		/// </summary>
		public int InsertInto( int index, T item )
		{
			count++;
			if ( count > items.Length )
			{
				T[] newitems = new T[count-1+step];
				for ( int i = 0 ; i < index ; i++ )
					{ newitems[i] = items[i]; }
				newitems[ index ] = item;
				for ( int i = index ; i < count-1 ; i++ )
					{ newitems[i+1] = items[i];}
				items = newitems;
			}
			else
			{
				for ( int i = count-1 ; i > index ; i-- )
					{ items[i] = items[i-1]; }
				items[ index ] = item;
			}
			if ( null != itemsChanged ) itemsChanged.Invoke( this, null );
			return index;
		}
		public int Remove( T obj )
		{
			for ( int i = 0 ; i < count ; i++ )
			{
				// Reference-type items are matched by reference, so an equal but separate object is
				// not found and -1 is returned; value-type items are matched by equality.
				if ( typeof(T).IsValueType ? EqualityComparer<T>.Default.Equals( items[i], obj ) : object.ReferenceEquals( items[i], obj ) )
				{
					RemoveRange( i, 1 );
					return i;
				}
			}
			return -1;
		}
		public void RemoveAt( int index )
		{
			RemoveRange( index, 1 );
		}
		/// <summary>
		/// After count drops, the array is replaced by one a slot shorter and the items past the
		/// removed run are shifted down; e.g. [a,b,c,d] with RemoveRange(1,2) gives count 2 and the
		/// three-slot array [a,d,default].
		/// </summary>
		public void RemoveRange( int index, int noCount )
		{
			count -= noCount;
			if ( count <= items.Length-1 )
			{
				T[] newitems = new T[items.Length-1];
				int del = 0;
				for ( int i = 0 ; i < count ; i++ )
				{
					if ( i == index )
						{ del = noCount; }
					newitems[i] = items[i+del];			
				}
				items = newitems;
			}
			else
			{
				for ( int i = index ; i < count ; i++ )
					{ items[i] = items[i+noCount]; }
			}
			if ( null != itemsChanged ) itemsChanged.Invoke( this, null );
		}
		/// <summary>
		/// Returns the last item and drops it from Count without clearing its slot or raising
		/// ItemsChanged; an empty collection throws.
		/// </summary>
		public T Pop()
		{
			if ( count > 0 )
			{
				count--;
				return items[count];
			}
			else
				{throw new IndexOutOfRangeException();}
		}
		public void Clear()
		{
			items = new T[1];
			count = 0;
			if ( null != itemsChanged ) itemsChanged.Invoke( this, null );
		}
		public virtual T[] ToArray()
		{
			T[] dest = new T[count];
			for ( int i = 0 ; i < count ; i++ )
				dest[i] = items[i];
			return dest;
		}
		/// <summary>
		/// Moves the item at index to the front and shifts the earlier ones right; [a,b,c] with
		/// index 2 becomes [c,a,b].
		/// </summary>
		public void MakeFirst( int index )
		{
			T tmp = items[index];
			for ( int i = index; i > 0 ; i-- )
				{ items[i] = items[i-1]; }
			items[0] = tmp;
		}
	}
}
