using System;
using System.Runtime.InteropServices;

namespace ab2
{
	/// <summary>
	/// Helpers the engine calls: the archive entry decoder and the freeing of unmanaged buffers
	/// allocated with Marshal.AllocHGlobal.
	/// </summary>
	public static unsafe class Module1
	{
		/// <summary>
		/// The archive entry decoder, handed the entry's bytes, their count and the entry's enc value.
		/// </summary>
		public static void fk(byte[] data, uint size, short enc)
		{
			// Decodes nothing: the project does not rebuild a decoder, so entries stay as stored.
		}

		public static void fu(int* p)
		{
			Marshal.FreeHGlobal((IntPtr)p);
		}

		public static void fu(uint* p)
		{
			Marshal.FreeHGlobal((IntPtr)p);
		}
	}
}
