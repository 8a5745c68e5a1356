/*
 * Converts between structs and raw byte arrays by marshalling through a temporary unmanaged
 * buffer, which is freed after each copy. Sizes follow the marshalled layout of T given by
 * Marshal.SizeOf, not its managed size.
 */
using System;
using System.Runtime.InteropServices;

class RawSerializer
{
	public static int SizeOf<T>()
	{
		return Marshal.SizeOf(typeof(T));
	}

	public static T ToStruct<T>(byte[] rawData)
	{
		return ToStruct<T>(rawData, 0);
	}

	public static T ToStruct<T>(byte[] rawData, int position)
	{
		// Example: an 8-byte T at position 4 fits only in arrays of 12 bytes or more, so a 10-byte
		// array yields default(T).
		int size = SizeOf<T>();
		// Returns default(T) when the array holds no whole struct from position on.
		if (position + size > rawData.Length)
		{
			return default(T);
		}
		IntPtr buffer = Marshal.AllocHGlobal(size);
		Marshal.Copy(rawData, position, buffer, size);
		T retobj = (T)Marshal.PtrToStructure(buffer, typeof(T));
		Marshal.FreeHGlobal(buffer);

		return retobj;
	}

	public static T ToStruct<T>(byte[] rawData, out int hdrSize)
	{
		// hdrSize is set before the length check, so the caller learns the header length even when
		// default(T) comes back for a too-short array.
		hdrSize = SizeOf<T>();
		if (hdrSize > rawData.Length)
		{
			return default(T);
		}
		IntPtr buffer = Marshal.AllocHGlobal(hdrSize);
		Marshal.Copy(rawData, 0, buffer, hdrSize);
		T retobj = (T)Marshal.PtrToStructure(buffer, typeof(T));
		Marshal.FreeHGlobal(buffer);

		return retobj;
	}
	
	public static byte[] ToBytes<T>(T item)
	{
		int rawsize = RawSerializer.SizeOf<T>();
		IntPtr buffer = Marshal.AllocHGlobal(rawsize);
		Marshal.StructureToPtr(item, buffer, false);
		byte[] rawdatas = new byte[rawsize];
		Marshal.Copy(buffer, rawdatas, 0, rawsize);
		Marshal.FreeHGlobal(buffer);

		return rawdatas;
	}
	
	public static byte[] ToBytes<T>(T item, int bodySize, out int hdrSize)
	{
		hdrSize = RawSerializer.SizeOf<T>();
		// The array covers both header and body, but only the header is written. For a 6-byte
		// header and bodySize 10 the result has 16 bytes, with bytes 6 to 15 left zero for the
		// caller to fill from hdrSize on.
		int rawSize = hdrSize + bodySize;
		IntPtr buffer = Marshal.AllocHGlobal(hdrSize);
		Marshal.StructureToPtr(item, buffer, false);
		byte[] rawData = new byte[rawSize];
		Marshal.Copy(buffer, rawData, 0, hdrSize);
		Marshal.FreeHGlobal(buffer);
		
		return rawData;
	}
	
	public static void Copy<T>(T src, byte[] dst, int dstIndex)
	{
		int rawsize = RawSerializer.SizeOf<T>();
		IntPtr buffer = Marshal.AllocHGlobal(rawsize);
		Marshal.StructureToPtr(src, buffer, false);
		Marshal.Copy(buffer, dst, dstIndex, rawsize);
		Marshal.FreeHGlobal(buffer);
	}
}
