/*
 * Gives a picture an alpha channel driven by a rule image, so the picture appears or vanishes
 * pixel by pixel. InitP loads a file and InitS copies a captured screen. Both then call InitRule,
 * which saves the original in m_base, maps the rule to one level 0–255 per pixel, and allocates
 * the palette. Each frame, CreateTransSurfaceP or CreateTransSurface rewrites only the alpha byte
 * of m_pic. Draw then uploads m_pic and queues it with DrawTask.
 */
using System;
using System.Runtime.InteropServices;
using Yanesdk.Draw;
using Yanesdk.System;


namespace ab2
{
	public class Transition : IDisposable
	{
		private const int ALPHA_LV = 256;

		private readonly GlTexture m_tex = new GlTexture();
		private readonly Surface m_rule = new Surface();
		private readonly Surface m_pic = new Surface();
		private readonly Surface m_base = new Surface();
		/// <summary>
		/// Unmanaged buffers from InitRule that live until Exit frees them: a_rule has width*height
		/// levels and a_pallet has ALPHA_LV alpha words.
		/// </summary>
		private unsafe int* a_rule;
		private unsafe UInt32* a_pallet;
		private bool b_inited;

		private void Destroy()
		{
		}

		/// <summary>
		/// A picture that appears through a rule image: the picture file is drawn through the rule.
		/// </summary>
		public void InitP(string rule, string file)
		{
			this.m_pic.Load(file);
			this.InitRule(rule);
		}

		/// <summary>
		/// The captured screen, copied, is erased through a rule image.
		/// </summary>
		public unsafe void InitS(string rule, Surface capture)
		{
			this.m_pic.CreateDIB(capture.Width, capture.Height, true);
			Buffer.MemoryCopy((void*)capture.Pixels, (void*)this.m_pic.Pixels, capture.ResourceSize, capture.ResourceSize);
			this.InitRule(rule);
		}

