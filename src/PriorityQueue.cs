/*
 * A priority queue on a binary heap whose priority is read from each value by a key selector.
 * With descending true the largest key comes out first, otherwise the smallest; values with equal
 * keys come out in the order they went in. It sits in this namespace so that NazoriAnalyzeAI's
 * PriorityQueue<int, PuyoNode> finds it before System.Collections.Generic.PriorityQueue.
 */
using System;
using System.Collections.Generic;

namespace PuyottoAnlyzer
{
    public class PriorityQueue<TKey, TValue>
    {
        /// <summary>ヒープ（Seqは入れた順番）</summary>
        private readonly List<(TKey Key, long Seq, TValue Value)> heap = new List<(TKey Key, long Seq, TValue Value)>();
        private readonly Func<TValue, TKey> keySelector;
        /// <summary>降順なら-1</summary>
        private readonly int sign;
        private long seq;

        public PriorityQueue(Func<TValue, TKey> keySelector, bool descending)
        {
            this.keySelector = keySelector;
            sign = descending ? -1 : 1;
        }

        public int Count => heap.Count;

        public void Enqueue(TValue value)
        {
            heap.Add((keySelector(value), seq++, value));
            int i = heap.Count - 1;
            while (i > 0)
            {
                int parent = (i - 1) / 2;
                if (Compare(i, parent) >= 0)
                {
                    break;
                }
                (heap[i], heap[parent]) = (heap[parent], heap[i]);
                i = parent;
            }
        }

        public TValue Dequeue()
        {
            TValue top = heap[0].Value;
            int last = heap.Count - 1;
            heap[0] = heap[last];
            heap.RemoveAt(last);
            int i = 0;
            while (true)
            {
                int left = 2 * i + 1;
                int right = left + 1;
                int first = i;
                if (left < heap.Count && Compare(left, first) < 0)
                {
                    first = left;
                }
                if (right < heap.Count && Compare(right, first) < 0)
                {
                    first = right;
                }
                if (first == i)
                {
                    break;
                }
                (heap[i], heap[first]) = (heap[first], heap[i]);
                i = first;
            }
            return top;
        }

        /// <summary>先に出す方が負</summary>
        private int Compare(int a, int b)
        {
            int result = sign * Comparer<TKey>.Default.Compare(heap[a].Key, heap[b].Key);
            return result != 0 ? result : heap[a].Seq.CompareTo(heap[b].Seq);
        }
    }
}
