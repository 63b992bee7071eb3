/*
 * Serializes a tree of string-keyed dictionaries, lists, byte arrays, strings, integers, floats,
 * doubles, booleans, dates and nulls into a binary property list that PropertyList can parse. The
 * constructor flattens the tree breadth-first into objects, giving each entry a table index.
 * Containers and byte arrays get a new index at every occurrence, while equal scalars share one
 * index through globalObjectTable. WriteToStream writes the header, then each object in index
 * order while recording its offset, then the offset table and trailer. currentOffset must grow by
 * exactly the bytes written for the offsets to be right.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Renratix.Util
{
	public class PropertyListWriter
	{

		/// <summary>
		/// The index expected for the next container reference; it starts at 1 because index 0 is
		/// the root.
		/// </summary>
		private int writtenCount = 1;
		private byte referenceSize = 0;
        /// <summary>
        /// Maps each scalar to its first index using Equals, so the same text twice shares one
        /// entry, but boxed 1 and 1L do not.
        /// </summary>
        private Dictionary<object, int> globalObjectTable = new Dictionary<object, int>();
        private IList objects = new List<object>();
        private List<long> offsetTable = new List<long>();
        private long currentOffset = 8;
		/// <summary>
		/// Nulls are keyed and stored as this value because Dictionary keys cannot be null;
		/// writeObject emits it as marker 0x00.
		/// </summary>
		private System.DBNull NULL = System.DBNull.Value;

		private static readonly DateTime Epoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// objects grows while this loop runs, so each appended container is visited in turn. This
		/// gives a breadth-first walk in which a dictionary's keys, then its values, follow
		/// everything queued before them.
		/// </summary>
		public PropertyListWriter(object obj)
		{
			AppendObject(obj);
			
			for(int i = 0; i < objects.Count; i++)
			{
				CollectObjects(objects[i]);
			}
		}

        public static void WriteObjectToStream(object o, Stream stream)
        {
          PropertyListWriter writer = new PropertyListWriter(o);
          writer.WriteToStream(stream);
        }

        private void AppendObject(object o)
        {
            objects.Add(o);
        }

        /// <summary>
        /// Containers, and byte[] as an IList, are appended on every call, even if seen before,
        /// because WriteReference pairs each such reference with the next index in order.
        /// </summary>
        private void AppendObjectIfNecessary(object o)
		{
			if (o is Dictionary<string, object> || o is IList)
			{
				// don't return early here, because we need to always make sure
				// these get added again
				AppendObject(o);
			}
			else
			{
				if (o == null)
				{
					o = NULL;
				}

				if (!globalObjectTable.ContainsKey(o))
				{
					globalObjectTable[o] = objects.Count;
					AppendObject(o);
				}
			}
		}

		/// <summary>
		/// Only dictionaries and non-byte lists have children. Keys are queued before values,
		/// matching the order in which writeObject writes their references.
		/// </summary>
		private void CollectObjects(object o)
		{
			/* Some, but not all, objects will need to have their objList index
			 * converted to a reference table index.
			 */
			if (o is Dictionary<string, object>)
			{
				Dictionary<string, object> dict = (Dictionary<string, object>)o;
				foreach (string s in dict.Keys)
				{
					AppendObjectIfNecessary(s);
				}
				foreach (object obj in dict.Values)
				{
					AppendObjectIfNecessary(obj);
				}
			}
            else if (o is IList && !(o is byte[]))
            {
                IList array = (IList) o;
                foreach (object obj in array)
                {
                    AppendObjectIfNecessary(obj);
                }
            }
		}

        public void WriteToStream(Stream outputStream)
        {
            // referenceSize is the byte count of the largest index: 300 objects need index 299,
            // which takes 2 bytes. offsetSize likewise fits the last offset, the largest one since
            // offsets only increase.
            BinaryWriter writer = new BinaryWriter(outputStream);
            //header
            writer.Write(System.Text.Encoding.UTF8.GetBytes("bplist00"));
            
            //object data
            referenceSize = GetBytesNeededForInt(objects.Count-1);
			for(int i = 0; i < objects.Count; i++)
			{
				writeObject(writer, i);
			}

			//offset table
            byte offsetSize = GetBytesNeededForInt(offsetTable[objects.Count - 1]);
			for(int i = 0; i < objects.Count; i++)
			{
				writeLong(writer, offsetTable[i], offsetSize);
			}

			//trailer
			byte[] trailer = { 0, 0, 0, 0, 0, 0, offsetSize, referenceSize };
			// The trailer holds six zero bytes, the two sizes, the object count and top object 0
			// (the root is first). It ends with the table position, which equals currentOffset
			// because writing the table does not advance it.
			writer.Write(trailer);
			writeLong(writer, objects.Count, 8);
			writeLong(writer, 0, 8);
			writeLong(writer, currentOffset, 8);
        }

        /// <summary>
        /// Uses an unsigned shift, so 0 still needs 1 byte, any negative value needs 8, and 299
        /// needs 2.
        /// </summary>
        private byte GetBytesNeededForInt(Int64 count)
        {
            byte bytes = 0;
            do
            {
                bytes += 1;
                count = (Int64)((UInt64)count >> 8);
            }
            while (count != 0);
            return bytes;
        }

        /// <summary>
        /// Returns the position of the lowest set bit, which for a power of two is its exponent: 4
        /// gives 2.
        /// </summary>
        private static int log2(int value)
        {
            for (int i = 0; i < 31; i++)
                if (((value >> i) & 1) != 0)
                    return i;
            return Int32.MinValue;
        }

        //we only call this on positive numbers, so we can ignore the need to sign-extend
        //doesn't matter, though, because we're writing length separately
        private void writeVariableLengthLong(BinaryWriter writer, Int64 value)
        {
            // The byte count is rounded up to a power of two because the marker stores only its
            // exponent. For example, 300 needs 2 bytes, giving marker 0x11 followed by 01 2C, and
            // currentOffset grows by 3.
            int bytes = GetBytesNeededForInt(value);
            bytes = Mathf.NextPowerOfTwo(bytes);
            Byte intBitFlag = (Byte)(log2(bytes) & 0xF);
            writer.Write((Byte)(0x10 | intBitFlag));
            writeLong(writer, value, bytes);
            
            currentOffset += bytes + 1;
        }
    
		/// <summary>
		/// An index already in the offset table has its offset replaced. A new one must be exactly
		/// the next index, or this throws.
		/// </summary>
		private void writeObject(BinaryWriter writer, int i)
		{
			if (offsetTable.Count > i)
			{
				//this is an entry we've already written into the offset table
				offsetTable[i] = currentOffset;
			} 
			else if (offsetTable.Count == i)
			{
				//this is a new object which hasn't been seen yet
				offsetTable.Add(currentOffset);
			}
			else
			{
				throw new Exception("Writing out of order");
			}
			object theObj = objects[i];
			if (theObj == NULL)
			{
				writer.Write((Byte)0);
				currentOffset++;
				return;
			}
			else if (theObj is Boolean) 
			{
				if ((Boolean)theObj)
				{
					writer.Write((Byte)9);
				}
				else
				{
					writer.Write((Byte)8);
				}
				currentOffset++;
				return;
			}
			else if (theObj is Int64 || theObj is Int32 || theObj is Int16 || theObj is Byte ||
				theObj is UInt32 || theObj is UInt16 || theObj is SByte)
			{
				Int64 val = Convert.ToInt64(theObj);
                writeVariableLengthLong(writer, val);
			}
            else if (theObj is UInt64) //slightly different behavior since we are NOT sign extending here
            {
                // Values above Int64.MaxValue keep their bits, so they take 8 bytes and
                // PropertyList reads them back as negative longs.
                Int64 val = (Int64)((UInt64)theObj);
                writeVariableLengthLong(writer, val);
            }
            else if (theObj is float) // this is ALWAYS 32-bit
			{
				float val = (float)theObj;
				writer.Write((Byte)0x22);
				//NOTE: this may end up being 32, 64, 80, or 128 bits, but we currently always use 32 bit representation
				//NOTE: 80-bit is not supported by .NET right now

				/*Write big-endian float */
				writer.Write(reverse(BitConverter.GetBytes(val)));

				// 1 byte for the type flag, and the remainder for the value
				currentOffset += 1 + 4;
				return;
			}
			else if (theObj is double)
			{
				//single or double -- since we can write Singles into property lists, we need to write doubles that are really singles
				double val = (double)theObj;
				// A double that converts to float unchanged, such as 0.5, is written as a 4-byte
				// real (0x22); 0.1 does not convert exactly and takes 8 bytes (0x23).
				if ((float)val == val)
				{
					writer.Write((Byte)0x22);
					writer.Write(reverse(BitConverter.GetBytes((float)val)));
					currentOffset += 1 + 4;
				} 
				else
				{
					writer.Write((Byte) 0x23);
					writer.Write(reverse(BitConverter.GetBytes(val)));
					currentOffset += 1 + 8;
				}
				return;
			}
			else if (theObj is DateTime)
			{
				writer.Write((Byte) 0x33);
				// The double's raw bits are written big-endian, which is how PropertyList reads
				// dates back.
				double secondsSinceEpoch = PListDateFromDateTime((DateTime)theObj);
				Int64 longVal = BitConverter.ToInt64(BitConverter.GetBytes(secondsSinceEpoch), 0);
				writeLong(writer, longVal, 8);

				// date type byte + bytes for LongVal
				currentOffset += 1 + 8;
			}
			else if (theObj is byte[])
			{
				byte[] data = (byte[])theObj;
                int dataLength = data.Length;
				int bytesToWrite = dataLength;
				// Lengths up to 14 fit in the marker's low nibble, and 15 flags a following
				// integer object, so 20 bytes give 0x4F, 0x10, 0x14 and then the data.
				if (bytesToWrite <= 14)
				{
					writer.Write((Byte) (0x40 | dataLength));
					currentOffset++;
				}
				else
				{
					bytesToWrite = 0xF;
					writer.Write((Byte) (0x40 | bytesToWrite));
					currentOffset++;
					writeVariableLengthLong(writer, dataLength);
				}

				writer.Write(data);
				currentOffset += dataLength;
			}
			else if (theObj is String)
			{
				string val = (string)theObj;
				byte[] buf = System.Text.Encoding.ASCII.GetBytes(val);
				// ASCII encoding turns non-ASCII characters into '?', so the round trip matches
				// only for pure ASCII text, written one byte per character. Anything else is
				// written as big-endian UTF-16, with its length in code units.
				if (System.Text.Encoding.UTF8.GetString(buf, 0, buf.Length).Equals(val))
				{
					// if the resulting UTF8 string is the same as the given string, it is encoded as ASCII.
					int bytesToWrite = buf.Length;
					if (bytesToWrite <= 14)
					{
						writer.Write((Byte) (0x50 | buf.Length));
						currentOffset++;
					}
					else
					{
						bytesToWrite = 0xF;
						writer.Write((Byte) (0x50 | 0xF));
						currentOffset++;
						writeVariableLengthLong(writer, buf.Length);
					}
					writer.Write(buf);
					currentOffset += buf.Length;
				}
				else
				{
					//If the string is unicode it gets encoded as unicode
					byte[] unicodeBuf = System.Text.Encoding.BigEndianUnicode.GetBytes(val);
					int bytesToWrite = (unicodeBuf.Length/2);
					if (bytesToWrite <= 14)
					{
						writer.Write((Byte) (0x60 | (unicodeBuf.Length/2)));
						currentOffset++;
					}
					else
					{
						bytesToWrite = 0xF;
						writer.Write((Byte) (0x60 | 0xF));
						currentOffset++;
						writeVariableLengthLong(writer, unicodeBuf.Length/2);
					}
					writer.Write(unicodeBuf);
					currentOffset += unicodeBuf.Length;
				}
				return;
			}
			else if (theObj is IList)
			{
                //if it was another plist object, it would already be handled
                IList o = (IList)theObj; //this is ObjC's NSArray
                int count = o.Count;
                int bytesToWrite = count;
				if (bytesToWrite <= 14)
				{
					writer.Write((Byte) (0xA0 | count));
					currentOffset++;
				}
				else
				{
					bytesToWrite = 0xF;
					writer.Write((Byte) (0xA0 | 0xF));
					currentOffset++;
					writeVariableLengthLong(writer, count);
				}

                foreach (object item in o)
				{
					WriteReference(writer, item);
				}
			}
			else if (theObj is Dictionary<string, object>)
			{
                Dictionary<string, object> o = (Dictionary<string, object>)theObj;
                int count = o.Count;
				int bytesToWrite = count;
				
				if (bytesToWrite <= 14)
				{
					writer.Write((Byte) (0xD0 | count));
					currentOffset++;
				}
				else
				{
					bytesToWrite = 0xF;
					writer.Write((Byte) (0xD0 | 0xF));
					currentOffset++;
					writeVariableLengthLong(writer, o.Count);
				}
				// Keys and Values enumerate in the same order, so the i-th key reference and the
				// i-th value reference form one entry, as the reader expects.
				foreach (string s in o.Keys)
				{
					WriteReference(writer, s);
				}
				foreach (object obj in o.Values)
				{
					WriteReference(writer, obj);
				}
			}
			else
			{
				throw new Exception("Cannot encode object \"" + theObj + "\" of unknown type: " + theObj.GetType());
			}
		}

		/// <summary>
		/// Subtracting DateTimes ignores Kind, so a local time is treated as if it were UTC.
		/// </summary>
		public static double PListDateFromDateTime(DateTime dateTime)
		{
			return (dateTime - Epoch).TotalSeconds;
		}

		/// <summary>
		/// Reverses the array in place and returns it, putting float and double bytes from
		/// BitConverter into big-endian order on a little-endian platform.
		/// </summary>
		private byte[] reverse(byte[] value)
		{
			// reverse the bytes
			for(int i = 0; i < value.Length/2; i++)
			{
				byte temp = value[i];
				value[i] = value[value.Length - i - 1];
				value[value.Length - i - 1] = temp;
			}
			return value;
		}

        /// <summary>
        /// Containers must be referenced in the order they were appended: the next one is expected
        /// at writtenCount, and a mismatch throws. A scalar uses its shared index, and writtenCount
        /// moves past that index when it is the newest so far, since scalars sit between containers
        /// in objects.
        /// </summary>
        private void WriteReference(BinaryWriter writer, object o)
        {
            this.currentOffset += referenceSize;
            if (o is Dictionary<string, object> || o is IList)
            {
                if (objects[writtenCount] != o)
                    throw new Exception("This code is broken - reference index doesn't actually reference expected object");
                writeLong(writer, writtenCount, this.referenceSize);
                writtenCount++;
            }
            else
            {
                if (o == null)
                {
                    o = NULL;
                }
                int index = globalObjectTable[o];
                if (!objects[index].Equals(o))
                    throw new Exception("This code is broken - reference index doesn't actually reference expected object");
                writeLong(writer, index, this.referenceSize);
                if (index >= writtenCount)
                {
                    writtenCount = index + 1;
                }
            }
        }

		/// <summary>
		/// Writes the low bytes of l, most significant first: 300 with 2 bytes gives 01 2C.
		/// </summary>
		private void writeLong(BinaryWriter writer, long l, int bytes)
		{
			byte[] buf = BitConverter.GetBytes(l);
			Array.Reverse(buf);
			writer.Write(buf, 8-bytes, bytes);
		}

		private void writeInt(BinaryWriter writer, int i)
		{
			writer.Write((Byte)(i >> 24));
			writer.Write((Byte)(i >> 16));
			writer.Write((Byte)(i >> 8));
			writer.Write((Byte)(i & 0xFF));
		}
    }
}
