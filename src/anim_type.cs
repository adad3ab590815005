using System;
using Yanesdk.Draw;

namespace ab2 {
	public class AnimRect {
		public readonly Rect rect = new Rect();
		public int ofsx;
		public int ofsy;
		public int time;
	}

	public class AnimParamF {
		public float param;
		public int time;
		public int type;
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

		unsafe void FreeData() {
			// A null anim_data means nothing was loaded, so the surface and both buffers are freed
			// only after a load.
			if (anim_data != null) {
				face.Release();
				if (face != null) {
					face.Dispose();
				}
				UnmanagedMemoryPointer.MfreeVP(start_byte);
				UnmanagedMemoryPointer.MfreeVP(anim_data);
			}
		}
		public void Release() {
			face.Release();
		}
		public unsafe void* GetAnimData(int no) {
			// Adds the frame's byte offset to the base address; no is not range-checked against
			// num.
			return ((void*)(start_byte[no] + (int)anim_data));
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
