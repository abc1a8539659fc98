/*
 * Shares one pool of lists per element type: Get borrows a list, Release hands it back, and the
 * pool's delegate empties lists for reuse.
 */
using System.Collections.Generic;
using UnityEngine.Events;


namespace UnityEngine.UI
{
	internal static class ListPool<T>
	{
		private static readonly ObjectPool<List<T>> s_ListPool = new ObjectPool<List<T>>(null, delegate(List<T> l)
		{
			l.Clear();
		});

		public static List<T> Get()
		{
			return s_ListPool.Get();
		}

		public static void Release(List<T> toRelease)
		{
			s_ListPool.Release(toRelease);
		}
	}
}
