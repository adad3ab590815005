/*
 * Queues draw requests during a frame and plays them back once per frame through Task. The static
 * Draw, DrawSCode and AddTask methods put DrawBase items into one list per priority. The DrawTex
 * items record the blend mode that is current when they are queued. Task applies the screen offset
 * and source-alpha blending, then draws and empties the lists. The class also captures the screen
 * for transitions and builds, on first need, a white full-screen texture used by reverse blending.
 */
using System;
using System.Collections.Generic;
using Yanesdk.Draw;
using Yanesdk.System;
using Prio=ab2.Prio;

namespace ab2
{
	public partial class DrawTask : TaskBase, IDisposable
	{
		public static DrawTask m_drawtask = new DrawTask();
		public static int m_offset_x = 0;
		public static int m_offset_y = 0;

		/// <summary>
		/// One list per Prio value, indexed 0 to DRAWLIST_NUM-1; items wait here from their Draw
		/// call until the next Task empties them.
		/// </summary>
		private static List<DrawBase>[] a_ot = null;
		private static Surface m_cap = new Surface();
		private static GlTexture m_cap_tex = new GlTexture();

		private static GlTexture m_white = null;
		/// <summary>
		/// Copied into each DrawTex when it is queued, so SetBlend affects only requests made after
		/// it.
		/// </summary>
		private static Blend m_blend = Blend.NORMAL;


		public DrawTask()
		{
		}

		/// <summary>
		/// The queues and textures are static, so after this a_ot is null and no Draw, AddTask or
		/// Task call may follow.
		/// </summary>
		private void Destroy()
		{
			for (int i = 0; i < (int)Prio.DRAWLIST_NUM; i++)
			{
				foreach (DrawBase sender in a_ot[i])
				{
					if (sender != null)
					{
						sender.Dispose();
					}
				}
				a_ot[i].Clear();
			}
			a_ot = null;
			m_cap.Release();
            m_cap.Dispose();
			m_cap_tex.Release();
			m_cap_tex.Dispose();
			if (m_white != null)
			{
				m_white.Release();
				m_white.Dispose();
			}
		}

		public override int Task(object o)
		{
			CAb2System.GetScr().SetScreenOffset(m_offset_x, m_offset_y);
			CAb2System.GetScr().BlendSrcAlpha();
			// On a skipped frame the queued items are dropped without being drawn, so nothing
			// carries over into the next frame.
			if (CAb2System.GetFrameSkip())
			{
				foreach (List<DrawBase> list in a_ot)
				{
					list.Clear();
				}
			}
			else
			{
				// Lists are drawn in index order, so items at a higher Prio value are drawn after
				// those at lower ones; each list is emptied once drawn.
				foreach (List<DrawBase> list in a_ot)
				{
					foreach (DrawBase d in list)
					{
						d.Draw();
					}
					list.Clear();
				}
			}
			return 0;
		}

		public static void Draw(ModelData m, int x, int y, int z, float ax, float ay, float az, float sx, float sy, float sz)
		{
			a_ot[(int)Prio.OBJ_3D_00].Add(new Draw3D(m, x, y, z, ax, ay, az, sx, sy, sz));
		}
		public static void Draw(int n, int x, int y, int size, float scale, Prio prio, int a)
		{
			// Out-of-range priorities are clamped: -3 goes to list 0, and DRAWLIST_NUM or more
			// goes to the last list; the same clamp recurs in the overloads below.
			int num = (int)prio;
			if ((int)prio < 0)
			{
				num = 0;
			}
			else if ((int)prio >= (int)Prio.DRAWLIST_NUM)
			{
				num = (int)Prio.DRAWLIST_NUM - 1;
			}
			a_ot[num].Add(new DrawDig(n, x, y, size, scale, a));
		}

		public static void Draw(int n, int x, int y, int size, int w, int h, Prio prio, int a)
		{
			int num = (int)prio;
			if ((int)prio < 0)
			{
				num = 0;
			}
			else if ((int)prio >= (int)Prio.DRAWLIST_NUM)
			{
				num = (int)Prio.DRAWLIST_NUM - 1;
			}
			a_ot[num].Add(new DrawDig(n, x, y, size, w, h, a));
		}

		/// <summary>
		/// The w/h forms pass size -1, and the size forms pass w and h as 0; the forms without an
		/// alpha use 255.
		/// </summary>
		public static void Draw(int n, int x, int y, int w, int h, Prio prio, int a)
		{
			DrawTask.Draw(n, x, y, -1, w, h, prio, a);
		}

		public static void Draw(int n, int x, int y, int size, Prio prio, int a)
		{
			DrawTask.Draw(n, x, y, size, 0, 0, prio, a);
		}

		public static void Draw(int n, int x, int y, int w, int h, Prio prio)
		{
			DrawTask.Draw(n, x, y, -1, w, h, prio, 255);
		}

		public static void Draw(int n, int x, int y, int size, Prio prio)
		{
			DrawTask.Draw(n, x, y, size, 0, 0, prio, 255);
		}

		public static void Draw(ITexture src, int x, int y, Rect rect, Size size, Prio prio, int alpha)
		{
			int num = (int)prio;
			if ((int)prio < 0)
			{
				num = 0;
			}
			else if ((int)prio >= (int)Prio.DRAWLIST_NUM)
			{
				num = (int)Prio.DRAWLIST_NUM - 1;
			}
			a_ot[num].Add(new DrawTex(src, x, y, rect, 0, 1f, 0, 0, alpha, size, m_blend));
		}

