/*
 * A reusable set of objects made by a factory. Take hands out a returned object when there is one
 * and makes a new one otherwise; ReturnAll gives every handed-out object back at once; Taken
 * lists the objects out now and Available the returned ones that have not been taken again.
 */
using System;
using System.Collections.Generic;

namespace IXBERO
{
    public class Pool<T>
    {
        private readonly Func<T> _create;
        private readonly List<T> _taken = new List<T>();
        private readonly List<T> _available = new List<T>();

        public Pool(Func<T> create)
        {
            _create = create;
        }

        public IEnumerable<T> Available
        {
            get { return _available; }
        }

        /// <summary>
        /// The objects handed out since the last ReturnAll.
        /// </summary>
        public IEnumerable<T> Taken
        {
            get { return _taken; }
        }

        public T Take()
        {
            T item;
            if (_available.Count > 0)
            {
                // Handed out again in the order they were first taken, so reused rows keep their
                // places.
                item = _available[0];
                _available.RemoveAt(0);
            }
            else
            {
                item = _create();
            }

            _taken.Add(item);
            return item;
        }

        public void ReturnAll(Action<T> onReturn = null)
        {
            foreach (var item in _taken)
            {
                if (onReturn != null)
                {
                    onReturn(item);
                }
            }

            _taken.AddRange(_available);
            _available.Clear();
            _available.AddRange(_taken);
            _taken.Clear();
        }
    }
}
