/*
 * Stores a sequence of fixed-size frames in a file behind a packed binary header and a block of
 * caller-supplied information bytes, and reads them back. The file layout is header, then
 * information, then frames. FileRecordHelper holds at most one open Reader or Writer in invoker;
 * OpenRead and OpenWrite close the current one first, and the frame calls cast invoker to the
 * matching kind. A Writer writes a placeholder header, then the information, then appends frames,
 * and only on Dispose seeks back to write the real header with counts and file size. A Reader
 * checks that header against the file and the expected extension tag before it serves frames by
 * sequential or indexed reads.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Galdetix.Helpers
{
    public class FileRecordHelper : IDisposable
    {
        /// <summary>
        /// Pack = 1 removes padding, so the marshaled header is exactly the sum of its fields: 4 +
        /// 8 + 4 + 4 + 4 + 8 + 4 = 36 bytes. That size is headerSize and the offset where the
        /// information block starts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Header
        {
            /// <summary>
            /// Holds the 4 bytes produced by GetExtension, not the extension text; ByValArray with
            /// SizeConst stores them inline in the header rather than as a reference.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ExtensionSize)]
            public byte[] Extension;
            /// <summary>
            /// Creation time as DateTime.Ticks; Reader turns it back with new DateTime(ticks).
            /// </summary>
            public long DateTime;
            public uint InformationSize;
            public uint FrameSize;
            public uint FrameCount;
            /// <summary>
            /// Absolute file position of the first frame; frame n starts at DataOffset + n *
            /// FrameSize.
            /// </summary>
            public long DataOffset;
            /// <summary>
            /// File length when the Writer closed; CheckHeader requires it to equal the actual
            /// length, so a file later truncated or appended to is rejected.
            /// </summary>
            public uint FileSize;

            /// <summary>
            /// All-zero placeholder that Writer's constructor writes to reserve the header's space;
            /// Writer.Dispose overwrites it with the real values.
            /// </summary>
            public static Header Default
            {
                get
                {
                    return new Header
                               {
                                   Extension = null,
                                   DateTime = 0,
                                   InformationSize = 0,
                                   FrameSize = 0,
                                   FrameCount = 0,
                                   DataOffset = 0,
                                   FileSize = 0
                               };
                }
            }
        }

        /// <summary>
        /// Common view of Reader and Writer, so the outer class can close either one and report
        /// FrameCount and CreateDateTime without knowing which is open.
        /// </summary>
        private interface IInvoker : IDisposable
        {
            uint FrameCount { get; }
            DateTime CreateDateTime { get; }
        }

        private class Reader : IInvoker
        {
            private readonly FileStream fileStream;
            private readonly DateTime createDateTime;
            private readonly uint frameSize;
            private readonly uint frameCount;
            private readonly long dataOffset;

            /// <summary>
            /// Number of the frame the stream position currently sits before; Read compares against
            /// it to skip the seek on sequential access.
            /// </summary>
            private int index;

            /// <summary>
            /// Opens the file, validates its size and header, returns the information block through
            /// information, and leaves the stream at frame 0. When a check fails it disposes the
            /// stream itself before throwing, because the caller never receives an object it could
            /// dispose.
            /// </summary>
            public Reader(string filename, string extension, out byte[] information)
            {
                fileStream = File.OpenRead(filename);
                var fileSize = fileStream.Length;
                if (fileSize < headerSize)
                {
                    fileStream.Dispose();
                    throw new FileRecordHelperException("File size checking failed.");
                }

                var bytes = new byte[headerSize];
                // The header occupies the first headerSize bytes and the information block follows
                // immediately, so the next read continues from position headerSize.
                readFileStream(fileStream, bytes, 0, headerSize);
                var header = BytesToHeader(bytes);

                if (!CheckHeader(header, extension, fileStream))
                {
                    fileStream.Dispose();
                    throw new FileRecordHelperException("File header checking failed.");
                }

                createDateTime = new DateTime(header.DateTime);
                frameSize = header.FrameSize;
                frameCount = header.FrameCount;
                dataOffset = header.DataOffset;
                information = new byte[header.InformationSize];
                readFileStream(fileStream, information, 0, information.Length);
                // CheckHeader only requires DataOffset not to lie before the end of the
                // information block, so the position is set explicitly rather than assumed.
                fileStream.Seek(dataOffset, SeekOrigin.Begin);
                index = 0;
            }

            /// <summary>
            /// Reads the frameSize bytes at the current position; reading beyond the end of the
            /// file makes readFileStream throw FileRecordHelperException.
            /// </summary>
            public void ReadNext(out byte[] data)
            {
                var bytes = new byte[frameSize];
                readFileStream(fileStream, bytes, 0, bytes.Length);
                ++index;
                data = bytes;
            }

            public void Read(int index, out byte[] data)
            {
                // Sequential case: the stream already sits at this frame, so no seek is needed.
                if (this.index == index)
                {
                    ReadNext(out data);
                    return;
                }

                // uint times int is computed as long in C#. Example: dataOffset 56, frameSize 16
                // and index 3 give position 56 + 48 = 104.
                fileStream.Seek(dataOffset + frameSize * index, SeekOrigin.Begin);
                this.index = index;
                ReadNext(out data);
            }

            public uint FrameCount
            {
                get { return frameCount; }
            }

            public DateTime CreateDateTime
            {
                get { return createDateTime; }
            }

            public void Dispose()
            {
                fileStream.Close();
                fileStream.Dispose();
            }
        }

        private class Writer : IInvoker
        {
            private readonly FileStream fileStream;
            private readonly string extension;
            private readonly DateTime createDateTime;
            private readonly uint informationSize;
            private readonly uint frameSize;
            private readonly long dataOffset;

            private int index;

            /// <summary>
            /// Creates or truncates filename, writes the placeholder header and the information
            /// block, and records where frames begin. A null information is stored as an empty
            /// block with InformationSize 0.
            /// </summary>
            public Writer(string filename, string extension, byte[] information, uint frameSize)
            {
                fileStream = File.Create(filename);
                this.extension = extension;
                createDateTime = DateTime.Now;
                informationSize = (uint)(information == null ? 0 : information.Length);
                this.frameSize = frameSize;
                var bytes = HeaderToBytes(Header.Default);
                writeFileStream(fileStream, bytes, 0, bytes.Length);
                if (information != null)
                {
                    writeFileStream(fileStream, information, 0, information.Length);
                }
                // Position right after the information block, that is headerSize +
                // informationSize; with 20 information bytes this is 36 + 20 = 56.
                dataOffset = (uint)fileStream.Position;
                index = 0;
            }

            /// <summary>
            /// Writes exactly frameSize bytes. A longer array contributes only its first frameSize
            /// bytes, while null or a shorter array throws before anything is written.
            /// </summary>
            public void WriteNext(byte[] data)
            {
                if (data == null || data.Length < frameSize)
                {
                    throw new FileRecordHelperException("Information format error", new ArgumentException());
                }
                writeFileStream(fileStream, data, 0, (int)frameSize);
                ++index;
            }

            /// <summary>
            /// Accepts only the next sequential index; any other index throws, so frames can be
            /// neither skipped nor overwritten.
            /// </summary>
            public void Write(int index, byte[] data)
            {
                if (this.index == index)
                {
                    WriteNext(data);
                    return;
                }

                throw new FileRecordHelperException("Unsupported action", new NotImplementedException());
            }

            /// <summary>
            /// Frames written so far; this becomes the header's FrameCount when the writer is
            /// disposed.
            /// </summary>
            public uint FrameCount
            {
                get { return (uint)index; }
            }

            public DateTime CreateDateTime
            {
                get { return createDateTime; }
            }

            /// <summary>
            /// Finalizes the file; until this runs the header holds the placeholder values. The
            /// finally closes the stream even if building or writing the header throws.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    // Frames are only ever appended, so the current position is the end of the
                    // file and serves as FileSize.
                    var header = new Header
                                     {
                                         Extension = GetExtension(extension),
                                         DateTime = createDateTime.Ticks,
                                         InformationSize = informationSize,
                                         FrameSize = frameSize,
                                         FrameCount = (uint)index,
                                         DataOffset = dataOffset,
                                         FileSize = (uint)fileStream.Position
                                     };
                    // Seeks back to offset 0 to overwrite the placeholder header in place; the
                    // rest of the file stays as written.
                    fileStream.Seek(0, SeekOrigin.Begin);
                    var bytes = HeaderToBytes(header);
                    writeFileStream(fileStream, bytes, 0, bytes.Length);
                    fileStream.Flush();
                }
                finally
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
            }
        }

        private enum Mode
        {
            Idle,
            Read,
            Write
        }

        /// <summary>
        /// Length of the tag GetExtension produces and of the header's Extension array.
        /// </summary>
        private const int ExtensionSize = 4;

        /// <summary>
        /// Marshal size of Header; it serves both as the minimum valid file length and as the
        /// position where the information block starts.
        /// </summary>
        private static readonly int headerSize = Marshal.SizeOf(default(Header));

        /// <summary>
        /// Tag text that every file opened through this instance must match; GetExtension turns it
        /// into the header bytes.
        /// </summary>
        private readonly string extension;
        /// <summary>
        /// The single open Reader or Writer, or null when nothing is open.
        /// </summary>
        private IInvoker invoker;
        private bool isDisposed;

        public FileRecordHelper(string extension)
        {
            this.extension = extension;
            invoker = null;
            isDisposed = false;
        }

        /// <summary>
        /// Closes any open reader or writer first; a writer closed here gets its final header
        /// written before the new file is opened.
        /// </summary>
        public void OpenRead(string filename, out byte[] information)
        {
            if (invoker != null)
            {
                invoker.Dispose();
                invoker = null;
            }

            invoker = new Reader(filename, extension, out information);
        }

        /// <summary>
        /// Same replacement rule as OpenRead; information may be null.
        /// </summary>
        public void OpenWrite(string filename, byte[] information, uint frameSize)
        {
            if (invoker != null)
            {
                invoker.Dispose();
                invoker = null;
            }

            invoker = new Writer(filename, extension, information, frameSize);
        }

        public void Close()
        {
            if (invoker != null)
            {
                invoker.Dispose();
                invoker = null;
            }
        }

        /// <summary>
        /// The as cast yields null when the open invoker is not a Reader or when nothing is open,
        /// so the call then throws NullReferenceException.
        /// </summary>
        public void ReadNext(out byte[] data)
        {
            (invoker as Reader).ReadNext(out data);
        }

        public void Read(int index, out byte[] data)
        {
            (invoker as Reader).Read(index, out data);
        }

        /// <summary>
        /// Same cast rule as ReadNext, applied to Writer.
        /// </summary>
        public void WriteNext(byte[] data)
        {
            (invoker as Writer).WriteNext(data);
        }

        public void Write(int index, byte[] data)
        {
            (invoker as Writer).Write(index, data);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Throws NullReferenceException when nothing is open. A Reader reports the time stored in
        /// the header, and a Writer reports the time its constructor ran.
        /// </summary>
        public DateTime CreateDateTime
        {
            get { return invoker.CreateDateTime; }
        }

        /// <summary>
        /// For a Reader this is the count from the header; for a Writer it is the number of frames
        /// written so far.
        /// </summary>
        public uint FrameCount
        {
            get { return invoker.FrameCount; }
        }

        /// <summary>
        /// Dispose(false) only marks the object disposed; an open file is closed only through
        /// Dispose or Close.
        /// </summary>
        ~FileRecordHelper()
        {
            Dispose(false);
        }

        /// <summary>
        /// Runs once. Exceptions from Close, such as a failing header write in Writer.Dispose, are
        /// swallowed so that Dispose never throws.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            if (disposing)
            {
                try
                {
                    Close();
                }
                catch
                {
                }
            }
            isDisposed = true;
        }

        /// <summary>
        /// Accepts a header only if its tag matches the expected extension and its sizes are
        /// consistent with each other and with the file.
        /// </summary>
        private static bool CheckHeader(Header header, string extension, FileStream fileStream)
        {
            var extensionBytes = GetExtension(extension);
            for (var i = 0; i < extensionBytes.Length; ++i)
            {
                if (header.Extension[i] != extensionBytes[i])
                {
                    return false;
                }
            }

            // The recorded size must equal the actual length exactly.
            if (header.FileSize != fileStream.Length)
            {
                return false;
            }

            // Frames must fit in the file: with DataOffset 56, FrameCount 10 and FrameSize 16, the
            // file needs at least 56 + 160 = 216 bytes.
            if ((header.DataOffset + (header.FrameCount * header.FrameSize)) > header.FileSize)
            {
                return false;
            }

            // Frames must not start inside the header or the information block: with 20
            // information bytes, DataOffset must be at least 36 + 20 = 56.
            if (header.DataOffset < headerSize + header.InformationSize)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns the extension text into the 4-byte tag stored in the header. Each character is
        /// upper-cased with the invariant culture and cut to one byte, so "dat" and "DAT" give the
        /// same tag.
        /// </summary>
        private static byte[] GetExtension(string ext)
        {
            var extensionBytes = new byte[ext.Length];
            for (var i = 0; i < ext.Length; ++i)
            {
                extensionBytes[i] = (byte)char.ToUpper(ext[i], CultureInfo.InvariantCulture);
            }
            // The bytes end up in little-endian order on every machine, so a file's tag compares
            // equal wherever it is read.
            var crcBytes = BitConverter.GetBytes(Crc.Crc32(0xFFFFFFFF, extensionBytes));
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(crcBytes);
            }
            return crcBytes;
        }

        private static byte[] HeaderToBytes(Header header)
        {
            return StructureHelper.StructureToBytesLite(header);
        }

        private static Header BytesToHeader(byte[] bytes)
        {
            return StructureHelper.BytesToStructureLite<Header>(bytes);
        }

        /// <summary>
        /// FileStream.Read may return fewer bytes than requested, so this loops until count bytes
        /// are in; a return of 0 means end of file and throws.
        /// </summary>
        private static void readFileStream(FileStream fs, byte[] data, int offset, int count)
        {
            while (count > 0)
            {
                var result = fs.Read(data, offset, count);
                if (result <= 0)
                {
                    throw new FileRecordHelperException("Read failed.");
                }
                offset += result;
                count -= result;
            }
        }

        private static void writeFileStream(FileStream fs, byte[] data, int offset, int count)
        {
            fs.Write(data, offset, count);
        }
    }
}
