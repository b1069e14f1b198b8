/*
 * Keeps a stack of reusable items made by a supplied factory, filling it to the start size in the
 * constructor and creating more on demand until an optional cap is reached. ItemCount counts items
 * the pool has created and not removed, whether they are stacked or handed out; Get and RemoveOne
 * change it, while Return only pushes the item back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DSPObjectPool<T>
{
	#region Private Fields

	private Func<T> factoryMethod;

	private Stack<T> pool = new Stack<T>();

	#endregion Private Fields

	#region Constructors

	public DSPObjectPool(Func<T> factoryMethod, int startSize, int maxSize)
	{
		// A maxSize of 0 means there is no cap, so this check is skipped.
		if (maxSize != 0 && maxSize < startSize) {
			throw new ArgumentException("startSize", "Start size smaller than max size");
		}

		this.factoryMethod = factoryMethod;

		this.StartSize = startSize;
		this.MaxSize = maxSize;

		this.ItemCount = 0;
		while (this.ItemCount < this.StartSize) {
			this.pool.Push(this.factoryMethod());
			this.ItemCount++;
		}
	}

	#endregion Constructors

	#region Public Properties

	public T Prefab { get; private set; }

	public GameObject Parent { get; private set; }

	public int StartSize { get; private set; }

	public int MaxSize { get; set; }

	public int ItemCount { get; private set; }

	#endregion Public Properties

	#region Public Methods

	public T Get()
	{
		if (this.pool.Count == 0) {
			// With startSize 2 and maxSize 3, two Gets empty the stack, a third creates an item
			// and sets ItemCount to 3, and a fourth returns default(T).
			if (this.MaxSize > 0 && this.ItemCount >= this.MaxSize) {
				return default(T);
			} else {
				this.ItemCount++;
				return this.factoryMethod();
			}
		} else {
			return this.pool.Pop();
		}
	}

	public void Return(T obj)
	{
		this.pool.Push(obj);
	}

	public T RemoveOne()
	{
		if (this.pool.Count == 0) {
			return default(T);
		}

		this.ItemCount--;
		return this.pool.Pop();
	}

	#endregion Public Methods
}
