/*
 * Reads a byte buffer as a series of records, each made of one type byte, a four-byte big-endian
 * length and that many payload bytes. ReadResponseObjects walks the buffer and yields a view of
 * each record without copying it.
 */
using System;
using System.IO;
using UnityEngine;
using Renratix.Util;
using Renratix.Sauron.TeamPlay;
using Renratix.Sauron;

namespace Renratix.Sauron.Util
{
	public struct ResponseObject
	{
		public const byte ResponseTypeError = 1;
		
		private int Start;
		private byte[] OriginalData;
		private byte[] payload;
		private const byte ResponseTypeEnd = 0;
		
		public ResponseObject(byte[] originalData, int start)
		{
			Start = start;
			OriginalData = originalData;
			payload = null;
		}
		
		public byte Type
		{
			get
			{
				return OriginalData[Start];
			}
		}
		
		public int Length
		{
			get
			{
				// Big-endian: length bytes 00 00 01 02 give 0x0102 = 258. A first byte of 0x80 or
				// above yields a negative value.
				return ((OriginalData[Start+1]<<24) & unchecked((int)0xFF000000)) | ((OriginalData[Start+2]<<16) & 0x00FF0000) | ((OriginalData[Start+3]<<8) & 0x0000FF00) | ((OriginalData[Start+4]<<0) & 0x000000FF);
			}
		}
		
		public byte[] Payload
		{
			get
			{
				if(payload == null)
				{
					payload = new byte[Length];
					Array.Copy(OriginalData, Start+5, payload, 0, Length);
				}
				return payload;
			}
		}
		
		public string PayloadAsString
		{
			get
			{
				using(var stream = OpenStream())
				{
					string result = stream.ReadUTF();
					stream.Close();
					return result;
				}
			}
		}
		
		public ExtendedDataInputStream OpenStream()
		{
			// Opens a read-only stream over the payload bytes inside OriginalData rather than over
			// a copy.
			return new ExtendedDataInputStream(new MemoryStream(OriginalData, Start+5, Length, false));
		}
		
		public static System.Collections.Generic.IEnumerable<ResponseObject> ReadResponseObjects(byte[] bytes)
		{
			if(bytes == null)
				yield break;
			
			int index = 0;
			// Stops at a type-0 record, at fewer than five header bytes, or at a length that is
			// negative or runs past the buffer. Otherwise the next record starts length+5 bytes
			// on; for example, a 3-byte payload moves the index by 8.
			while(index < bytes.Length)
			{
				var response = new ResponseObject(bytes, index);
				if(response.Type == ResponseObject.ResponseTypeEnd)
					yield break;
				if(bytes.Length - index < 5)
					yield break;
				int length = response.Length;
				if(length < 0 || length > bytes.Length - index - 5)
					yield break;
				yield return response;
				index += length+5;
			}
		}
	}
}
