using System;
using System.Runtime.InteropServices;
using Yanesdk.Draw;
using Yanesdk.System;


namespace ab2
{
	public class Transition : IDisposable
	{
		/// <summary>
		/// Number of rule levels; the rule values index a palette with this many entries.
		/// </summary>
		private const int ALPHA_LV = 256;

		private readonly GlTexture m_tex = new GlTexture();
		private readonly Surface m_rule = new Surface();
		private readonly Surface m_pic = new Surface();
		private readonly Surface m_base = new Surface();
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
					this.a_rule[y * width + x] = (rw == 0) ? 0 : (int)(src[y * rh / height * rw + x * rw / width] & 255u);
				}
			}
			this.a_pallet = (uint*)Marshal.AllocHGlobal(sizeof(uint) * ALPHA_LV);
			this.b_inited = true;
		}

		/// <summary>
		/// Frees the unmanaged rule and palette buffers and marks the transition as not
		/// initialised. The rule surface is left as it is.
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
			// Maps fade 0..1 to an alpha offset of -255..255; for example fade 0.75 gives 127.
			int num = (int)(fade * 510.0 - 255.0);
			uint* ptr = (uint*)((void*)this.m_base.Pixels);
			uint* ptr2 = (uint*)((void*)this.m_pic.Pixels);
			bool flag = num > 0;
			int width = this.m_pic.Width;
			int height = this.m_pic.Height;
			int num2 = width * height;
			if (flag)
			{
				if (0 < num2)
				{
					uint num3 = (uint)num2;
					do
					{
						// Reads the alpha byte, the 4th byte of each 32-bit pixel, from the base
						// surface.
						int num4 = *((byte*)ptr + 3);
						num4 += num;
						if (num4 > 255)
						{
							num4 = 255;
						}
						*ptr2 = ((*ptr2 & 16777215u) | (uint)((uint)num4 << 24));
						ptr++;
						ptr2++;
						num3 -= 1u;
					}
					while (num3 > 0u);
					return;
				}
			}
			else if (0 < num2)
			{
				uint num5 = (uint)num2;
				do
				{
					int num6 = *((byte*)ptr + 3);
					num6 += num;
					if (num6 < 0)
					{
						num6 = 0;
					}
					*ptr2 = ((*ptr2 & 16777215u) | (uint)((uint)num6 << 24));
					ptr++;
					ptr2++;
					num5 -= 1u;
				}
				while (num5 > 0u);
			}
		}

		public unsafe void CreateTransSurfaceP(float fade, int vague)
		{
			// Fade is inverted, so 1 means fully hidden and 0 means fully shown.
			fade = (float)(1.0 - fade);
			if (fade < 0f)
			{
				fade = 0f;
			}
			else if (fade > 1f)
			{
				fade = 1f;
			}
			// Threshold across the rule range widened by vague. For example, with vague 64 and
			// fade 0.5 the threshold is 160; levels up to 96 get alpha 0, levels above 224 get
			// 255, and levels in between ramp up.
			float num = (float)((vague + ALPHA_LV) * (double)fade);
			int width = this.m_pic.Width;
			int height = this.m_pic.Height;
			uint* ptr = (uint*)((void*)this.m_pic.Pixels);
			// vague 0 makes the ramp factor 0, so this becomes a hard cut between alpha 0 and 255.
			float num2 = (vague != 0) ? (float)(1.0 / vague) : 0f;
			float num3 = (float)vague;
			double low = (double)num - (double)num3;
			for (int i = 0; i < ALPHA_LV; i++)
			{
				float num4 = (float)i;
				if (num4 <= low)
				{
					this.a_pallet[i] = 0u;
				}
				else if (num4 > (double)num3 + (double)num)
				{
					this.a_pallet[i] = 255u;
				}
				else
				{
					this.a_pallet[i] = (uint)((double)(float)((float)((double)num4 - (double)num + num3) * 255.0) * (double)num2);
					if (this.a_pallet[i] > 255u)
					{
						this.a_pallet[i] = 255u;
					}
				}
				// Each palette entry is moved into the alpha position so it can be ORed straight
				// into a pixel.
				this.a_pallet[i] <<= 24;
			}
			int num6 = width * height;
			int j = 0;
			if (0 < num6)
			{
				do
				{
					*ptr = this.a_pallet[this.a_rule[j]] | (*ptr & 16777215u);
					ptr++;
					j++;
				}
				while (j < num6);
			}
		}

		/// <summary>
		/// The texture is loaded from the current picture each call, so changes to the picture
		/// alpha are picked up.
		/// </summary>
		public void Draw(Prio prio)
		{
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