		public static void Draw(ITexture src, int x, int y, Rect rect, Size size, Prio prio)
		{
			int num = (int)prio;
			if ((int)prio < 0)
			{
				num = 0;
			}
			else if ((int)prio >= (int)Prio.DRAWLIST_NUM)
			{
				num = (int)Prio.DRAWLIST_NUM - 1;
			}
			a_ot[num].Add(new DrawTex(src, x, y, rect, 0, 1f, 0, 0, 255, size, m_blend));
		}

		public static void Draw(ITexture src, int x, int y, Rect rect, int rad, float rate, int bx, int by, Prio prio, int alpha)
		{
			int num = (int)prio;
			if ((int)prio < 0)
			{
				num = 0;
			}
			else if ((int)prio >= (int)Prio.DRAWLIST_NUM)
			{
				num = (int)Prio.DRAWLIST_NUM - 1;
			}
			a_ot[num].Add(new DrawTex(src, x, y, rect, rad, rate, bx, by, alpha, null, m_blend));
		}

		public static void Draw(ITexture src, int x, int y, Rect rect, int rad, float rate, Prio prio)
		{
			DrawTask.Draw(src, x, y, rect, rad, rate, 0, 0, prio, 255);
		}

		public static void Draw(ITexture src, int x, int y, Rect rect, Prio prio)
		{
			DrawTask.Draw(src, x, y, rect, 0, 1f, 0, 0, prio, 255);
		}

		public static void Draw(ITexture src, int x, int y, Prio prio, int alpha)
		{
			DrawTask.Draw(src, x, y, null, 0, 1f, 0, 0, prio, alpha);
		}

		public static void Draw(ITexture src, int x, int y, Prio prio)
		{
			DrawTask.Draw(src, x, y, null, 0, 1f, 0, 0, prio, 255);
		}

		public static void DrawSCode(short n, int x, int y, int w, int h, Prio prio, int a)
		{
			int num = (int)prio;
			if ((int)prio < 0)
			{
				num = 0;
			}
			else if ((int)prio >= (int)Prio.DRAWLIST_NUM)
			{
				num = (int)Prio.DRAWLIST_NUM - 1;
			}
			a_ot[num].Add(new DrawCode(n, x, y, -1, w, h, a));
		}

		public static void DrawSCode(short n, int x, int y, int size, Prio prio, int a)
		{
			int num = (int)prio;
			if ((int)prio < 0)
			{
				num = 0;
			}
			else if ((int)prio >= (int)Prio.DRAWLIST_NUM)
			{
				num = (int)Prio.DRAWLIST_NUM - 1;
			}
			a_ot[num].Add(new DrawCode(n, x, y, size, 0, 0, a));
		}

		/// <summary>
		/// Draws every queued item without clearing the lists, so Task draws them again later. It
		/// then reads the screen into m_cap and loads that surface into t.
		/// </summary>
		public static void DrawAndCapture(GlTexture t)
		{
			CAb2System.GetScr().BlendSrcAlpha();
			foreach (List<DrawBase> list in a_ot)
			{
				foreach (DrawBase d in list)
				{
					d.Draw();
				}
			}
			m_cap.Release();
			m_cap = CAb2System.GetScr().GetSurface();
			t.Release();
			t.SetSurface(m_cap);
		}

		public static void DrawAndCapture()
		{
			DrawAndCapture(m_cap_tex);
		}

		public static void DrawCaptureTex(Prio p)
		{
            DrawTask.Draw(m_cap_tex, 0, 0, p);
		}

		public static void SetBlend(Blend b)
		{
			// REVERSE is never stored: it queues one full-screen white quad at REVERSE_WHITE drawn
			// with REVERSE blending, then restores the previous mode.
			if (b == Blend.REVERSE)
			{
				Blend blend = m_blend;
				m_blend = Blend.REVERSE;
				if (m_white == null)
				{
					CreateWhiteTexture();
				}
				Draw(m_white, 0, 0, Prio.REVERSE_WHITE);
				m_blend = blend;
			}
			else
			{
				m_blend = b;
			}
		}

		/// <summary>
		/// Unlike Draw, p is not clamped, so it must lie in 0 to DRAWLIST_NUM-1.
		/// </summary>
		public static void AddTask(DrawBase db, Prio p)
		{
			a_ot[(int)p].Add(db);
		}

		public static Surface GetCapture()
		{
			return m_cap;
		}

		public static GlTexture GetWhite()
		{
			if (m_white == null)
			{
				CreateWhiteTexture();
			}
			return m_white;
		}

		public static void SetOffset(int x, int y)
		{
			m_offset_x = x;
			m_offset_y = y;
		}

		private static void CreateWhiteTexture()
		{
			Surface s = CreateWhiteSurface();
			m_white = new GlTexture();
			m_white.SetSurface(s);
			s.Dispose();
		}

		/// <summary>
		/// A full-screen surface, opaque white.
		/// </summary>
		public static unsafe Surface CreateWhiteSurface()
		{
			// The size is fixed at 800 by 600, and every 32-bit pixel is set to 0xFFFFFFFF, all
			// four bytes 255.
			Surface s = new Surface();
			s.CreateDIB(800, 600, true);
			uint* p = (uint*)(void*)s.Pixels;
			for (int i = 0; i < 800 * 600; i++)
			{
				p[i] = 0xFFFFFFFF;
			}
			return s;
		}

		protected virtual void Dispose(bool a)
		{
			if (a)
			{
				this.Destroy();
			}
		}

		// static constructor
		static DrawTask()
		{
			// The field initializer first sets a_ot to null; this body then creates the lists
			// before any static member is used.
			a_ot = new List<DrawBase>[(int)Prio.DRAWLIST_NUM];
			for (int i = 0; i < (int)Prio.DRAWLIST_NUM; i++)
			{
				a_ot[i] = new List<DrawBase>();
			}
		}

		public sealed override void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
    }
}
