/*
 * Round-trips a SerializableMap through SaveMap and LoadMap, checking that loading replaces any
 * pairs already held and that trailing text which does not parse as records is skipped.
 */
using System.Collections.Generic;
using DotNetCommon.Utils;
using Xunit;

namespace DTAgent.Tests
{
    public class SerializableMapTests
    {
        [Fact]
        public void LoadGivesBackWhatWasSavedInPlaceOfTheOldPairsAndDropsMalformedRecords()
        {
            var map = new SerializableMap();
            // The value contains a space and backslashes, so it must survive the saved format
            // without changes.
            map.AddPair("ImagePath", @"C:\images\disc one.iso");
            map.SaveMap(out string saved);

            var loaded = new SerializableMap();
            loaded.AddPair("stale", "gone after load");
            loaded.LoadMap(saved + "not a record;also,not,one;");

            Assert.Equal(new Dictionary<string, string> { { "ImagePath", @"C:\images\disc one.iso" } }, loaded.GetMap());
        }
    }
}
