/*
 * Bounded queue that a producer fills with Push and a consumer drains with Pop after waiting on
 * ItemAddedEvent. Both methods lock the same object.
 */
using System.Collections.Generic;
using System.Threading;

namespace SimpleLabJack
{
    class FIFO<T> : Queue<T>
    {
        private int _size;
        private object _syncObject = new object();
        private AutoResetEvent _itemAddedEvent = new AutoResetEvent(false);

        public FIFO(int size) : base(size)
        {
            _size = size;
        }

        public bool Push(T item)
        {
            lock (_syncObject)
            {
                // When the queue is full the item is dropped and Push returns false, so the queue
                // never grows past the constructor's size.
                if (Count >= _size)
                    return false;

                base.Enqueue(item);
                _itemAddedEvent.Set();
                return true;
            }
        }

        public void Pop(out T item)
        {
            lock (_syncObject)
            {
                item = Dequeue();
            }
        }

        public AutoResetEvent ItemAddedEvent
        {
            get
            {
                return _itemAddedEvent;
            }
        }

    }
}
