using System;
using DotNetCommon.Utils;
using Xunit;

namespace DTAgent.Tests
{
    public class SerializableMapTests
    {
        [Fact]
        public void SaveThenLoadGivesBackEveryPairIncludingEmptyValues()
        {
            var map = new SerializableMap();
            map.AddPair("ImagePath", @"C:\images\disc one.iso");
            map.AddPair("Letter", "");
            map.AddPair("", "no key");
            map.SaveMap(out string saved);

            var loaded = new SerializableMap();
            loaded.AddPair("stale", "gone after load");
            loaded.LoadMap(saved);

            Assert.Equal(3, loaded.GetMap().Count);
            Assert.True(loaded.GetValue("ImagePath", out string path));
            Assert.Equal(@"C:\images\disc one.iso", path);
            Assert.True(loaded.GetValue("Letter", out string letter));
            Assert.Equal("", letter);
            Assert.True(loaded.GetValue("", out string noKey));
            Assert.Equal("no key", noKey);
            Assert.False(loaded.GetValue("stale", out _));
        }

        [Fact]
        public void MissingKeyAndMalformedRecordsGiveNothing()
        {
            var map = new SerializableMap();
            map.LoadMap("not a record;;also,not,one;");

            Assert.Empty(map.GetMap());
            Assert.False(map.GetValue("ImagePath", out string value));
            Assert.Null(value);
        }

        [Fact]
        public void DuplicateKeyIsRefusedAndKeepsTheFirstValue()
        {
            var map = new SerializableMap();
            map.AddPair("Letter", "E");

            Assert.Throws<ArgumentException>(() => map.AddPair("Letter", "F"));
            map.GetValue("Letter", out string letter);
            Assert.Equal("E", letter);
        }
    }
}
