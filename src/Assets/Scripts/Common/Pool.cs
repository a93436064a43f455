/*
 * Keeps a stack of reusable objects: the constructor pre-fills it unless lazy, Get pops the newest
 * object or creates one when empty, Return resets an object against a template before pushing it
 * back, and Clean destroys the stored objects and empties the list.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Common
{
	internal class Pool<T> where T : class
	{
		internal delegate T Creator();
		internal delegate void Cleaner(T proto, T objToClean);

		private readonly List<T> _pool;
		private readonly Action<T> _destroyer;
		private readonly Creator _creator;
		private readonly Cleaner _cleaner;
		private readonly T _proto;

		#region Interface

		internal Pool(int capacity, Creator creator, Cleaner cleaner, Action<T> destroyer = null,
			bool lazyInitialization = false)
		{
			_cleaner = cleaner;
			_creator = creator;
			_destroyer = destroyer;
			// Template object that never enters the pool; Return hands it to the cleaner as the
			// state to reset to.
			_proto = creator();
			_pool = new List<T>(capacity);

			if (lazyInitialization)
				return;

			for (int i = capacity; i > 0; i--)
			{
				T obj = creator();
				_pool.Add(obj);
			}
		}

		internal T Get()
		{
			if (_pool.Count == 0)
			{
				T obj = _creator();
				_pool.Add(obj);
			}

			int numberOfLastObj = _pool.Count - 1;
			T res = _pool[numberOfLastObj];
			_pool.RemoveAt(numberOfLastObj);

			return res;
		}

		internal void Return(T obj)
		{
			_cleaner(_proto, obj);
			_pool.Add(obj);
		}

		internal void Clean()
		{
			if (_destroyer != null)
				for (int i = _pool.Count - 1; i >= 0; --i)
					_destroyer(_pool[i]);

			_pool.Clear();
		}

		#endregion
	}
}
