using System.IO;

namespace Renratix.Util {
    public static class StreamUtil {
        /// <summary>
        /// Reads all of the data contained in this stream, as an array of bytes.
        /// </summary>
        /// <param name="stream">The input stream to read from.</param>
        /// <returns>An array of bytes containing all of the data read from this stream.</returns>
        /// <exception cref="EndOfStreamException">When the end of the stream is reached unexpectedly.</exception>
        /// <exception cref="IOException">When an I/O error occurs.</exception>
        public static byte[] ReadAllBytes(this Stream stream) {
            // If the stream can seek based on position, just make sure to abide by those rules for start and end
            long start = 0;
            // A seekable stream is read from the start regardless of its current position. That
            // position is restored in the finally block, even on error. A non-seekable stream is
            // read from where it is and consumed.
            if(stream.CanSeek) {
                start = stream.Position;
                stream.Position = 0;
            }
            try {
                byte[] buffer = new byte[4096];
                int numValidBytes = 0;
                int bytesRead;
                while((bytesRead = stream.Read(buffer, numValidBytes, buffer.Length - numValidBytes)) > 0) {
                    numValidBytes += bytesRead;
                    if(numValidBytes == buffer.Length) {
                        // When the buffer is exactly full, one byte is probed first. A stream of
                        // exactly 4096 bytes is then returned without doubling or copying.
                        int nextByte = stream.ReadByte();
                        // If the next byte == -1, that denotes that it read the end of the input stream
                        if(nextByte != -1) {
                            byte[] newBuffer = new byte[buffer.Length * 2];
                            System.Buffer.BlockCopy(buffer, 0, newBuffer, 0, buffer.Length);
                            System.Buffer.SetByte(newBuffer, numValidBytes, (byte) nextByte);
                            buffer = newBuffer;
                            ++numValidBytes;
                        }
                    }
                }
                // An exact fit returns the working buffer itself, with no trimming copy.
                if(buffer.Length == numValidBytes) {
                    return buffer;
                } else {
                    byte[] bytes = new byte[numValidBytes];
                    System.Buffer.BlockCopy(buffer, 0, bytes, 0, numValidBytes);
                    return bytes;
                }
            } finally {
                if(stream.CanSeek) {
                    stream.Position = start;
                }
            }
        }
    }
}
