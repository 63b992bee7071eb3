// Stand-in for the maker's server: writes the app config as a plain binary property list ("bplist00"):
// dictionaries, arrays, strings, integers, reals and booleans, no shared objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ServerStandIn
{
	internal class BinaryPlistWriter
	{
		readonly List<byte[]> objects = new List<byte[]>();
		int refSize;

		public static byte[] Write(object root)
		{
			BinaryPlistWriter writer = new BinaryPlistWriter();
			writer.refSize = Count(root) < 256 ? 1 : 2;
			writer.Add(root);

			MemoryStream output = new MemoryStream();
			output.Write(Encoding.ASCII.GetBytes("bplist00"), 0, 8);
			long[] offsets = new long[writer.objects.Count];
			for (int i = 0; i < offsets.Length; i++)
			{
				offsets[i] = output.Position;
				output.Write(writer.objects[i], 0, writer.objects[i].Length);
			}
			long tableOffset = output.Position;
			int offsetSize = tableOffset < 256 ? 1 : tableOffset < 65536 ? 2 : 4;
			foreach (long offset in offsets)
				WriteNumber(output, offset, offsetSize);
			output.Write(new byte[6], 0, 6);
			output.WriteByte((byte)offsetSize);
			output.WriteByte((byte)writer.refSize);
			WriteNumber(output, offsets.Length, 8);
			WriteNumber(output, 0, 8);
			WriteNumber(output, tableOffset, 8);
			return output.ToArray();
		}

		static int Count(object value)
		{
			int count = 1;
			IDictionary<string, object> dict = value as IDictionary<string, object>;
			if (dict != null)
			{
				foreach (KeyValuePair<string, object> pair in dict)
					count += 1 + Count(pair.Value);
			}
			else if (value is IList && !(value is byte[]))
			{
				foreach (object item in (IList)value)
					count += Count(item);
			}
			return count;
		}

		// Objects take their index in pre-order; a container is encoded once its children have theirs.
		int Add(object value)
		{
			int index = objects.Count;
			objects.Add(null);
			MemoryStream o = new MemoryStream();
			IDictionary<string, object> dict = value as IDictionary<string, object>;
			if (dict != null)
			{
				List<int> keys = new List<int>();
				List<int> values = new List<int>();
				foreach (KeyValuePair<string, object> pair in dict)
				{
					keys.Add(Add(pair.Key));
					values.Add(Add(pair.Value));
				}
				WriteMarker(o, 0xD0, keys.Count);
				foreach (int r in keys)
					WriteNumber(o, r, refSize);
				foreach (int r in values)
					WriteNumber(o, r, refSize);
			}
			else if (value is string)
			{
				string s = (string)value;
				bool ascii = true;
				foreach (char c in s)
					ascii &= c < 128;
				if (ascii)
				{
					WriteMarker(o, 0x50, s.Length);
					o.Write(Encoding.ASCII.GetBytes(s), 0, s.Length);
				}
				else
				{
					byte[] b = Encoding.BigEndianUnicode.GetBytes(s);
					WriteMarker(o, 0x60, s.Length);
					o.Write(b, 0, b.Length);
				}
			}
			else if (value is bool)
			{
				o.WriteByte((byte)((bool)value ? 0x09 : 0x08));
			}
			else if (value is double || value is float)
			{
				o.WriteByte(0x23);
				byte[] b = BitConverter.GetBytes(Convert.ToDouble(value));
				Array.Reverse(b);
				o.Write(b, 0, 8);
			}
			else if (value is byte[])
			{
				WriteMarker(o, 0x40, ((byte[])value).Length);
				o.Write((byte[])value, 0, ((byte[])value).Length);
			}
			else if (value is IList)
			{
				List<int> items = new List<int>();
				foreach (object item in (IList)value)
					items.Add(Add(item));
				WriteMarker(o, 0xA0, items.Count);
				foreach (int r in items)
					WriteNumber(o, r, refSize);
			}
			else if (value == null)
			{
				o.WriteByte(0x00);
			}
			else
			{
				WriteInteger(o, Convert.ToInt64(value));
			}
			objects[index] = o.ToArray();
			return index;
		}

		static void WriteMarker(Stream o, int type, int count)
		{
			if (count < 15)
			{
				o.WriteByte((byte)(type | count));
			}
			else
			{
				o.WriteByte((byte)(type | 0x0F));
				WriteInteger(o, count);
			}
		}

		static void WriteInteger(Stream o, long value)
		{
			if (value >= 0 && value < 256)
			{
				o.WriteByte(0x10);
				WriteNumber(o, value, 1);
			}
			else if (value >= 0 && value < 65536)
			{
				o.WriteByte(0x11);
				WriteNumber(o, value, 2);
			}
			else if (value >= 0 && value <= uint.MaxValue)
			{
				o.WriteByte(0x12);
				WriteNumber(o, value, 4);
			}
			else
			{
				o.WriteByte(0x13);
				WriteNumber(o, value, 8);
			}
		}

		static void WriteNumber(Stream o, long value, int size)
		{
			for (int i = size - 1; i >= 0; i--)
				o.WriteByte((byte)(value >> (8 * i)));
		}
	}
}
