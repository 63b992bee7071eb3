/*
 * Converts bytes to and from Ascii85 text. Each 4-byte big-endian group becomes 5 base-85 digits
 * written as characters from '!' to 'u', an all-zero group becomes a single 'z', and a final group
 * of n bytes becomes n + 1 characters. The Encode overloads funnel into the buffer-filling
 * version, which sizes the output, packs groups with EncodeValue and handles the trailing partial
 * group by zero padding and truncation. Decode first scans the text to validate characters and
 * count output bytes, then unpacks groups with DecodeValue, padding a short final group with 'u'
 * digits.
 */
using System;

namespace Renratix.Util {
    public static class Ascii85 {
        private const char c_firstCharacter = '!';
        private const char c_lastCharacter = 'u';

        public static string Encode(byte[] bytes, int start = 0) {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            // Encodes from start to the end of the array.
            return Encode(bytes, start, bytes.Length - start);
        }

        public static string Encode(byte[] bytes, int start, int length) {
            char[] ach = null;
            // A null buffer makes the worker allocate the worst-case size; cch is the count
            // actually written, which is smaller when 'z' groups occur.
            int cch = Encode(bytes, start, length, ref ach, 0);
            if (ach == null)
                return null;
            return new string(ach, 0, cch);
        }

        public static int Encode(byte[] bytes, int start, int length, ref char[] output, int outputOffset = 0) {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            int numberOfCompleteGroupsOfCharacters = (length / 4) * 5;
            int indexOfLastFullEncodableElement = start + (length / 4) * 4;
            // lengthOfPartialGroup counts the padding bytes the last group needs, not the bytes
            // present: for length 6, one full group gives 5 characters, the tail needs 8 - 6 = 2
            // padding bytes, and its 2 real bytes give 5 - 2 = 3 characters, so 8 plus
            // outputOffset; 'z' shortening is not counted.
            int lengthOfPartialGroup = (length == indexOfLastFullEncodableElement - start ? 0 : (indexOfLastFullEncodableElement - start + 4) - length);
            int requiredBufferLength = numberOfCompleteGroupsOfCharacters + ((lengthOfPartialGroup > 0) ? 5 - lengthOfPartialGroup : 0) + outputOffset;

            // Check output buffer size
            if (output == null) {
                output = new char[requiredBufferLength];
            } else if (output.Length < requiredBufferLength) {
                throw new ArgumentException("output length insufficient (was: " + output.Length + ", but needed " + requiredBufferLength + ")");
            }

            // Perform the encoding
            int indexInBytesArray = start;
            int indexInResultBuffer = outputOffset;
            while (indexInBytesArray < indexOfLastFullEncodableElement) {
                uint currentValue = (UInt32)(bytes[indexInBytesArray] << 24) |
                    (UInt32)(bytes[indexInBytesArray + 1] << 16) | 
                    (UInt32)(bytes[indexInBytesArray + 2] << 8) | 
                    (UInt32)(bytes[indexInBytesArray + 3] << 0);

                // An all-zero group becomes 'z'; stepping back 4 before the shared +5 advances the
                // output by one character.
                if (currentValue == 0) {
                    output[indexInResultBuffer] = 'z';
                    indexInResultBuffer -= 4;
                } else {
                    EncodeValue(output, indexInResultBuffer, 5, currentValue);
                }

                indexInBytesArray += 4;
                indexInResultBuffer += 5;
            }

            // Handle possible partial group of bytes remaining in buffer
            if (indexInBytesArray < start + length) {
                uint paddedLeftOverValue = (UInt32)(((indexInBytesArray < start + length) ? (bytes[indexInBytesArray] << 24) : 0) |
                    ((indexInBytesArray + 1 < start + length) ? (bytes[indexInBytesArray + 1] << 16) : 0) | 
                    ((indexInBytesArray + 2 < start + length) ? (bytes[indexInBytesArray + 2] << 8) : 0) | 
                    ((indexInBytesArray + 3 < start + length) ? (bytes[indexInBytesArray + 3] << 0) : 0));
                // Missing bytes are zero, and only the leading 5 - padding digits are kept, so 2
                // leftover bytes produce 3 characters.
                EncodeValue(output, indexInResultBuffer, 5 - lengthOfPartialGroup, paddedLeftOverValue);
                indexInResultBuffer += 5 - lengthOfPartialGroup;
            }

            // This is the end position in output, which equals the character count only when
            // outputOffset is 0.
            return indexInResultBuffer;
        }

        public static byte[] Decode(string encoded, int start = 0) {
            if (encoded == null)
                throw new ArgumentNullException("encoded");

            return Decode(encoded, start, encoded.Length - start);
        }

