/*
 * Exercises a frame record file. A writer opens a path with an information block and a fixed frame
 * size, then appends frames or overwrites them by index. A reader reopens the file, returns the
 * information block and reads frames in sequence or by index. Opening compares the header against
 * the extension given to the constructor, the recorded size and the data offset. Mismatches, short
 * frames and out-of-range indexes are refused with FileRecordHelperException, and each test writes
 * under a fresh temporary name.
 */
using System;
using System.IO;
using Galdetix.Helpers;
using Xunit;

namespace Helpers.Tests
{
    public class FileRecordHelperTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rec");

        public void Dispose()
        {
            // Deletes the record and every file whose name starts with it, which also covers the
            // numbered copies written by the header test.
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path) + "*"))
            {
                File.Delete(file);
            }
        }

        private void WriteThreeFrames()
        {
            using (var writer = new FileRecordHelper("rec"))
            {
                writer.OpenWrite(path, new byte[] { 7, 8 }, 4);
                writer.WriteNext(new byte[] { 1, 1, 1, 1 });
                // After one append, index 1 is the next free frame. The fifth byte lies beyond the
                // 4-byte frame size and is not read back, and the WriteNext that follows lands at
                // index 2.
                writer.Write(1, new byte[] { 2, 2, 2, 2, 9 });
                writer.WriteNext(new byte[] { 3, 3, 3, 3 });
                Assert.Equal(3u, writer.FrameCount);
            }
        }

        [Fact]
        public void FramesWrittenAreReadBackInOrderAndByIndex()
        {
            WriteThreeFrames();

            // The extension is given in upper case here, yet the file written with "rec" opens, so
            // the match ignores case.
            using (var reader = new FileRecordHelper("REC"))
            {
                reader.OpenRead(path, out var information);
                Assert.Equal(new byte[] { 7, 8 }, information);
                Assert.Equal(3u, reader.FrameCount);
                reader.ReadNext(out var first);
                reader.ReadNext(out var second);
                Assert.Equal(new byte[] { 1, 1, 1, 1 }, first);
                Assert.Equal(new byte[] { 2, 2, 2, 2 }, second);
                // Reading by index does not depend on where ReadNext left off.
                reader.Read(0, out var again);
                Assert.Equal(first, again);
                reader.Read(2, out var last);
                Assert.Equal(new byte[] { 3, 3, 3, 3 }, last);
            }
        }

        [Fact]
        public void AFileWhoseHeaderDoesNotMatchIsRefused()
        {
            WriteThreeFrames();
            var good = File.ReadAllBytes(path);
            var longer = Concat(good, new byte[1]);
            var badOffset = (byte[])good.Clone();
            // Setting byte 24 to 20 gives the data offset that, as the comment below says, falls
            // inside the header and information block.
            badOffset[24] = 20;

            // another extension's checksum
            Assert.Throws<FileRecordHelperException>(() => new FileRecordHelper("dat").OpenRead(path, out _));
            // a size other than the recorded one, a data offset inside the header and information
            // block, a file shorter than a header
            var refused = new[] { longer, badOffset, new byte[10] };
            for (var i = 0; i < refused.Length; i++)
            {
                var other = path + i;
                File.WriteAllBytes(other, refused[i]);
                Assert.Throws<FileRecordHelperException>(() => new FileRecordHelper("rec").OpenRead(other, out _));
                // the refused file is closed again
                File.WriteAllBytes(other, good);
            }
        }

        [Fact]
        public void AShortFrameOrAReadPastTheEndIsRefused()
        {
            using (var writer = new FileRecordHelper("rec"))
            {
                // A null information block is written as an empty one, as the reader shows below.
                writer.OpenWrite(path, null, 4);
                Assert.Throws<FileRecordHelperException>(() => writer.WriteNext(new byte[3]));
                // No frame has been written yet, so index 5 lies past the end.
                Assert.Throws<FileRecordHelperException>(() => writer.Write(5, new byte[4]));
                writer.WriteNext(new byte[4]);
            }
            using (var reader = new FileRecordHelper("rec"))
            {
                reader.OpenRead(path, out var information);
                Assert.Empty(information);
                reader.ReadNext(out _);
                // Only one frame exists, so the second sequential read runs past the end.
                Assert.Throws<FileRecordHelperException>(() => reader.ReadNext(out _));
            }
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            var result = new byte[a.Length + b.Length];
            a.CopyTo(result, 0);
            b.CopyTo(result, a.Length);
            return result;
        }
    }
}
