// Stand-in for the C5 generic collection library: ArrayList, LinkedList, SortedArray, IntervalHeap with handles.
using System;
using System.Collections.Generic;

namespace C5
{
    /// <summary>
    /// Derives from List&lt;T&gt; in this stub, so Add returns nothing; C5's ArrayList.Add returns
    /// a bool.
    /// </summary>
    public class ArrayList<T> : List<T> { }

    /// <summary>
    /// Backed by an array list in this stub, so inserts and removals near the front shift every
    /// later item, unlike C5's doubly linked list.
    /// </summary>
    public class LinkedList<T> : List<T> { }

    /// <summary>A sorted set kept in an array: items the comparer finds equal to one held are not added.</summary>
    public class SortedArray<T>
    {
        readonly List<T> items;
        readonly IComparer<T> comparer;
        public SortedArray() : this(8, Comparer<T>.Default) { }
        public SortedArray(IComparer<T> comparer) : this(8, comparer) { }
        public SortedArray(int capacity, IComparer<T> comparer) { items = new List<T>(capacity); this.comparer = comparer; }
        public int Count { get { return items.Count; } }
        public T this[int i] { get { return items[i]; } }
        public bool Add(T item)
        {
            int i = items.BinarySearch(item, comparer);
            if (i >= 0) return false;
            items.Insert(~i, item);
            return true;
        }
        public T RemoveAt(int i) { T item = items[i]; items.RemoveAt(i); return item; }
    }

    public interface IPriorityQueueHandle<T> { }

    /// <summary>Priority queue (a binary min-heap on the comparer) whose entries can be found, replaced and deleted through handles.</summary>
    public class IntervalHeap<T>
    {
        class Handle : IPriorityQueueHandle<T> { internal int index = -1; internal IntervalHeap<T> heap; internal T item; }

        readonly List<Handle> heap = new List<Handle>();
        readonly IComparer<T> comparer;
        public IntervalHeap() : this(Comparer<T>.Default) { }
        public IntervalHeap(IComparer<T> comparer) { this.comparer = comparer; }
        public IntervalHeap(int capacity, IComparer<T> comparer) : this(comparer) { heap.Capacity = capacity; }

        public int Count { get { return heap.Count; } }
        public bool IsEmpty { get { return heap.Count == 0; } }

        public bool Add(T item) { IPriorityQueueHandle<T> h = null; return Add(ref h, item); }

        /// <summary>Adds item; a null handle gets a new one, an unused one is reused.</summary>
        public bool Add(ref IPriorityQueueHandle<T> handle, T item)
        {
            Handle h = handle as Handle;
            if (handle != null && (h == null || h.index >= 0)) throw new InvalidOperationException("Handle already in use");
            if (h == null) { h = new Handle(); handle = h; }
            h.heap = this; h.item = item; h.index = heap.Count;
            heap.Add(h);
            Up(h.index);
            return true;
        }

        public T FindMin() { return Min().item; }
        public T FindMin(out IPriorityQueueHandle<T> handle) { handle = Min(); return ((Handle)handle).item; }
        public T DeleteMin() { return Delete(Min()); }
        public T DeleteMin(out IPriorityQueueHandle<T> handle) { handle = Min(); return Delete(handle); }

        public bool Find(IPriorityQueueHandle<T> handle, out T item)
        {
            Handle h = handle as Handle;
            bool found = h != null && h.heap == this && h.index >= 0;
            item = found ? h.item : default(T);
            return found;
        }

        public T this[IPriorityQueueHandle<T> handle]
        {
            get { return Check(handle).item; }
            set { Replace(handle, value); }
        }

        public T Delete(IPriorityQueueHandle<T> handle)
        {
            Handle h = Check(handle);
            int i = h.index, last = heap.Count - 1;
            Swap(i, last);
            heap.RemoveAt(last);
            h.index = -1;
            if (i < heap.Count) { Handle moved = heap[i]; Up(i); Down(moved.index); }
            return h.item;
        }

        public T Replace(IPriorityQueueHandle<T> handle, T item)
        {
            Handle h = Check(handle);
            T old = h.item;
            h.item = item;
            Up(h.index);
            Down(h.index);
            return old;
        }

        Handle Min() { if (heap.Count == 0) throw new InvalidOperationException("Heap is empty"); return heap[0]; }

        Handle Check(IPriorityQueueHandle<T> handle)
        {
            Handle h = handle as Handle;
            if (h == null || h.heap != this || h.index < 0) throw new InvalidOperationException("Invalid priority queue handle");
            return h;
        }

        void Swap(int a, int b)
        {
            Handle t = heap[a]; heap[a] = heap[b]; heap[b] = t;
            heap[a].index = a; heap[b].index = b;
        }

        void Up(int i)
        {
            while (i > 0 && comparer.Compare(heap[i].item, heap[(i - 1) / 2].item) < 0) { Swap(i, (i - 1) / 2); i = (i - 1) / 2; }
        }

        void Down(int i)
        {
            while (true)
            {
                int l = 2 * i + 1, r = l + 1, m = i;
                if (l < heap.Count && comparer.Compare(heap[l].item, heap[m].item) < 0) m = l;
                if (r < heap.Count && comparer.Compare(heap[r].item, heap[m].item) < 0) m = r;
                if (m == i) return;
                Swap(i, m);
                i = m;
            }
        }
    }
}
