/*
 * Exception thrown by FileRecordHelper when size, header, read or frame checks fail; the protected
 * constructor rebuilds an instance from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Galdetix.Helpers
{
    public class FileRecordHelperException : Exception
    {
        public FileRecordHelperException() { }

        public FileRecordHelperException(string message)
            : base(message) { }

        public FileRecordHelperException(string message, Exception innerException)
            : base(message, innerException) { }

        protected FileRecordHelperException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
