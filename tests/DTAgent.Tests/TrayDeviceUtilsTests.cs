/*
 * Tests how DeviceUtils builds a device's display name and how it clears a RAM disk's folder
 * structure in that disk's XML file. The tests use a temporary folder and a device manager taken
 * from a new DSBusService.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using DTAgent.Utilities;
using ElriNex;
using Xunit;

namespace DTAgent.Tests
{
    public class TrayDeviceUtilsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "TrayDeviceUtilsTests-" + Guid.NewGuid().ToString("N"));
        private readonly IDSDeviceManager _manager = new DSBusService().DeviceManager;

        public TrayDeviceUtilsTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The service's answer, as DeviceMenuItem and the view model receive it.
        /// </summary>
        private class Result : IDSAsyncResultHandler
        {
            /// <summary>
            /// OnActionFinished sets this event, and Wait waits on it for up to five seconds before
            /// returning the error code.
            /// </summary>
            private readonly ManualResetEventSlim _finished = new ManualResetEventSlim();
            private int _result;

            public void OnActionProcess(int nPercent, out int pbIsCanceled)
            {
                // Never asks to cancel the action.
                pbIsCanceled = 0;
            }

            public void OnActionFinished(int nErrorCode)
            {
                _result = nErrorCode;
                _finished.Set();
            }

            public int Wait()
            {
                Assert.True(_finished.Wait(5000));
                return _result;
            }
        }

        /// <summary>
        /// First row: an attached device shows its letter with the image file name. Second row:
        /// with "-" as the letter, the fallback letter "E" is shown with the media label. Third
        /// row: a mount folder replaces the letter.
        /// </summary>
        [Theory]
        [InlineData("USB#1", "G", "", "", "G: disc.iso")]
        [InlineData("", "-", "DATA DISC", "", "E: DATA DISC")]
        [InlineData("", "-", "", @"C:\mnt", @"C:\mnt disc.iso")]
        public void MountFolderAttachedDriveLetterAndMediaLabelWin(string attachedId, string letter, string mediaLabel, string mountedFolder, string expected)
        {
            Assert.Equal(expected, DeviceUtils.GetDeviceName(attachedId, "/img/disc.iso", letter, EDeviceType.enODD, mediaLabel, "E", mountedFolder));
        }

        [Fact]
        public void RemovingARamDiskEmptiesItsFolderStructureAndKeepsItsSettings()
        {
            string pathXML = Path.Combine(_folder, "ram.xml");
            // The root holds nested Folder elements and a text node. Clearing must remove both but
            // keep the Size and Letter attributes.
            File.WriteAllText(pathXML, "<?xml version=\"1.0\"?><RAMDisk Size=\"512\" Letter=\"R\"><Folder Name=\"Temp\"><Folder Name=\"a\" /></Folder>text</RAMDisk>");
            var ramDisk = new TDevice { bsId = "7", bsPathXML = pathXML };

            // A device with an XML path gives a non-empty result, whereas a TDevice with nothing
            // set gives an empty string (checked at the end).
            Assert.NotEqual("", DeviceUtils.GetRamXML(ramDisk));
            DeviceUtils.RAMFolderClearStructure(ramDisk.bsPathXML, _manager, ramDisk.bsId, new Result());

            // The file is read back straight after RAMFolderClearStructure returns, without
            // waiting on the Result.
            XElement root = XDocument.Load(pathXML).Root;
            Assert.Equal("RAMDisk", root.Name.LocalName);
            Assert.True(root.IsEmpty);
            Assert.Equal("512", (string)root.Attribute("Size"));
            Assert.Equal("R", (string)root.Attribute("Letter"));
            Assert.Equal("", DeviceUtils.GetRamXML(new TDevice()));
        }
    }
}
