/*
 * Base for drawable items: a screen position and an alpha ga that starts at 255, which DrawTex
 * treats as opaque; subclasses override Draw.
 */
using System;

namespace ab2
{
	public class DrawBase : IDisposable
	{
		protected int m_x;

		protected int m_y;

		protected int ga;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public DrawBase()
		{
			m_x = 0;
			m_y = 0;
			ga = 255;
		}

		public virtual void Draw()
		{
		}
	}
}
