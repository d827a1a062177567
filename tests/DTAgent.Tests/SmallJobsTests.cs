/*
 * Covers several small helpers. These are the SetSize extension for disc size controls, removal of
 * selected key files, the Reset notifications of SortableObservableCollection, the layout of
 * SHFILEINFO and UserPreferences.ResetToDefaults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DotNetCommon;
using DotNetCommon.Enums;
using DotNetCommon.Interfaces;
using DotNetCommon.Utils.Extensions;
using DotNetCommon.ViewModel.FileSystem;
using DotNetCommon.ViewModel.SecondaryWindows;
using JalraLia.NET.Common.Utils.Clases;
using Xunit;

namespace DTAgent.Tests
{
    public class SmallJobsTests
    {
        private class SizeControls : ISizeSelectionControls
        {
            public bool IsSizeSelectionEnabled { get { return true; } }
            public SizeMeasurement SizeMeasurement { get; set; }
            public uint Size { get; set; }
        }

        /// <summary>
        /// 1048575 bytes is 1 byte under 1 MiB, which rounds up to 1 MB and is then raised to the
        /// 64 MB floor. 1572864 bytes is 1.5 MiB and rounds up to 2 MB. 10737418241 bytes is 10 GiB
        /// plus 1 byte and rounds up to 11 GB.
        /// </summary>
        [Theory]
        [InlineData(1048575L, 64u, SizeMeasurement.MB)]
        [InlineData(1572864L, 2u, SizeMeasurement.MB)]
        [InlineData(10737418241L, 11u, SizeMeasurement.GB)]
        public void DiscSizeFromAFileIsRoundedUpAndAtLeast64MB(long bytes, uint size, SizeMeasurement measurement)
        {
            var controls = new SizeControls();

            controls.SetSize(bytes);

            Assert.Equal(size, controls.Size);
            Assert.Equal(measurement, controls.SizeMeasurement);
        }

        [Fact]
        public void RemovingSelectedKeyFilesSurvivesTheListReselecting()
        {
            var vm = new KeyFilesListControlVM();
            vm.KeyFilesItemsControlCollection.Add("a.key");
            vm.KeyFilesItemsControlCollection.Add("b.key");
            vm.KeyFilesItemsControlCollection.Add("c.key");
            var selected = new List<string> { "a.key", "c.key" };
            vm.Select(selected);
            // The list drops a removed item from its selection and hands the rest to Select again.
            vm.KeyFilesItemsControlCollection.CollectionChanged += (s, e) =>
            {
                selected.RemoveAll(item => e.OldItems.Contains(item));
                vm.Select(selected);
            };

            // RemoveItem must remove both a.key and c.key even though the handler changes the
            // selection after the first removal.
            vm.RemoveItem();

            Assert.Equal(new[] { "b.key" }, vm.KeyFilesItemsControlCollection);
        }

        [Fact]
        public void SortAndAddRangeRaiseOneResetEach()
        {
            var collection = new SortableObservableCollection<int>();
            var actions = new List<string>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action.ToString());

            // Three calls give only two Reset events and no events for single items.
            collection.Sort((x, y) => x.CompareTo(y));
            collection.AddRange(new[] { 5, 3, 9, 3, 1, 9, 0, 5, 2 });
            collection.Sort((x, y) => x.CompareTo(y));

            Assert.Equal(new[] { 0, 1, 2, 3, 3, 5, 5, 9, 9 }, collection);
            Assert.Equal(new[] { "Reset", "Reset" }, actions);
        }

        /// <summary>
        /// Yields every item it was given and then throws, so AddRange fails after it has already
        /// taken some items.
        /// </summary>
        private static IEnumerable<int> FailingAfter(params int[] items)
        {
            foreach (int item in items)
                yield return item;
            throw new InvalidOperationException();
        }

        [Fact]
        public void AFailedAddRangeOrSortStillResetsAndLaterChangesNotify()
        {
            var collection = new SortableObservableCollection<int>();
            var actions = new List<string>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action.ToString());

            // The items taken before the throw (3, 1) stay in the collection, and a Reset is still
            // raised for them.
            Assert.Throws<InvalidOperationException>(() => collection.AddRange(FailingAfter(3, 1)));
            // The failing Sort leaves the order unchanged but still raises a Reset. The Add that
            // follows then raises its own event, so notifications are not left turned off.
            Assert.Throws<InvalidOperationException>(() => collection.Sort((x, y) => { throw new InvalidOperationException(); }));
            collection.Add(2);

            Assert.Equal(new[] { 3, 1, 2 }, collection);
            Assert.Equal(new[] { "Reset", "Reset", "Add" }, actions);
        }

        [Fact]
        public void ShellFileInfoKeepsTheIconIndexToFourBytes()
        {
            // hIcon takes the size of a pointer and iIcon takes 4 bytes, so dwAttributes begins at
            // IntPtr.Size + 4, for example 12 in a 64-bit process.
            Assert.Equal(IntPtr.Size + 4, (int)Marshal.OffsetOf(typeof(SHFILEINFO), "dwAttributes"));
        }

        [Fact]
        public void ResetToDefaultsGoesThroughThePropertiesAndNotifies()
        {
            // ConfirmExit starts off its default, so the reset has to change it through the
            // property setter and raise PropertyChanged.
            var preferences = new UserPreferences { ConfirmExit = false };
            var changed = new List<string>();
            preferences.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            preferences.ResetToDefaults();

            Assert.True(preferences.ConfirmExit);
            Assert.Equal(new[] { "ConfirmExit" }, changed);
        }
    }
}
