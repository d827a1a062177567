/*
 * Extends ObservableCollection with bulk insertion and in-place sorting that each report as one
 * Reset instead of one event per change. Both set _suppressNotification, which makes
 * OnCollectionChanged drop every event. Both clear the flag in finally before raising the Reset.
 * PropertyChanged for Count and the indexer is not suppressed and is still raised per change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace JalraLia.NET.Common.Utils.Clases
{
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suppressNotification;

        protected override void OnCollectionChanged(
            NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        public void AddRange(IEnumerable<T> list)
        {
            // A null sequence raises nothing, while an empty one still raises a Reset.
            if (list == null)
                return;
            _suppressNotification = true;
            // The Reset is raised even when the sequence throws, so the items added so far are
            // announced and later changes notify again.
            try
            {
                foreach (T item in list)
                {
                    Add(item);
                }
            }
            finally
            {
                _suppressNotification = false;
                OnCollectionChanged(
                    new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Reset));
            }
        }
        /// <summary>
        ///     排序.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            // The guard is needed because with Count 0 the sort would run on the range 0..-1 and
            // read this[0], which throws.
            if (Count > 0)
            {
                _suppressNotification = true;
                // As in AddRange, a throwing comparison still ends with the Reset for the
                // half-sorted order.
                try
                {
                    Quicksort(comparison);
                }
                finally
                {
                    _suppressNotification = false;
                    OnCollectionChanged(
                        new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Reset));
                }
            }
        }
        private void Quicksort(Comparison<T> comparison)
        {
            Quicksort(comparison, 0, Count - 1);
        }
        /// <summary>
        /// Partitions around the middle element, which is copied so that swaps do not move the
        /// pivot value. For example, [3,1,2] with pivot 1 swaps to [1,3,2], then sorting indexes
        /// 1..2 with pivot 3 gives [1,2,3]. For a consistent comparison, the scans stop at any
        /// element equal to the pivot, which keeps them inside left..right. Equal elements may
        /// change their order.
        /// </summary>
        private void Quicksort(Comparison<T> comparison, int left, int right)
        {
            int i = left;
            int j = right;
            T pivot = this[(left + right) / 2];

            while (i <= j)
            {
                while (comparison(this[i], pivot) < 0)
                {
                    i++;
                }
                while (comparison(this[j], pivot) > 0)
                {
                    j--;
                }
                if (i <= j)
                {
                    if (i < j)
                    {
                        T temp = this[i];
                        this[i] = this[j];
                        this[j] = temp;
                    }
                    i++;
                    j--;
                }
            }

            if (left < j)
                Quicksort(comparison, left, j);
            if (i < right)
                Quicksort(comparison, i, right);
        }
    }
}
