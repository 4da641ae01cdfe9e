using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace TalroRix.Contexer
{
	/// <summary>
	/// This class is used to make a stream to COM-compatible stream
	/// </summary>
	public sealed class COMStream : System.Runtime.InteropServices.ComTypes.IStream, IDisposable
	{
		/// <summary>
		/// The source .NET stream
		/// </summary>
		Stream sourceStream;

		/// <summary>
		/// Destructor
		/// </summary>
		~COMStream()
		{
			// The finalizer releases the wrapped stream only when Dispose has not already done so.
			if (sourceStream != null)
			{
				sourceStream.Close();
				sourceStream.Dispose();
				sourceStream = null;
			}
		}

		/// <summary>
		/// Prevents a default instance of the <see cref="COMStream"/> class from being created.
		/// </summary>
		private COMStream() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="COMStream"/> class.
		/// </summary>
		/// <param name="sourceStream">The source stream.</param>
		public COMStream(Stream sourceStream)
		{
			// The stream is wrapped, not copied. Closing or disposing this wrapper closes the
			// caller's stream as well.
			this.sourceStream = sourceStream;
		}

		/// <summary>
		/// Creates a new stream object that references the same bytes as the original stream but provides a separate seek pointer to those bytes. 
		/// </summary>
		/// <param name="ppstm">when this method returns, contains the new stream object.</param>
		public void Clone(out System.Runtime.InteropServices.ComTypes.IStream ppstm)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Ensures that any changes made to a stream object that is open in transacted mode are reflected in the parent storage. 
		/// </summary>
		/// <param name="grfCommitFlags">Description of the behavior of the commit operation on the stream.</param>
		public void Commit(int grfCommitFlags)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Copies a specified number of bytes from the current seek pointer in the stream to the current seek pointer in another stream. 
		/// </summary>
		/// <param name="pstm">The destination stream.</param>
		/// <param name="cb">The number of bytes to copy from the source stream.</param>
		/// <param name="pcbRead">On successful return, contains the actual number of bytes read from the source.</param>
		/// <param name="pcbWritten">On successful return, contains the actual number of bytes written to the destination.</param>
		public void CopyTo(System.Runtime.InteropServices.ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Restricts access to a specified range of bytes in the stream. 
		/// </summary>
		/// <param name="libOffset">The byte offset for the beginning of the range.</param>
		/// <param name="cb">The length of the range in bytes</param>
		/// <param name="dwLockType">The requested restrictions on accessing the range.</param>
		public void LockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Reads a specified number of bytes from the stream object into memory starting at the current seek pointer. 
		/// </summary>
		/// <param name="pv">The buffer into which the stream is read.</param>
		/// <param name="cb">The number of bytes to read from the stream object.</param>
		/// <param name="pcbRead">A pointer to a ULONG variable that receives the actual number of bytes read from the stream object</param>
		[System.Security.SecurityCritical]
		public void Read(byte[] pv, int cb, IntPtr pcbRead)
		{
			// COM Read has no buffer offset, so the data is always placed from index 0 of pv. The
			// stream may return fewer than cb bytes, and returns 0 at its end. That real count is
			// what gets reported.
			int read = sourceStream.Read(pv, 0, cb);
			// The COM caller may pass a null pointer when it does not want the count, so the write
			// is skipped in that case.
			if (pcbRead != IntPtr.Zero)
			{
				Marshal.WriteInt32(pcbRead, read);
			}
		}

		/// <summary>
		/// Discards all changes that have been made to a transacted stream since the last commit. 
		/// </summary>
		public void Revert()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Changes the seek pointer to a new location relative to the beginning of the stream, to the end of the stream, or to the current seek pointer. 
		/// </summary>
		/// <param name="dlibMove">The displacement to be added to the location indicated by the dwOrigin parameter.</param>
		/// <param name="dwOrigin">The origin of the seek.</param>
		/// <param name="plibNewPosition">on successful return contains the offset of the seek pointer from the beginning of the stream</param>
		[System.Security.SecurityCritical]
		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
			// This cast works because the COM seek origins use the same numbers as SeekOrigin:
			// SET=0/Begin, CUR=1/Current, END=2/End.
			SeekOrigin so = (SeekOrigin)dwOrigin;
			long pos = sourceStream.Seek(dlibMove, so);
			if (plibNewPosition != IntPtr.Zero)
			{
				// The new position is 64-bit, so the full long is written to the out pointer.
				Marshal.WriteInt64(plibNewPosition, pos);
			}
		}

		/// <summary>
		/// Changes the size of the stream object.
		/// </summary>
		/// <param name="libNewSize">The new size of the stream as a number of bytes.</param>
		public void SetSize(long libNewSize)
		{
			// SetLength needs a writable and seekable stream. Otherwise the stream's own exception
			// reaches the COM caller.
			sourceStream.SetLength(libNewSize);
		}

		/// <summary>
		/// Retrieves the STATSTG structure for this stream.
		/// </summary>
		/// <param name="pstatstg">when this method returns, contains a STATSTG structure that describes this stream object.</param>
		/// <param name="grfStatFlag">Members in the STATSTG structure that this method does not return, thus saving some memory allocation operations.</param>
		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
		{
			pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
			// 2 is STGTY_STREAM. No name, times or class id are filled in, whatever grfStatFlag
			// asks for.
			pstatstg.type = 2;
			pstatstg.cbSize = sourceStream.Length;
			pstatstg.grfMode = 0;
			if (sourceStream.CanRead && sourceStream.CanWrite)
			{
				// 2 is STGM_READWRITE.
				pstatstg.grfMode |= 2;
			}
			else if ( sourceStream.CanWrite && ! sourceStream.CanRead)
			{
				// 1 is STGM_WRITE.
				pstatstg.grfMode |= 1;
			}
			else if (sourceStream.CanRead)
			{
				// 0 is STGM_READ, which grfMode already holds.
			}
			else
				throw new System.IO.IOException();
		}

		/// <summary>
		/// Removes the access restriction on a range of bytes previously restricted with the LockRegion method. 
		/// </summary>
		/// <param name="libOffset">The byte offset for the beginning of the range.</param>
		/// <param name="cb">The length, in bytes, of the range to restrict.</param>
		/// <param name="dwLockType">The access restrictions previously placed on the range.</param>
		public void UnlockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Writes a specified number of bytes into the stream object starting at the current seek pointer.
		/// </summary>
		/// <param name="pv">The buffer to write this stream to.</param>
		/// <param name="cb">The number of bytes to write to the stream.</param>
		/// <param name="pcbWritten">on successful return contains the actual number of bytes written to the stream object</param>
		[System.Security.SecurityCritical]
		public void Write(byte[] pv, int cb, IntPtr pcbWritten)
		{
			// Stream.Write either writes all cb bytes or throws, so reporting cb as the written
			// count is exact.
			sourceStream.Write(pv, 0, cb);
			if (pcbWritten != IntPtr.Zero)
			{
				Marshal.WriteInt32(pcbWritten, cb);
			}
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Setting the field to null makes a second Dispose call, or the finalizer, do nothing.
			if (sourceStream != null)
			{
				sourceStream.Close();
				sourceStream.Dispose();
				sourceStream = null;
			}
		}
	}
}
