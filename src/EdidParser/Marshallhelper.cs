/*
 * Converts between byte arrays and structs through the Marshal class. Reading pins the managed
 * array with a GCHandle so its address stays fixed while PtrToStructure copies from it. Writing
 * copies the struct into freshly allocated unmanaged memory, copies those bytes into a managed
 * array, and frees the memory.
 */
using System;
using System.Runtime.InteropServices;

namespace EdidParser
{
    /// <summary>
    /// Helper methods for converting structure <-> byte[]
    /// </summary>
    public static class MarshallHelper
    {
        public static T ByteArrayToStructure<T>(this byte[] bytes) where T : struct
        {
            // The array must hold at least Marshal.SizeOf(T) bytes starting at its first element.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            T stuff = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            // PtrToStructure has already copied the values into stuff, so unpinning cannot affect
            // the result.
            handle.Free();
            return stuff;
        }

        public static T[] ByteArrayToStructureArray<T>(byte[] bytes) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            int size = Marshal.SizeOf(typeof(T));
            // Integer division drops trailing bytes that do not fill a whole element: 40 bytes
            // with an 18-byte T give 2 elements, and the last 4 bytes are ignored.
            T[] stuff = new T[bytes.Length / size];
            for (int i = 0; i < stuff.Length; i++)
                stuff[i] = (T)Marshal.PtrToStructure(IntPtr.Add(handle.AddrOfPinnedObject(), i * size), typeof(T));
            handle.Free();
            return stuff;
        }

        public static byte[] StructureToByteArray<T>(ref T tObj) where T : struct
        {
            int size = Marshal.SizeOf(tObj);
            byte[] bytes = new byte[size];

            IntPtr ptr = Marshal.AllocHGlobal(size);
            // Passing false skips freeing old content at ptr, as that memory comes fresh from
            // AllocHGlobal here.
            Marshal.StructureToPtr(tObj, ptr, false);
            Marshal.Copy(ptr, bytes, 0, size);
            Marshal.FreeHGlobal(ptr);

            return bytes;
        }

        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            // Array.Copy throws when index plus length runs past the end of data.
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
