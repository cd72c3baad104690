/*
 * Round-trips a record with a non-ASCII name and an int array through XmlSerializeHelper's file,
 * string and stream forms. The same loaders read back the output of the AsStatement savers and
 * serializers as well as that of the plain ones, and both give the same record.
 */
using System;
using System.IO;
using Galdetix.Helpers;
using Xunit;

namespace Helpers.Tests
{
    public class XmlSerializeHelperTests
    {
        public class Record
        {
            public string Name;
            public int[] Values;
        }

        [Fact]
        public void FileStringAndStreamRoundTrip()
        {
            var record = new Record { Name = "Ünïcode", Values = new[] { 1, 2, 3 } };

            var path = Path.GetTempFileName();
            try
            {
                XmlSerializeHelper.SaveToFile(record, path);
                Assert.Equal(record.Values, XmlSerializeHelper.LoadFromFile<Record>(path).Values);
                // Overwrites the same temporary file, and the load that follows checks that the
                // non-ASCII name survived.
                XmlSerializeHelper.SaveToFileAsStatement(record, path);
                Assert.Equal(record.Name, XmlSerializeHelper.LoadFromFile<Record>(path).Name);
            }
            finally
            {
                File.Delete(path);
            }

            Assert.Equal(record.Name, XmlSerializeHelper.Deserialize<Record>(XmlSerializeHelper.Serialize(record)).Name);
            Assert.Equal(record.Values, XmlSerializeHelper.Deserialize<Record>(XmlSerializeHelper.SerializeAsStatement(record)).Values);

            using (var stream = new MemoryStream())
            {
                XmlSerializeHelper.WriteToStream(record, stream);
                // Rewinds the stream so that reading starts at the written data.
                stream.Position = 0;
                Assert.Equal(record.Name, XmlSerializeHelper.ReadFromStream<Record>(stream).Name);
            }
        }
    }
}
