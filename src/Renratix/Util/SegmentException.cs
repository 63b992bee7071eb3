using System;

namespace Renratix.Util {

    /// <summary>
    /// An exception which represents an error occurring during segmented reading/writing
    /// using <see cref="ExtendedDataOutputStream"/>.
    /// </summary>
    public class SegmentException : Exception {

        /// <summary>
        /// Thrown for nested BeginSegment, EndSegment without a segment, or an exceeded max length.
        /// </summary>
        public SegmentException(string message) : base(message) {
        }

    }
}