		/// <summary>
		/// Keeps the picture's untouched alpha in m_base, reads the rule image's grey levels (its
		/// blue byte), stretched over the picture, one level a pixel into a_rule (a missing rule
		/// gives level 0 everywhere), and allocates the palette.
		/// </summary>
		private unsafe void InitRule(string rule)
		{
			int width = this.m_pic.Width;
			int height = this.m_pic.Height;
			this.m_base.CreateDIB(width, height, true);
			Buffer.MemoryCopy((void*)this.m_pic.Pixels, (void*)this.m_base.Pixels, this.m_pic.ResourceSize, this.m_pic.ResourceSize);
			this.m_rule.Load(rule);
			int rw = this.m_rule.Width;
			int rh = this.m_rule.Height;
			uint* src = (uint*)(void*)this.m_rule.Pixels;
			this.a_rule = (int*)Marshal.AllocHGlobal(sizeof(int) * width * height);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// The rule is stretched by integer scaling. For an 800-wide picture and a
					// 400-wide rule, x=799 reads rule column 799*400/800 = 399. Rows are scaled
					// the same way.
					this.a_rule[y * width + x] = (rw == 0) ? 0 : (int)(src[y * rh / height * rw + x * rw / width] & 255u);
				}
			}
			this.a_pallet = (uint*)Marshal.AllocHGlobal(sizeof(uint) * ALPHA_LV);
			this.b_inited = true;
		}

		/// <summary>
		/// Frees the unmanaged buffers; an Init call must come again before either alpha method is
		/// used.
		/// </summary>
		public unsafe void Exit()
		{
			this.m_tex.Release();
			this.m_pic.Release();
			this.m_base.Release();
			Marshal.FreeHGlobal((IntPtr)this.a_rule);
			Marshal.FreeHGlobal((IntPtr)this.a_pallet);
			this.b_inited = false;
		}

		public unsafe void CreateTransSurface(float fade)
		{
			if (fade < 0f)
			{
				fade = 0f;
			}
			else if (fade > 1f)
			{
				fade = 1f;
			}
			// fade 0, 0.5 and 1 give offsets -255, 0 and 255. The offset is added to each saved
			// alpha and clamped, so alpha 200 at fade 0.75 becomes 200+127 = 327, which clamps to
			// 255.
			int offset = (int)(fade * 510.0 - 255.0);
			uint* src = (uint*)this.m_base.Pixels;
			uint* dst = (uint*)this.m_pic.Pixels;
			int width = this.m_pic.Width;
			int height = this.m_pic.Height;
			int count = width * height;
			if (offset > 0)
			{
				if (0 < count)
				{
					uint rest = (uint)count;
					do
					{
						int alpha = *((byte*)src + 3);
						alpha += offset;
						if (alpha > 255)
						{
							alpha = 255;
						}
						*dst = ((*dst & 16777215u) | ((uint)alpha << 24));
						src++;
						dst++;
						rest -= 1u;
					}
					while (rest > 0u);
					return;
				}
			}
			else if (0 < count)
			{
				uint rest = (uint)count;
				do
				{
					int alpha = *((byte*)src + 3);
					alpha += offset;
					if (alpha < 0)
					{
						alpha = 0;
					}
					*dst = ((*dst & 16777215u) | ((uint)alpha << 24));
					src++;
					dst++;
					rest -= 1u;
				}
				while (rest > 0u);
			}
		}

		public unsafe void CreateTransSurfaceP(float fade, int vague)
		{
			// After this inversion the threshold falls as the input rises. Input 0 makes every
			// level transparent, and input 1 with vague above 0 makes every level opaque; high
			// rule levels turn opaque first.
			fade = (float)(1.0 - fade);
			if (fade < 0f)
			{
				fade = 0f;
			}
			else if (fade > 1f)
			{
				fade = 1f;
			}
			float threshold = (float)((vague + ALPHA_LV) * (double)fade);
			int width = this.m_pic.Width;
			int height = this.m_pic.Height;
			uint* dst = (uint*)this.m_pic.Pixels;
			float ramp = (vague != 0) ? (float)(1.0 / vague) : 0f;
			float fvague = (float)vague;
			double low = (double)threshold - (double)fvague;
			for (int i = 0; i < ALPHA_LV; i++)
			{
				float level = (float)i;
				if (level <= low)
				{
					this.a_pallet[i] = 0u;
				}
				else if (level > (double)fvague + (double)threshold)
				{
					this.a_pallet[i] = 255u;
				}
				else
				{
					// Levels within vague of the threshold ramp linearly. For vague 64 and input
					// 0.5, the threshold is 160 and the band runs 96 to 224, so level 128 gives
					// (128-160+64)*255/64 = 127. When vague is 0 there is no band, only a hard
					// cut.
					this.a_pallet[i] = (uint)((double)(float)((float)((double)level - (double)threshold + fvague) * 255.0) * (double)ramp);
					if (this.a_pallet[i] > 255u)
					{
						this.a_pallet[i] = 255u;
					}
				}
				this.a_pallet[i] <<= 24;
			}
			int count = width * height;
			for (int j = 0; j < count; j++)
			{
				*dst = this.a_pallet[this.a_rule[j]] | (*dst & 16777215u);
				dst++;
			}
		}

		public void Draw(Prio prio)
		{
			// The surface is uploaded again on every call, so the latest alpha pass is what gets
			// queued.
			this.m_tex.SetSurface(this.m_pic);
			CAb2System.GetScr().BlendSrcAlpha();
			DrawTask.Draw(this.m_tex, 0, 0, prio);
		}

		public void Draw()
		{
			this.m_tex.SetSurface(this.m_pic);
			CAb2System.GetScr().BlendSrcAlpha();
			DrawTask.Draw(this.m_tex, 0, 0, Prio.FRONT_END);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsLoaded()
		{
			return this.m_tex.Loaded;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsInited()
		{
			return this.b_inited;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool a)
		{
			if (a)
			{
				// The nested finally blocks make each later Dispose run even if an earlier one
				// throws.
				try
				{
					this.m_base.Dispose();
				}
				finally
				{
					try
					{
						this.m_pic.Dispose();
					}
					finally
					{
						try
						{
							this.m_rule.Dispose();
						}
						finally
						{
							this.m_tex.Dispose();
						}
					}
				}
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
