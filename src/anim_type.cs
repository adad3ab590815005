using System;
using System.Runtime.InteropServices;
using System.Text;
using Yanesdk.Draw;
using Yanesdk.System;

namespace ab2 {
	public class AnimRect {
		public readonly Rect rect = new Rect();
		public int ofsx;
		public int ofsy;
		public int time;
		public void Dispose() {
		}
	}

	public class AnimParamF {
		public float param;
		public int time;
		public int type;
		public void Dispose() {
		}
	}

	public class AnimInfo {
		public int num;
		public int rewind;
		public int count;
		public int p_count;
		public int time;
		public float n_param;
		public float p_param;
	}

	public class AnimControl {
		public readonly AnimInfo info = new AnimInfo();
		public AnimParamF[] a_pf;
	}

	public class DrawValue {
		public int x;
		public int y;
		public int rad;
		public int alpha;
		public float rate;
		public int prio;
	}

	public class AnimFileData : IDisposable {
		private Surface face;
		/// <summary>
		/// Loaded frame data; start_byte holds per-frame byte offsets into it.
		/// </summary>
		private unsafe sbyte *anim_data;
		private unsafe int *start_byte;
		private int num;

		/// <summary>
		/// Reads an animation file (through FileSys.Read): the image's file name, UTF-8 and
		/// zero-ended, then the motion count (int), then the motions back to back, each as
		/// AnimPart.SetAnim reads it. A missing file leaves num 0.
		/// </summary>
		public unsafe AnimFileData(string file) {
			face = new Surface();
			byte[] data = FileSys.Read(file);
			if (data == null) {
				return;
			}
			int end = Array.IndexOf(data, (byte)0);
			face.Load(Encoding.UTF8.GetString(data, 0, end));
			num = BitConverter.ToInt32(data, end + 1);
			int size = data.Length - (end + 5);
			anim_data = (sbyte*)Marshal.AllocHGlobal(size);
			Marshal.Copy(data, end + 5, (IntPtr)anim_data, size);
			start_byte = (int*)Marshal.AllocHGlobal(sizeof(int) * num);
			int pos = 0;
			for (int i = 0; i < num; i++) {
				start_byte[i] = pos;
				// Frame count, rewind, play time, then 7 slots a frame; each of the six tracks is
				// its key count, rewind, then 3 slots a key.
				pos += 12 + *(int*)(anim_data + pos) * 28;
				for (int j = 0; j < 6; j++) {
					pos += 8 + *(int*)(anim_data + pos) * 12;
				}
			}
		}

		unsafe void FreeData() {
			// A null anim_data means nothing was loaded, so the surface and both buffers are freed
			// only after a load.
			if (anim_data != null) {
				face.Release();
				if (face != null) {
					face.Dispose();
				}
				Marshal.FreeHGlobal((IntPtr)start_byte);
				Marshal.FreeHGlobal((IntPtr)anim_data);
			}
		}
		public void Release() {
			face.Release();
		}
		public unsafe void* GetAnimData(int no) {
			// Adds the frame's byte offset to the base address; no is not range-checked against
			// num.
			return ((void*)(anim_data + start_byte[no]));
		}
		public Surface GetSurface() {
			return face;
		}
		public int GetNum() {
			return this.num;
		}

		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				this.FreeData();
			}
		}

		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
