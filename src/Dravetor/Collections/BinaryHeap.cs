/*
 * Provides a min-heap stored in a List, ordered by CompareTo, with the root at index 0 and the
 * children of i at 2i+1 and 2i+2. Add sifts the new last item up, Remove moves the last item to
 * the root and sifts it down, and Update sifts an existing item up. Enumeration, Contains, CopyTo
 * and Remove(T) first sort the whole list ascending. A sorted list is still a valid min-heap, and
 * the sorted flag skips re-sorting until a heap operation clears it.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

namespace Dravetor.Collections {
    public class BinaryHeap<T> : ICollection<T> where T : IComparable<T> {
        private List<T> data;
        /// <summary>
        /// True only after Sort; UpHeap, DownHeap and Update reset it. Remove(T) keeps it valid
        /// because RemoveAt preserves order.
        /// </summary>
        private bool sorted;

        public BinaryHeap(int capacity = 0)
        {
            data = new List<T>();
            if (capacity > 0) {
                data.Capacity = capacity;
            }
        }

        /// <summary>
        /// Copies the list, so the result is independent; its sorted flag starts false.
        /// </summary>
        private BinaryHeap(List<T> data)
        {
            this.data = new List<T>(data);
        }

        public int Count { get { return this.data.Count; } }

        public int Capacity { get { return this.data.Capacity; } set { this.data.Capacity = value; } }

        /// <summary>
        /// Returns the smallest item; an empty heap throws from the List indexer.
        /// </summary>
        public T Front()
        {
            return this.data[0];
        }

        public void Clear()
        {
            this.data.Clear();
        }
        public void Add(T item)
        {
            this.data.Add(item);
            this.UpHeap();
        }

        /// <summary>
        /// Throws when empty. For example, [1,3,2] returns 1, moves 2 to the top leaving [2,3],
        /// then sifts down.
        /// </summary>
        public T Remove()
        {
            T result = this.data[0];
            int finalIndex = this.data.Count - 1;

            if (finalIndex > 0)
            {
                //Move the last item to the top
                this.data[0] = this.data[finalIndex];
                //Delete the last item (now duplicated)
                this.data.RemoveAt(finalIndex);
                this.DownHeap();
            }
            else
            {
                this.data.Clear();
            }
            return result;
        }

        /// <summary>
        /// Only sifts up, so it suits an item whose priority decreased, as A* does when it finds a
        /// cheaper route. A raised priority is not moved down.
        /// </summary>
        public void Update(T item)
        {
            int currentIndex = data.IndexOf(item);
            this.sorted = false;

            int parentIndex;

            while ((parentIndex = GetParentIndex(currentIndex)) > -1 && item.CompareTo(this.data[parentIndex]) < 0)
            {
                this.data[currentIndex] = this.data[parentIndex];
                currentIndex = parentIndex;
            }
            this.data[currentIndex] = item;
        }

        private void UpHeap()
        {
            this.sorted = false;
            //Start with the last item...
            int current = this.data.Count - 1;
            T currentValue = this.data[current];
            //... and compare with all the chain of parents
            int parent;

            // Uses a hole: parents shift down and the value is written once at the end. Strict <
            // leaves an equal item below its parent.
            while ((parent = GetParentIndex(current)) > -1 && currentValue.CompareTo(this.data[parent]) < 0)
            {
                this.data[current] = this.data[parent];
                current = parent;
            }
            this.data[current] = currentValue;
        }

        private void DownHeap()
        {
            int heapSize = this.data.Count;

            this.sorted = false;

            int smallest;

            int current = 0;
            var currentValue = this.data[current];

            while (true)
            {
                int left = GetFirstChildIndex(current);
                if (left >= heapSize)
                {
                    break;
                }
                int right = GetSecondChildIndex(current);

                if (right >= heapSize)
                {
                    smallest = left;
                }
                else
                {
                    // On equal children the right one is chosen.
                    smallest = (this.data[left].CompareTo(this.data[right]) < 0) ? left : right;
                }

                //Here is where the compareTo comes in "action"!(http://stackoverflow.com/a/56654/223086)
                if (currentValue.CompareTo(this.data[smallest]) > 0)
                {
                    this.data[current] = this.data[smallest];
                    current = smallest;
                }
                else
                {
                    break;
                }
            }
            this.data[current] = currentValue;
        }

        public void Sort()
        {
            if (this.sorted)
            {
                return;
            }
            // Sorting ascending keeps heap order valid, so later Add/Remove still work.
            this.data.Sort();
            this.sorted = true;
        }


        private static int GetParentIndex(int index)
        {
            // Index 0 gives -1 (an arithmetic shift of -2), signalling no parent; index 5 gives 2.
            return (index - 1) >> 1;
        }

        private static int GetFirstChildIndex(int index)
        {
            // Index 2 has children 5 and 6.
            return (index << 1) + 1;
        }

        private static int GetSecondChildIndex(int index)
        {
            return (index << 1) + 2;
        }

        public BinaryHeap<T> Copy()
        {
            return new BinaryHeap<T>(data);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Runs on the first MoveNext, so items come out in ascending order.
            Sort();
            int dataIndex = 0;

            while (dataIndex < data.Count)
            {
                yield return data[dataIndex];
                dataIndex++;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public bool Contains(T item)
        {
            Sort();
            // Matches any item comparing equal, i.e. equal priority, not necessarily the same
            // object.
            return this.data.BinarySearch(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Sort();
            this.data.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Removes one item that compares equal, which may not be the instance passed in.
        /// </summary>
        public bool Remove(T item)
        {
            Sort();
            int index = this.data.BinarySearch(item);
            if(index < 0)
            {
                return false;
            }
            this.data.RemoveAt(index);
            return true;
        }
    }
    
}
