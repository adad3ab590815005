using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Yanesdk.System;

namespace ab2
{
	internal partial class FileArchiverAb2 : FileArchiverBase, IDisposable
	{
		private IFileReader m_pReader;
		private ArchiveFileList arcFileList;
		private bool readCache;
		private Encoding codePage = Encoding.UTF8;
		private string ExtName = "";

		private void Destroy()
		{
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsExist(string filename)
		{
			return FileSys.IsExist(filename);
		}


		public override DirEnumerator GetEnumerator(string filename)
		{
			return null;
		}


		/// <summary>
		/// Walks up the parent folders of filename and, at each level, tries the archive named
		/// after that folder (plus ExtName). The entry name is always the file's pure name. Returns
		/// null if no archive has it.
		/// </summary>
		private byte[] InnerRead(string filename, [MarshalAs(UnmanagedType.U1)] bool bRead)
		{
			string entry = "";
			string lastEntry = string.Empty;
			for (string dir = FileSys.GetDirName(filename); dir.Length != 0; dir = FileSys.GetDirName(dir))
			{
				// Stops if the directory name is not shorter than the path, which prevents looping
				// forever at the root.
				if (dir.Length >= filename.Length)
				{
					break;
				}
				string name = FileSys.GetPureFileName(filename);
				if (name == null)
				{
					return null;
				}
				if (lastEntry.Length == 0)
				{
					entry = name;
				}
				else
				{
					entry = lastEntry;
				}

				dir = dir.Substring(0, dir.Length - 1);
				byte[] result = Read(dir + ExtName, entry, bRead);
				if (result != null)
				{
					return result;
				}
				lastEntry = entry;
				filename = dir;
			}
			return null;
		}

		/// <summary>
		/// FileSys's entry point: the file out of the archive standing where one of its folders
		/// would, or null.
		/// </summary>
		public override byte[] Read(string filename)
		{
			return InnerRead(filename, true);
		}

		/// <summary>
		/// Reads entry out of the archive file, or null when there is no such file or entry. The
		/// archive: an int entry count, then for each entry the byte length of its name (ushort),
		/// the name (codePage), its offset from the archive's start (uint), its size (uint) and
		/// its enc (short), all little-endian; the entries' bytes lie at their offsets.
		/// </summary>
		private byte[] Read(string archive, string entry, [MarshalAs(UnmanagedType.U1)] bool bRead)
		{
			if (!FileSys.IsExist(archive))
			{
				return null;
			}
			using (FileStream f = new FileStream(archive, FileMode.Open, FileAccess.Read))
			using (StreamRandAccessor acc = new StreamRandAccessor(f))
			{
				byte[] head = new byte[4];
				acc.Read(head, 0, 4);
				int count = BitConverter.ToInt32(head, 0);
				int pos = 4;
				for (int i = 0; i < count; i++)
				{
					acc.Read(head, pos, 2);
					int len = BitConverter.ToUInt16(head, 0);
					byte[] rec = new byte[len + 10];
					// A table cut short means this is no archive.
					if (acc.Read(rec, pos + 2, (uint)rec.Length) != rec.Length)
					{
						return null;
					}
					pos += 2 + rec.Length;
					if (codePage.GetString(rec, 0, len) == entry)
					{
						InnerAb2FileInfo info = new InnerAb2FileInfo(BitConverter.ToUInt32(rec, len), BitConverter.ToUInt32(rec, len + 4), BitConverter.ToInt16(rec, len + 8));
						return innerExtract(acc, info.m_offset, info.m_size, info.m_enc_len, bRead);
					}
				}
			}
			return null;
		}

		private byte[] innerExtract(StreamRandAccessor acc, uint offset, uint size, short enc, [MarshalAs(UnmanagedType.U1)] bool bRead)
		{
			// Throws on a size above int.MaxValue instead of wrapping to a negative value.
			byte[] array = new byte[checked((int)size)];
			int read = acc.Read(array, (int)offset, size);
			// A short read means the entry is truncated, so null is returned instead of partial
			// data.
			if (read != (int)size)
			{
				return null;
			}
			Module1.fk(array, (uint)read, enc);
			return array;
		}

		protected virtual void Dispose(bool a)
		{
		}

		public sealed override void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