        public static byte[] Decode(string encoded, int start, int length) {
            if (encoded == null)
                throw new ArgumentNullException("encoded");
            
            // Compute space to allocate for result
            int bytesToAllocate = 0;
            int currentSequenceNumber = 0;
            for (int i = start; i < start + length; ++i) {
                char currentCharacter = encoded[i];
                // Every character must lie between '!' and 'u' except a 'z' at the start of a
                // group, which counts as 4 bytes on its own.
                if (currentCharacter < c_firstCharacter || currentCharacter > c_lastCharacter) {
                    if (currentSequenceNumber != 0 || currentCharacter != 'z') {
                        throw new FormatException(string.Format("Invalid character '{0}' in Ascii85 block.", currentCharacter));
                    }
                }
                currentSequenceNumber++;

                if (currentSequenceNumber == 5 || (currentCharacter == 'z' && currentSequenceNumber == 1)) {
                    bytesToAllocate += 4;
                    currentSequenceNumber = 0;
                }
            }
            // A trailing group of k characters decodes to k - 1 bytes, so 3 leftover characters
            // give 2; a single leftover character is rejected later.
            if (currentSequenceNumber > 0) {
                bytesToAllocate += currentSequenceNumber - 1;
            }
            byte[] result = new byte[bytesToAllocate];

            // Decode elements
            int indexInResult = 0;
            int indexInEncoded = start;
            // Stops while fewer than five characters remain so the tail is handled separately; a
            // 'z' here nets one input character for 4 zero bytes, which the fresh result array
            // already holds.
            int encodedStop = start + length - 4;
            while (indexInEncoded < encodedStop) {
                if (encoded[indexInEncoded] == 'z') {
                    indexInEncoded -= 4;
                } else {
                    UInt32 gatheredValue = 0;
                    try {
                        // Each digit is the character minus 33, weighted by powers of 85 from most
                        // significant; checked arithmetic turns a group above UInt32.MaxValue into
                        // a FormatException.
                        gatheredValue = checked((s_powersOf85[0] * (UInt32)(encoded[indexInEncoded] - 33)) +
                            (UInt32)(s_powersOf85[1] * (encoded[indexInEncoded + 1] - 33)) +
                            (UInt32)(s_powersOf85[2] * (encoded[indexInEncoded + 2] - 33)) +
                            (UInt32)(s_powersOf85[3] * (encoded[indexInEncoded + 3] - 33)) +
                            (UInt32)(s_powersOf85[4] * (encoded[indexInEncoded + 4] - 33)));
                    } catch (OverflowException e) {
                        throw new FormatException("The current group of characters decodes to a value greater than UInt32.MaxValue.", e);
                    }
                    DecodeValue(result, indexInResult, 4, gatheredValue);
                }

                indexInEncoded += 5;
                indexInResult += 4;
            }

            // Decode left over partial group
            while (indexInEncoded < start + length && encoded[indexInEncoded] == 'z') {
                ++indexInEncoded;
                indexInResult += 4;
            }

            if (indexInEncoded == start + length - 1) {
                throw new FormatException("The final Ascii85 block must contain more than one character.");
            }

            if (indexInEncoded < start + length) {
                UInt32 gatheredValue = 0;

                try {
                    // Missing digits are padded with 84, the highest digit, so truncating the low
                    // bytes after decoding recovers the encoded bytes; the fifth digit is always
                    // padding because a tail holds at most four characters.
                    gatheredValue = checked((s_powersOf85[0] * (UInt32)(encoded[indexInEncoded] - 33)) +
                        (s_powersOf85[1] * ((indexInEncoded + 1 < start + length) ? (UInt32)(encoded[indexInEncoded + 1] - 33) : 84)) +
                        (s_powersOf85[2] * ((indexInEncoded + 2 < start + length) ? (UInt32)(encoded[indexInEncoded + 2] - 33) : 84)) +
                        (s_powersOf85[3] * ((indexInEncoded + 3 < start + length) ? (UInt32)(encoded[indexInEncoded + 3] - 33) : 84)) +
                        (s_powersOf85[4] * 84));
                } catch (OverflowException e) {
                    throw new FormatException("The current group of characters decodes to a value greater than UInt32.MaxValue.", e);
                }
                // Writes only the bytes still unfilled, the k - 1 counted in the sizing pass.
                DecodeValue(result, indexInResult, bytesToAllocate - indexInResult, gatheredValue);
            }

            return result;
        }


        /// <summary>
        /// Produces digits from last to first by taking value mod 85 each step, but stores only
        /// indexes below length, so a truncated group keeps its most significant digits. Example:
        /// 85 gives digits 0, 0, 0, 1, 0.
        /// </summary>
        static void EncodeValue(char[] result, int start, int length, UInt32 value) {
            for (int i = 4; i >= 0; --i) {
                if (i < length) {
                    result[start + i] = (char)((value % 85) + c_firstCharacter);
                }
                value /= 85;
            }
        }

        /// <summary>
        /// Writes the top length bytes of value in big-endian order; a length of 4 writes all four.
        /// </summary>
        static void DecodeValue(byte[] result, int start, int length, UInt32 value) {
            result[start] = (byte)((value >> 24) & 0xFF);
            if (length == 1)
                return;
            result[start + 1] = (byte)((value >> 16) & 0xFF);
            if (length == 2)
                return;
            result[start + 2] = (byte)((value >> 8) & 0xFF);
            if (length == 3)
                return;
            result[start + 3] = (byte)(value & 0xFF);
        }

        /// <summary>
        /// Weights of the five digits in a group, 85 to the fourth down to 85 to the zeroth.
        /// </summary>
        static readonly UInt32[] s_powersOf85 = new UInt32[5] { 52200625, 614125, 7225, 85, 1 };
    }
}
