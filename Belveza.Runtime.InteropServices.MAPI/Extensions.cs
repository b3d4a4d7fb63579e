using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Belveza.Runtime.InteropServices.MAPI
{
	/// <summary>
	/// Place for extensions
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// Converts Stream to native object.
		/// </summary>
		/// <param name="stm"></param>
		/// <returns></returns>
		public static UnsafeLockBytesOnStream GetLockBytes(this Stream stm)
		{
			return new UnsafeLockBytesOnStream(stm);
		}

		/// <summary>
		/// Converts a byte to that object. Warning uses unsafe code!
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static ILockBytes GetLockBytes(this byte[] data)
		{
			ILockBytes result;
			APIWrapper.CreateILockBytesOnHGlobal(IntPtr.Zero, true, out result);
			var ptr = Marshal.AllocHGlobal(data.Length);
			Marshal.Copy(data, 0, ptr, data.Length);
			UIntPtr written;
			// WriteAt copies the bytes into the lock-byte storage, which is why the temporary
			// buffer can be freed right after.
			result.WriteAt(0, ptr, data.Length, out written);
			Marshal.FreeHGlobal(ptr);
			return result;
		}
	}
}
