/*
 * Owns a mesh in unmanaged memory: xyz vertices and indices copied in by the constructor, plus
 * optional per-vertex colors and texture coordinates with their texture. Getters hand out raw
 * pointers that Draw3D passes to OpenGL. Those pointers stay valid only until Dispose frees the
 * buffers.
 */
using System;
using System.Runtime.InteropServices;
using Yanesdk.Draw;

namespace ab2
{
	public class ModelData : IDisposable
	{
		private GlTexture m_tex;

		private unsafe float* a_vtx;

		private unsafe uint* a_idx;

		private unsafe float* a_col;

		private unsafe float* a_tex;

		private int m_vnum;

		private int m_inum;

		private int m_tnum;

		private int m_cdim;

		private Blend m_blend;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			FreeBuffers();
		}

		public unsafe ModelData(float* vtx, uint* idx, int vnum, int inum)
		{
			a_col = null;
			m_cdim = 0;
			m_tex = null;
			a_tex = null;
			m_tnum = 0;
			m_vnum = vnum;
			// Every buffer holds 4-byte elements: vnum 10 gives 30 floats, or 120 bytes. When vtx
			// is null the copy is skipped and the buffer keeps its allocated contents.
			float* ptr = a_vtx = (float*)AllocBuffer(vnum * 3);
			if (vtx != null && 0 < m_vnum)
			{
				int num = m_vnum;
				do
				{
					ptr[0] = vtx[0];
					ptr[1] = vtx[1];
					ptr[2] = vtx[2];
					vtx += 3;
					ptr += 3;
				}
				while (--num != 0);
			}
			m_inum = inum;
			uint* ptr2 = a_idx = (uint*)AllocBuffer(inum);
			if (0 < m_inum)
			{
				for (int num2 = m_inum; num2 != 0; num2--)
				{
					*ptr2 = *idx;
					idx++;
					ptr2++;
				}
			}
			m_blend = Blend.NORMAL;
		}

		private static unsafe void* AllocBuffer(int count)
		{
			// The count is widened to long before multiplying by the 4-byte element size.
			return (void*)Marshal.AllocHGlobal(new IntPtr((long)count * 4));
		}

		private static unsafe void FreeBuffer(void* ptr)
		{
			Marshal.FreeHGlobal((IntPtr)ptr);
		}

		private unsafe void FreeBuffers()
		{
			if (m_tex != null)
			{
				m_tex.Release();
			}
			FreeBuffer(a_vtx);
			FreeBuffer(a_idx);
			if (a_col != null)
			{
				FreeBuffer(a_col);
			}
			if (a_tex != null)
			{
				FreeBuffer(a_tex);
			}
		}

		/// <summary>
		/// Reads exactly m_vnum xyz triples, so the source must hold at least 3 × m_vnum floats.
		/// </summary>
		public unsafe void SetVertex(float* vtx)
		{
			float* ptr = a_vtx;
			for (int i = 0; i < m_vnum; i++)
			{
				ptr[0] = vtx[0];
				ptr[1] = vtx[1];
				ptr[2] = vtx[2];
				vtx += 3;
				ptr += 3;
			}
		}

		public unsafe void SetColor(float* col, int dim)
		{
			if (col == null)
			{
				FreeBuffer(a_col);
				a_col = null;
				m_cdim = 0;
				return;
			}
			// The buffer is reallocated only when the dimension changes; vnum 4 with dim 4 needs
			// 16 floats. Calls with the same dimension reuse and overwrite the buffer.
			if (m_cdim != dim)
			{
				m_cdim = dim;
				float* ptr = a_col;
				if (ptr != null)
				{
					FreeBuffer(ptr);
				}
				a_col = (float*)AllocBuffer(m_vnum * m_cdim);
			}
			float* ptr2 = a_col;
			int num;
			int num2;
			if ((num = 0) < m_vnum)
			{
				do
				{
					if ((num2 = 0) < m_cdim)
					{
						do
						{
							*(ptr2++) = *(col++);
						}
						while (++num2 < m_cdim);
					}
				}
				while (++num < m_vnum);
			}
		}

		public unsafe void Load(string str, float* tex, int n)
		{
			m_tex = new GlTexture();
			m_tex.Load(str);
			// n << 1 allocates 2n floats, one u,v pair for each of the n coordinates.
			float* ptr = a_tex = (float*)AllocBuffer(n << 1);
			m_tnum = n;
			for (int i = 0; i < m_tnum; i++)
			{
				ptr[0] = tex[0];
				ptr[1] = tex[1];
				tex += 2;
				ptr += 2;
			}
		}

		/// <summary>
		/// Dropping the reference makes FreeBuffers skip the texture later.
		/// </summary>
		public void Release()
		{
			if (m_tex != null)
			{
				m_tex.Release();
				m_tex.Dispose();
			}
			m_tex = null;
		}

		public void Bind()
		{
			m_tex.Bind();
		}

		public void Unbind()
		{
			m_tex.Unbind();
		}

		public unsafe float* GetVertex()
		{
			return a_vtx;
		}

		public unsafe uint* GetIndex()
		{
			return a_idx;
		}

		public int GetIndexNum()
		{
			return m_inum;
		}

		public unsafe float* GetColor()
		{
			return a_col;
		}

		public int GetColDim()
		{
			return m_cdim;
		}

		public unsafe float* GetTexVertex()
		{
			return a_tex;
		}

		public int GetTexNum()
		{
			return m_tnum;
		}

		public float GetTexWidth()
		{
			return m_tex.Width;
		}

		public float GetTexHeight()
		{
			return m_tex.Height;
		}

		public void SetBlend(Blend b)
		{
			m_blend = b;
		}

		public Blend GetBlend()
		{
			return m_blend;
		}
	}
}
