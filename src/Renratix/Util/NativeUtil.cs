/*
 * Converts between managed arrays and native arrays of pointers whose end is marked by a zero
 * pointer. ToStringArray and ToIntPtrArray take ownership of the block they read and free it with
 * FreeCoTaskMem. StringArrayToIntPtr allocates a block of that form, and FreeStringArray releases
 * one.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using System;

namespace Renratix.Util
{
	public static class NativeUtil
	{
		internal const string DllName = "Renratix";

		public static int CountArrayElements(IntPtr pointerArray)
		{
			if (pointerArray == IntPtr.Zero) return 0;
			
			int index = 0;
			// Counts pointer-sized slots until the first zero: for three strings, slots 0 to 2 are
			// non-zero and slot 3 is zero, giving 3.
			while(Marshal.ReadIntPtr(pointerArray, index * IntPtr.Size) != IntPtr.Zero )
				index++;
			
			return index;
		}
		
		public static string[] ToStringArray(this IntPtr ptr)
		{
			if (ptr == IntPtr.Zero)
				return null;
			
			int size = CountArrayElements(ptr);
			
			string[] strings = new string[size];
			
			for(int i = 0; Marshal.ReadIntPtr(ptr, i * IntPtr.Size) != IntPtr.Zero; i++)
			{
				var stringPtr = Marshal.ReadIntPtr(ptr, i * IntPtr.Size);
				strings[i] = Marshal.PtrToStringUni(stringPtr);
				// Each string is copied and then freed, and the block is freed afterwards, so ptr
				// must not be used after this call.
				Marshal.FreeCoTaskMem(stringPtr);
			}
				
			Marshal.FreeCoTaskMem(ptr);
			
			return strings;
		}
		
		public static IntPtr[] ToIntPtrArray(this IntPtr ptr)
		{
			if (ptr == IntPtr.Zero)
				return null;
			
			int size = CountArrayElements(ptr);
			
			IntPtr[] pointers = new IntPtr[size];
			
			for(int i = 0; Marshal.ReadIntPtr(ptr, i * IntPtr.Size) != IntPtr.Zero; i++)
			{
				pointers[i] = Marshal.ReadIntPtr(ptr, i * IntPtr.Size);
			}
				
			// Only the block is freed; the pointers copied out still refer to memory the caller
			// owns.
			Marshal.FreeCoTaskMem(ptr);
			
			return pointers;
		}
		
		public static IntPtr StringArrayToIntPtr(string[] strings)
		{
			if (strings == null) return IntPtr.Zero;
			
			// One extra slot holds the zero terminator: two strings with 8-byte pointers need 24
			// bytes.
			var ptr = Marshal.AllocCoTaskMem(IntPtr.Size * (strings.Length + 1));
			for(int i = 0; i < strings.Length; i++)
			{
				if (strings[i] != null)
					Marshal.WriteIntPtr(ptr, i * IntPtr.Size, Marshal.StringToHGlobalUni(strings[i]));
				else
				{
					// Writing zero at slot i ends the array there, so FreeStringArray frees only
					// strings 0 to i-1 before the exception is thrown.
					Marshal.WriteIntPtr(ptr, i * IntPtr.Size, IntPtr.Zero);
					FreeStringArray(ptr);
					throw new System.ArgumentNullException("strings[" + i + "]");
				}
			}
			
			Marshal.WriteIntPtr(ptr, strings.Length * IntPtr.Size, IntPtr.Zero);
			
			return ptr;
		}
		
		public static void FreeStringArray(IntPtr array)
		{
			if (array == IntPtr.Zero) return;
			
			for(int i = 0; Marshal.ReadIntPtr(array, i * IntPtr.Size) != IntPtr.Zero; i++)
				Marshal.FreeHGlobal(Marshal.ReadIntPtr(array, i * IntPtr.Size));
			
			Marshal.FreeCoTaskMem(array);
		}
	}
}
