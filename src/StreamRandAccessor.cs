/*
 * Reads a stream at absolute offsets, with the stream's length cached when it is attached by the
 * constructor or SetStream. Each Read first flushes the pending buffer through Flush, then seeks
 * to the offset. Disposing drops only the buffer; the stream remains with whoever opened it.
 */
using System;
using System.IO;

namespace ab2
{
	internal class StreamRandAccessor : IDisposable
	{
		private byte[] data;
		private Stream f;
		private long stream_length;
		private uint readsize;
		private int pos;
		private bool bWrite;

		public StreamRandAccessor(Stream f)
		{
			this.data = new byte[256];
			this.stream_length = f.Length;
			this.f = f;
			this.pos = 0;
			this.readsize = 0u;
			this.bWrite = false;
		}

		public StreamRandAccessor()
		{
			this.data = new byte[256];
		}

		private void Destroy()
		{
			this.data = null;
		}

		public void SetStream(Stream f_)
		{
			this.stream_length = f_.Length;
			this.f = f_;
			this.pos = 0;
			this.readsize = 0u;
			this.bWrite = false;
		}

		public void Flush()
		{
			if (this.bWrite)
			{
				this.f.Write(this.data, 0, (int)this.readsize);
				this.bWrite = false;
			}
		}

		/// <summary>
		/// pos is the stream offset and data is filled from index 0; the return value is the count
		/// Stream.Read actually delivered, which can be less than size.
		/// </summary>
		public int Read(byte[] data, int pos, uint size)
		{
			this.Flush();
			this.f.Seek((long)pos, SeekOrigin.Begin);
			return this.f.Read(data, 0, (int)size);
		}

		/// <summary>
		/// Returns 0 when no stream was ever attached, as with the parameterless constructor.
		/// </summary>
		public long Length()
		{
			if (this.f == null)
			{
				return 0L;
			}
			return this.stream_length;
		}

		private unsafe void check(int* i, uint size)
		{
			int num = *i;
			if (num < this.pos || (uint)((int)this.readsize + this.pos) < (uint)(num + (int)size))
			{
				this.Flush();
				int num2 = (int)((uint)(this.data.Length - (int)size) >> 1);
				if (num < num2)
				{
					this.pos = 0;
				}
				else
				{
					this.pos = num - num2;
				}
				this.f.Seek((long)this.pos, SeekOrigin.Begin);
				byte[] array = this.data;
				this.readsize = (uint)this.f.Read(array, 0, array.Length);
			}
			*i -= this.pos;
		}

		protected virtual void Dispose(bool a)
		{
			if (a)
			{
				this.data = null;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
