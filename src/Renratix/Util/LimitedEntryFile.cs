/*
 * Stores up to maxEntries byte records in one file, reusing record slots in ring order. The header
 * holds a tag, the next slot index, a position and length pair per slot, and the tag again; record
 * bytes follow it. The constructor keeps an existing header only when both tags match and the
 * stored index is in range; otherwise it writes a zeroed header and truncates the file. WriteBytes
 * asks FindPositionForNextWrite for a place, updates the slot, writes the data and advances the
 * index. Header integers use BitConverter, so they are in the platform's byte order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Renratix.Util;
using Renratix;

namespace Renratix.Util {
    /// <summary>
    /// Creates a file containing a limited number of entries, where each entry is a byte buffer.
    /// When more than maxEntries entries are written, old entries are overwitten as a ring buffer.
    /// </summary>
    public class LimitedEntryFile {

        private int maxEntries;
        private FileStream fileStream;
        private int nextEntryIndex;

        private static readonly byte[] headerTag = ObjectUtil.GetBytes("\0LEF");

        private const int headerNextEntrySize = 4;
        private const int headerSizePerEntry = 8;

        /// <summary>
        /// Static, so every instance shares this scratch buffer for reading header integers.
        /// </summary>
        private static readonly byte[] singleIntBuffer = new byte[4];

        /// <summary>
        /// Reused by FindWrappingPositionOfSize and cleared on each call; holds position and length
        /// pairs.
        /// </summary>
        private readonly List<KeyValuePair<int, int>> sortedEntries = new List<KeyValuePair<int, int>>();

        /// <summary>
        /// Initializes a <see cref="LimitedEntryFile"/> (creating it if it doesn't exist).
        /// </summary>
        /// <param name="filePath">The path of this limited entry file.</param>
        /// <param name="maxEntries">The limit on the number of entries that this file can store.</param>
        public LimitedEntryFile(string filePath, int maxEntries) {

            // Assigned first since GetTotalHeaderLength, used just below, depends on it.
            this.maxEntries = maxEntries;

            if(maxEntries < 1) {
                throw new ArgumentException("Invalid max entries parameter");
            }

            int totalHeaderLength = GetTotalHeaderLength();
            try {
                fileStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                fileStream.Position = 0;
                nextEntryIndex = -1;
                // A file shorter than the header is treated as uninitialized.
                if(fileStream.Length >= totalHeaderLength) {
                    byte[] tagBuffer = new byte[headerTag.Length];
                    fileStream.Position = 0;
                    fileStream.Read(tagBuffer, 0, tagBuffer.Length);
                    if(ObjectUtil.ByteArraysAreEqual(headerTag, tagBuffer)) {
                        fileStream.Position = totalHeaderLength - tagBuffer.Length;
                        fileStream.Read(tagBuffer, 0, tagBuffer.Length);
                        if(ObjectUtil.ByteArraysAreEqual(headerTag, tagBuffer)) {
                            fileStream.Position = tagBuffer.Length;
                            fileStream.Read(singleIntBuffer, 0, 4);
                            nextEntryIndex = BitConverter.ToInt32(singleIntBuffer, 0);
                        }
                    }
                }
            } catch(Exception) {
                // Sometimes exceptions are thrown when reading the header, but this should suppressed since this is not a fatal error - the header will be reinitialized below.
            }

            // A fresh header has every slot at position 0 and length 0, which later reads treat as
            // never written.
            if(nextEntryIndex < 0 || nextEntryIndex >= maxEntries) {
                byte[] header = new byte[totalHeaderLength];
                for(int i = 0; i < header.Length; ++i) {
                    header[i] = 0;
                }
                int finalHeaderTagIndex = totalHeaderLength - headerTag.Length;
                for(int i = 0; i < headerTag.Length; i++) {
                    header[i] = headerTag[i];
                    header[finalHeaderTagIndex + i] = headerTag[i];
                }
                fileStream.Position = 0;
                fileStream.Write(header, 0, header.Length);
                // Truncating drops any record bytes left beyond the new header.
                fileStream.SetLength(header.Length);
                fileStream.Flush();
            }
        }

        /// <summary>
        /// The slot's position and length are written before the data, and the index advances only
        /// after it, so a write that stops partway leaves the old index in the header. With
        /// maxEntries 3 and index 2, the record fills slot 2 and the stored index becomes 0.
        /// </summary>
        public void WriteBytes(byte[] buffer, int offset, int count) {
            int writePosition = FindPositionForNextWrite(count);
            fileStream.Position = headerTag.Length + headerNextEntrySize + (nextEntryIndex * headerSizePerEntry);
            var bytes = BitConverter.GetBytes(writePosition);
            fileStream.Write(bytes, 0, 4);

            // Header ordering byte is not written until the entire contents are flushed
            // to make sure that the record is completely written out
            bytes = BitConverter.GetBytes(count);
            fileStream.Write(bytes, 0, 4);

            fileStream.Position = writePosition;
            fileStream.Write(buffer, offset, count);

            nextEntryIndex = (nextEntryIndex + 1) % maxEntries;

            fileStream.Position = headerTag.Length;
            bytes = BitConverter.GetBytes(nextEntryIndex);

            fileStream.Write(bytes, 0, 4);

            fileStream.Flush();
        }

        /// <summary>
        /// Returns null for an out-of-range number, or for a slot whose stored position lies inside
        /// the header, which covers slots never written.
        /// </summary>
        public byte[] ReadEntry(int entryNumber) {
            if(entryNumber >= 0 && entryNumber < maxEntries) {
                int position = GetPositionOfEntry(entryNumber);
                if(position >= GetTotalHeaderLength()) {
                    int length = GetLengthOfEntry(entryNumber);
                    fileStream.Position = position;
                    byte[] buffer = new byte[length];
                    fileStream.Read(buffer, 0, buffer.Length);
                    return buffer;
                }
            }
            return null;
        }

        public void FlushAndClose() {
            fileStream.Flush();
            fileStream.Close();
        }

        /// <summary>
        /// A slot position of 0 means the ring has not yet reached this slot, so the record is
        /// appended. Slot 0 goes right after the header and any other slot right after the previous
        /// slot's record. Once a slot has been used, the record is placed by
        /// FindWrappingPositionOfSize instead.
        /// </summary>
        private int FindPositionForNextWrite(int dataLength) {
            int nextPosition = GetPositionOfEntry(nextEntryIndex);
            if(nextPosition == 0) {
                if(nextEntryIndex == 0) {
                    return GetTotalHeaderLength();
                }
                return GetPositionOfEntry(nextEntryIndex - 1) + GetLengthOfEntry(nextEntryIndex - 1);
            }

            return FindWrappingPositionOfSize(dataLength);
        }

        private int GetPositionOfEntry(int entryNumber) {
            fileStream.Position = headerTag.Length + headerNextEntrySize + (entryNumber * headerSizePerEntry);
            fileStream.Read(singleIntBuffer, 0, 4);
            return BitConverter.ToInt32(singleIntBuffer, 0);
        }

        private int GetLengthOfEntry(int entryNumber) {
            fileStream.Position = headerTag.Length + headerNextEntrySize + (entryNumber * headerSizePerEntry) + 4;
            fileStream.Read(singleIntBuffer, 0, 4);
            return BitConverter.ToInt32(singleIntBuffer, 0);
        }

        /// <summary>
        /// For maxEntries 3 this is twice the tag length plus 4 plus 24 bytes.
        /// </summary>
        private int GetTotalHeaderLength() {
            return headerTag.Length * 2 + headerNextEntrySize + (maxEntries * headerSizePerEntry);
        }

        /// <summary>
        /// Finds the first gap after the header, among the other slots' records sorted by position;
        /// the slot being overwritten is left out so its space can be reused. Example with H the
        /// header length: records at H (10 bytes, being replaced), H+10 (20) and H+30 (5). An
        /// 8-byte record fits since H+8 &lt; H+10 and goes at H. A 10-byte record fails the strict
        /// test and goes at H+35.
        /// </summary>
        private int FindWrappingPositionOfSize(int dataLength) {
            sortedEntries.Clear();
            for(int entryNumber = 0; entryNumber < maxEntries; ++entryNumber) {
                if(entryNumber == nextEntryIndex) {
                    continue;
                }
                int position = GetPositionOfEntry(entryNumber);
                int length = GetLengthOfEntry(entryNumber);
                sortedEntries.Add(new KeyValuePair<int, int>(position, length));
            }

            sortedEntries.Sort((x, y) => x.Key.CompareTo(y.Key));

            int lastPossiblePos = GetTotalHeaderLength();

            foreach(KeyValuePair<int, int> entry in sortedEntries) {
                int position = entry.Key;
                int length = entry.Value;
                if(lastPossiblePos + dataLength < position) {
                    return lastPossiblePos;
                }
                lastPossiblePos = position + length;
            }

            // If no gap fits, the record goes right after the last live record.
            return lastPossiblePos;
        }

        public bool CanWrite() {
            return fileStream.CanWrite;
        }

    }
}
