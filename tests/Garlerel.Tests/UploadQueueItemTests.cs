/*
 * Checks UploadQueueItem in two ways. The string constructor is fed values as they stand in the
 * queue file and must parse the action and the album flag. The typed constructor is checked for
 * how Name and OldName are taken from the relative paths. Save must append items to
 * UploadQueue.xml in order, and the test reads them back through the string constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Garlerel.Model;
using Xunit;

namespace Garlerel.Tests
{
    /// <summary>
    /// A change to the sync folder as it is queued in UploadQueue.xml and read back.
    /// </summary>
    public class UploadQueueItemTests
    {
        [Theory]
        [InlineData("Add", ActionToPerform.Add)]
        [InlineData("Delete", ActionToPerform.Delete)]
        [InlineData("Rename", ActionToPerform.Rename)]
        public void ActionIsReadFromItsName(string action, ActionToPerform expected)
        {
            // "True" reads as an album.
            UploadQueueItem item = new UploadQueueItem(@"C:\Pics\Trip", "Trip", action, "True");

            Assert.Equal(expected, item.ActionToPerform);
            Assert.True(item.IsAlbum);
        }

        [Fact]
        public void UnknownActionLeavesAnImageAdd()
        {
            // "Move" is no known action, so it falls back to Add. The test expects lowercase
            // "true" to read as not an album.
            UploadQueueItem item = new UploadQueueItem(@"C:\Pics\Trip", "Trip", "Move", "true");

            Assert.Equal(ActionToPerform.Add, item.ActionToPerform);
            Assert.False(item.IsAlbum);
        }

        [Fact]
        public void NamesAreTheLastSegmentsOfTheRelativePaths()
        {
            // Name and OldName are the text after the last backslash. A path with no backslash, as
            // in top, is taken whole.
            UploadQueueItem nested = new UploadQueueItem(@"C:\Pics\Trip\Day 1\b.jpg", @"Trip\Day 1\b.jpg", ActionToPerform.Rename, false, @"Trip\Day 1\a.jpg");
            UploadQueueItem top = new UploadQueueItem(@"C:\Pics\b.jpg", "b.jpg", ActionToPerform.Rename, false, "a.jpg");

            Assert.Equal("b.jpg", nested.Name);
            Assert.Equal("a.jpg", nested.OldName);
            Assert.Equal("b.jpg", top.Name);
            Assert.Equal("a.jpg", top.OldName);
        }

        [Fact]
        public void SaveAppendsToTheQueueFileInOrder()
        {
            // A new random folder ensures that no queue file exists before the first Save.
            string dataHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "data");
            Directory.CreateDirectory(dataHome);
            // On systems other than Windows, .NET takes LocalApplicationData from XDG_DATA_HOME,
            // so the queue file goes under the fresh folder. The setting holds for the whole
            // process.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            string queuePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Garlerel\UploadQueue.xml";

            new UploadQueueItem(@"C:\Pics\Trip", "Trip", ActionToPerform.Add, true).Save();
            new UploadQueueItem(@"C:\Pics\Trip\b.jpg", @"Trip\b.jpg", ActionToPerform.Rename, false, @"Trip\a.jpg").Save();

            // The add item has no RelativeOldPath element, so the cast passes null for it.
            UploadQueueItem[] queued = XElement.Load(queuePath).Elements("UploadQueueItem")
                .Select(el => new UploadQueueItem((string)el.Element("FullPath"), (string)el.Element("RelativePath"),
                    (string)el.Element("ActionToPerform"), (string)el.Element("IsAlbum"), (string)el.Element("RelativeOldPath")))
                .ToArray();

            // The elements come back in document order, which is the order of the Save calls.
            Assert.Equal(2, queued.Length);
            Assert.Equal(@"C:\Pics\Trip", queued[0].FullPath);
            Assert.Equal(ActionToPerform.Add, queued[0].ActionToPerform);
            Assert.True(queued[0].IsAlbum);
            Assert.Equal(ActionToPerform.Rename, queued[1].ActionToPerform);
            Assert.False(queued[1].IsAlbum);
            Assert.Equal("b.jpg", queued[1].Name);
            Assert.Equal("a.jpg", queued[1].OldName);
        }
    }
}
