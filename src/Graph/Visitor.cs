/*
 * Abstract graph visitor that records every node it is given and passes only first-time nodes to
 * Visiting, so a repeated node returns false without Visiting being called.
 */
using System;
using System.Collections.Generic;

namespace Graph
{
	public abstract class Visitor<T>
	{
		private List<T> _visitedNodes = new List<T>();

		protected Visitor ()
		{}

		public bool Visit(T node)
		{
			if(!Visited(node))
			{
				return Visiting(node);
			}
			else
			{
				return false;
			}
		}

		protected abstract bool Visiting(T node);

		private bool Visited(T node)
		{
			if(!_visitedNodes.Contains(node))
			{
				_visitedNodes.Add(node);
				return false;
			}
			return true;
		}
	}

}
