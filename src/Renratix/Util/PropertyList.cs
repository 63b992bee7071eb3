/*
 * Parses a binary property list ("bplist00") held in memory into .NET values: string-keyed
 * dictionaries, lists, strings, byte arrays, longs, floats or doubles, booleans and DateTimes.
 * Every constructor ends in Initialize, which checks the 32-byte trailer and reads the offset
 * table. It then decodes objects recursively from the top-level one through loadObject, caching
 * each decoded object by its index. With deferred loading, dictionary values stay as placeholders
 * that need the reader, offset table and cache later, so those are kept alive; otherwise they are
 * dropped once RootObject is built.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace Renratix.Util
{
	public class PropertyList
	{
		public PropertyList(Stream InStream) : this(InStream, false)
		{
		}

		public PropertyList(Stream InStream, Boolean DeferLoading) 
		{
			deferObjectLoading = DeferLoading;
            // A MemoryStream is parsed directly; any other stream is first copied into a new
            // MemoryStream in 16 KiB chunks and then closed.
            if (InStream is MemoryStream)
            {
                Initialize((MemoryStream)InStream);
                return;
            }

            byte[] dataBuf = new byte[16384];
            MemoryStream dataStream = new MemoryStream();
            int dataRead = 0;
            while ((dataRead = InStream.Read(dataBuf, 0, dataBuf.Length)) > 0)
                dataStream.Write(dataBuf, 0, dataRead);
            InStream.Close();
            Initialize(dataStream);
		}

		public PropertyList(byte[] data, Int32 offset, Int32 length) : this(data, offset, length, false)
		{
		}

		/// <summary>
		/// The MemoryStream is a read-only view of the slice, so position 0 in Initialize is
		/// data[offset].
		/// </summary>
		public PropertyList(byte[] data, Int32 offset, Int32 length, Boolean DeferLoading) 
            : this(new MemoryStream(data, offset, length, false), DeferLoading)
		{   
		}

		public PropertyList(MemoryStream data, Boolean DeferLoading)
		{
			deferObjectLoading = DeferLoading;
			Initialize(data);
		}

        public PropertyList(string filePath, string encryptionKey)
            : this(File.ReadAllBytes(filePath), encryptionKey) {}

        public PropertyList(byte[] data, string encryptionKey)
        {
            deferObjectLoading = false;
            byte[] decrypted = data;
            // Decryption is tried only when a key is given. If it throws (logged verbosely) or
            // returns null, the raw bytes are parsed instead, so an unencrypted file still loads
            // when a key is supplied.
            if (encryptionKey != null)
            {
                try
                {
                    decrypted = EncryptionUtil.DecryptThenDecompressData(data, encryptionKey);
                }
                catch (Exception e)
                {
                    Renratix.Sauron.Sauron.Instance.LogVerbose("Exception while decrypting data: " + e);
                }
                if (decrypted == null)
                {
                    decrypted = data;
                }
            }            
            Initialize(new MemoryStream(decrypted, 0, decrypted.Length, false));
        }

        private void Initialize(MemoryStream dataStream)
		{
            dataStream.Position = 0;
            reader = new BinaryReader(dataStream);

            String fileType = new String(reader.ReadChars(8));
			if (!fileType.Equals("bplist00"))
				throw new Exception("Unsupported File Format");

			// Read Trailer
            if (dataStream.Length < 8 + 32)
                throw new Exception("Unsupported File Format");
            // Length - 26 skips the six unused leading bytes of the 32-byte trailer and lands on
            // the offset size. The reference size and three 8-byte big-endian fields follow:
            // object count, top-level index and offset-table position.
            dataStream.Position = dataStream.Length - 26;
            byte offsetSize = reader.ReadByte();
		
            referenceSize = reader.ReadByte();
			
            long objectCount = readLong(reader, 8);
            if (objectCount > Int32.MaxValue)
                throw new Exception("Property lists with more than 2 billion values are not supported");

            long topLevelObject = readLong(reader, 8);
            long offsetTableOffset = readLong(reader, 8);

            if (offsetSize < 1 || offsetSize > 8 || referenceSize < 1 || referenceSize > 8)
                throw new Exception("Invalid property list trailer");
            long trailerOffset = dataStream.Length - 32;
            // The offset table must start after the 8-byte header and fit before the trailer. For
            // example, a 100-byte file has its trailer at 68, so a table at 50 with 2-byte entries
            // allows at most (68 - 50) / 2 = 9 objects.
            if (offsetTableOffset < 8 || offsetTableOffset > trailerOffset
                || objectCount < 0 || objectCount > (trailerOffset - offsetTableOffset) / offsetSize)
                throw new Exception("Invalid property list offset table");
            if (topLevelObject < 0 || topLevelObject >= objectCount)
                throw new Exception("Invalid property list top level object");

            // Read offset table
            dataStream.Position = offsetTableOffset;
			offsetTable = readOffsetTable(reader, offsetSize, objectCount);
			// There is one cache slot per object index, and readObjectReference bounds references
			// by its length.
			loadedObjects = new object[objectCount];

			// Read objects
			root = loadObject((int)topLevelObject, true);
		
			// Deferred placeholders read through reader, offsetTable and loadedObjects later, so
			// these are released only when everything was decoded now.
			if (!deferObjectLoading)
			{
				// Clear all the cached data
				offsetTable = null;
				loadedObjects = null;

                // Close the reader
                reader.Close();
                reader = null;
			}
		}

		public object RootObject
		{
			get
			{
				return root;
			}
		}

		/// <summary>
		/// Returns the cached value for id, or decodes it. A cached null (nil or an undecoded type)
		/// is decoded again on the next call. When deferring and not forced, only a
		/// DeferredLoadObject placeholder is cached and nothing is read. Otherwise the high nibble
		/// of the marker byte at the object's offset picks the type, and the low nibble gives a
		/// size or value.
		/// </summary>
		private object loadObject(int id, bool force)
		{
			if (loadedObjects[id] != null) 
			{
				return loadedObjects[id];
			}
			if (deferObjectLoading && !force)
			{
				loadedObjects[id] = new DeferredLoadObject(id, this);
			}
			else
			{
                reader.BaseStream.Position = offsetTable[id];
                int token = reader.ReadByte();

				int type = token & 0x000000F0;
				int info = token & 0x0000000F;
				switch(type)
				{
					case 0x00:	// nil object or bool type
						switch(info)
						{
							case 0x00:
								loadedObjects[id] = null;
								break;
							case 0x08:
								loadedObjects[id] = false;
								break;
							case 0x09:
								loadedObjects[id] = true;
								break;
							case 0x0F:
							default:
								break;
						}
						break;
					// The low nibble is a power-of-two exponent: 0x12 means 2^2 = 4 bytes.
					// Exponents above 3 would exceed 8 bytes and decode as 0 without reading.
					case 0x10:	// integer
						int intCount = info & 0x0000000F;
						intCount = (int)Math.Pow(2,intCount);
						if (intCount > 8)
						{
							loadedObjects[id] = 0;
						}
						else
						{
							long value = readLong(reader, intCount);
							loadedObjects[id] = value;
						}
						break;
					// Same exponent scheme: 0x22 is a big-endian 4-byte float and 0x23 an 8-byte
					// double; other sizes become 0.
					case 0x20:	// real
						int realCount = info & 0x0000000F;
						realCount = (int)Math.Pow(2,realCount);
						switch(realCount)
						{
							case 8:	// double
								loadedObjects[id] = BitConverter.ToDouble(EndianUtil.Reverse(reader.ReadBytes(8)), 0);
								break;
							case 4:	// float
								loadedObjects[id] = BitConverter.ToSingle(EndianUtil.Reverse(reader.ReadBytes(4)), 0);
								break;
							default:
								loadedObjects[id] = 0;
								break;
						}
						break;
					// A date is an 8-byte big-endian double of seconds from Epoch; any other size
					// gives default(DateTime) without reading.
					case 0x30:  // date
						if (info != 0x03)
						{
							loadedObjects[id] = default(DateTime);
						}
						else
						{
							double secondsSinceEpoch = BitConverter.ToDouble(EndianUtil.Reverse(reader.ReadBytes(8)), 0);

							loadedObjects[id] = DateTimeFromPListDate(secondsSinceEpoch);
						}
						break;
					case 0x40:	// data
						int dataCount = readObjectLength(reader, info, 1);
						byte[] data = new byte[dataCount];
						reader.Read(data, 0, dataCount);
						loadedObjects[id] = data;
						break;
					case 0x50:	// ASCII string
						int strCount = readObjectLength(reader, info, 1);
						byte[] strBuf = reader.ReadBytes(strCount);
						loadedObjects[id] = Encoding.UTF8.GetString(strBuf, 0, strCount);
						break;
					// The length counts UTF-16 code units, hence element size 2 and twice as many
					// bytes, decoded as big-endian.
					case 0x60:      // unicode string
						int strCount2 = readObjectLength(reader, info, 2);
						byte[] strBuf2 = reader.ReadBytes(strCount2 * 2); // 2 bytes per character
						loadedObjects[id] = Encoding.BigEndianUnicode.GetString(strBuf2);
						break;
					case 0x80:	// UID object
						loadedObjects[id] = 0;
						break;
					// Arrays and sets both become a List<object>. All references are read first
					// because decoding a child moves the stream position. The list is cached
					// before its children load, so a reference back to it returns the same partly
					// filled list instead of recursing forever.
					case 0xA0:	// array with nObjectsInArray references
					case 0xC0:	// unordered sets
                        int nObjectsInArray = readObjectLength(reader, info, referenceSize);
                        int[] objectReferences = new int[nObjectsInArray];
						
						for(int i = 0; i < nObjectsInArray; i++)
						{
                            objectReferences[i] = readObjectReference(reader);
                        }

                        List<object> array = new List<object>();
						loadedObjects[id] = array;
						for(int i = 0; i < nObjectsInArray; i++)
						{
                            array.Add(loadObject(objectReferences[i], true));
                        }
						break;
					case 0xD0: // dictionary object
						// Each entry takes two references (all key references, then all value
						// references), hence element size 2 * referenceSize.
						int nObjectsInDict = readObjectLength(reader, info, 2 * referenceSize);
                        int[] keyObjRefs = new int[nObjectsInDict];
                        for (int i = 0; i < nObjectsInDict; i++)
                        {
                          keyObjRefs[i] = readObjectReference(reader);
                        }
                        int[] valObjRefs = new int[nObjectsInDict];
                        for (int i = 0; i < nObjectsInDict; i++)
                        {
                          valObjRefs[i] = readObjectReference(reader);
                        }

						IDictionary<string, object> dict = MakeHashtableOfCapacity(nObjectsInDict);
						loadedObjects[id] = dict;

                        // Keys are always decoded. Values load unforced, so under deferred loading
                        // any value not already cached becomes a placeholder.
                        for(int i = 0; i < nObjectsInDict; i++)
                        {
                            loadObject(keyObjRefs[i], true);
                        }

                       for(int i = 0; i < nObjectsInDict; i++)
						{
                            loadObject(valObjRefs[i], false);
                        }

						// Entries whose key is not a string are skipped, and a repeated key keeps
						// its last value.
						for(int i = 0; i < nObjectsInDict; i++)
						{
                            object keyObj = loadedObjects[keyObjRefs[i]];
                            if (keyObj is String)
                                dict[(String)keyObj] = loadedObjects[valObjRefs[i]];
                        }
						break;
					default:
						break;
				}
			}
			return loadedObjects[id];
		}

		/// <summary>
		/// Gives the DateTime that dateTime becomes after being written as a plist date and read
		/// back, by passing it through the writer's conversion and then this class's inverse.
		/// </summary>
		public static DateTime NearestPListDateTime(DateTime dateTime)
		{
			return PropertyList.DateTimeFromPListDate(PropertyListWriter.PListDateFromDateTime(dateTime));
		}

		private static DateTime DateTimeFromPListDate(double secondsAfterJan1st2001)
		{
			return PropertyList.Epoch.Add(TimeSpan.FromSeconds(secondsAfterJan1st2001));
		}

		/// <summary>
		/// Reads objCount big-endian entries of offsetSize bytes. Every offset must lie inside the
		/// stream, or the file is rejected.
		/// </summary>
		private long[] readOffsetTable(BinaryReader reader, byte offsetSize, long objCount)
		{
			long[] table = new long[objCount];
            for (int i = 0; i < objCount; i++)
            {
                table[i] = readLong(reader, offsetSize);
                if (table[i] < 0 || table[i] >= reader.BaseStream.Length)
                    throw new Exception("Invalid property list object offset");
            }
            return table;
		}

		/// <summary>
		/// Reads length bytes as a big-endian integer. Sizes 1, 2 and 4 are unsigned, while 8 is
		/// signed. Other sizes, which the 1-to-8 offset and reference sizes allow, are assembled
		/// byte by byte after undoing the reversal: 01 02 03 gives 0x010203 = 66051.
		/// </summary>
		private long readLong(BinaryReader reader, int length)
		{
			byte[] buffer = reader.ReadBytes(length);
			Array.Reverse(buffer);
			switch (length)
			{
				case 1: 
					return buffer[0];
				case 2:
					return BitConverter.ToUInt16(buffer, 0);
				case 4:
					return BitConverter.ToUInt32(buffer, 0);
				case 8:
					return BitConverter.ToInt64(buffer, 0);
				default:
					Array.Reverse(buffer);
					long value = 0;
					for(int i = 0; i < length; i++)
					{
						value <<= 8;
						value |= buffer[i];
					}
					return value;
			}
		}

		/// <summary>
		/// Reads an integer object (marker 0x1n followed by 2^n bytes) holding a long length. Any
		/// other marker, or n above 3, yields 0 after consuming only the marker.
		/// </summary>
		private long readVariableLengthLong(BinaryReader reader)
		{
			int token = reader.ReadByte();
			int type = (token & 0x000000F0);
			int info = token & 0x0000000F;
			if (type != 0x10)
			{
				return 0;
			}
			else
			{
				int numBytes = info;
				numBytes = (int)System.Math.Pow(2, numBytes);
				if (numBytes > 8)
				{
					return 0;
				}
				long value = readLong(reader, numBytes);
				return value;
			}
		}

		/// <summary>
		/// A low nibble of 0 to 14 is the count itself, and 15 means an integer object follows with
		/// the count. The count times elementSize must fit in the remaining bytes: marker 0x5F then
		/// 0x10 0x20 gives 32, which needs 32 bytes left.
		/// </summary>
		private int readObjectLength(BinaryReader reader, int info, int elementSize)
		{
			long count = info & 0x0000000F;
			if (count == 0x0F)
			{
				count = readVariableLengthLong(reader);
			}
			long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
			if (count < 0 || count > remaining / elementSize)
				throw new Exception("Object length exceeds property list size");
			return (int)count;
		}

		/// <summary>
		/// A reference is a referenceSize-byte big-endian index and must fall within the object
		/// count.
		/// </summary>
		private int readObjectReference(BinaryReader reader)
		{
			long objRef = readLong(reader, referenceSize);
			if (objRef < 0 || objRef >= loadedObjects.Length)
				throw new Exception("Invalid property list object reference");
			return (int)objRef;
		}

		/// <summary>
		/// Deferred lists get a DeferredLoadDictionary so placeholders are realized on access;
		/// subclasses may override this to pick another implementation.
		/// </summary>
		protected virtual IDictionary<string, object> MakeHashtableOfCapacity(int count)
		{
			if (deferObjectLoading)
				return new DeferredLoadDictionary(count);
			else
				return new Dictionary<string, object>(count);
		}

		/// <summary>
		/// Replaces a placeholder with its decoded object the first time the value is read through
		/// the indexer or TryGetValue, and stores the result back. Keys, Values, Contains and
		/// enumeration return stored values as they are.
		/// </summary>
		public class DeferredLoadDictionary : IDictionary<string, object>
		{
			private Dictionary<string, object> wrapped;

			public DeferredLoadDictionary()
			{
				wrapped = new Dictionary<string, object>();
			}

			public DeferredLoadDictionary(int count)
			{
				wrapped = new Dictionary<string, object>(count);
			}

			/// <summary>
			/// Adds by assignment, so an existing key is overwritten instead of throwing.
			/// </summary>
			public virtual void Add(string key, object value)
			{
				wrapped[key] = value;
			}

			public virtual bool ContainsKey(string key)
			{
				return wrapped.ContainsKey(key);
			}

			public ICollection<string> Keys
			{
				get { return wrapped.Keys; }
			}

			public virtual bool Remove(string key)
			{
				return wrapped.Remove(key);
			}

			public virtual bool TryGetValue(string key, out object value)
			{
				bool r = wrapped.TryGetValue(key, out value);
				if (r && value is DeferredLoadObject)
				{
					value = ((DeferredLoadObject)value).realize();
					wrapped[key] = value;
				}
				return r;
			}

			public ICollection<object> Values
			{
				get { return wrapped.Values; }
			}

			public virtual Object this[string key]
			{
				get
				{
					object r = wrapped[key];
					if (r is DeferredLoadObject)
					{
						r = ((DeferredLoadObject)r).realize();
						this[key] = r;
					}
					return r;
				}
				set
				{
					wrapped[key] = value;
				}
			}

			/// <summary>
			/// Unlike Add(key, value), this goes through Dictionary.Add and throws on an existing
			/// key.
			/// </summary>
			public virtual void Add(KeyValuePair<string, object> item)
			{
				wrapped.Add(item.Key, item.Value);
			}

			public virtual void Clear()
			{
				wrapped.Clear();
			}

			public bool Contains(KeyValuePair<string, object> item)
			{
				return wrapped.Contains(item);
			}

			public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
			{
				((ICollection<KeyValuePair<string, object>>)wrapped).CopyTo(array, arrayIndex);
			}

			public int Count
			{
				get { return wrapped.Count; }
			}

			public virtual bool IsReadOnly
			{
				get { return false; }
			}

			/// <summary>
			/// The stored value must be the same reference (object ==), not just an equal value.
			/// </summary>
			public virtual bool Remove(KeyValuePair<string, object> item)
			{
				object current;
				if (wrapped.TryGetValue(item.Key, out current) && current == item.Value)
				{
					wrapped.Remove(item.Key);
					return true;
				}
				return false;
			}

			public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
			{
				return wrapped.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return wrapped.GetEnumerator();
			}
		}

		private class DeferredLoadObject
		{
			private object actualObject;
			private int id;
			private PropertyList owner;

			public DeferredLoadObject(int id, PropertyList owner)
			{
				this.id = id;
				this.owner = owner;
			}

			/// <summary>
			/// Clears its own cache slot first, so loadObject decodes the object instead of
			/// returning this placeholder, and then forces the load. An exception leaves the result
			/// null, and a null result is loaded again on the next call.
			/// </summary>
			public object realize()
			{
				if (actualObject == null)
				{
					try
					{
						owner.loadedObjects[id] = null;
						actualObject = owner.loadObject(id, true);
					}
					catch (Exception)
					{
					}
				}
				return actualObject;
			}
		}

        private object root;

        private BinaryReader reader;
        private bool deferObjectLoading;

        private long[] offsetTable;
        private object[] loadedObjects;
        private int referenceSize;

        private static readonly DateTime Epoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
