/*
 * Picks a draw path like DrawDig, but draws m_n cast to short through CDrawString's code methods
 * and does not set the plus flag.
 */
using Yanesdk.Draw;

namespace ab2
{
	internal class DrawCode : DrawDig
	{
		public DrawCode(int n, int x, int y, int size, float scale, int a)
			: base(n, x, y, size, scale, a)
		{
		}

		public DrawCode(int n, int x, int y, int size, int w, int h, int a)
			: base(n, x, y, size, w, h, a)
		{
		}

		public override void Draw()
		{
			if (p_size != null)
			{
				CDrawString.Get().DrawCode((short)m_n, m_x, m_y, m_alpha, p_size);
				return;
			}
			// Values of m_size outside 0 to 2 draw nothing.
			switch (m_size)
			{
			case 0:
				CDrawString.Get().DrawCodeL((short)m_n, m_x, m_y, m_alpha, m_scale);
				break;
			case 1:
				CDrawString.Get().DrawCodeM((short)m_n, m_x, m_y, m_alpha, m_scale);
				break;
			case 2:
				CDrawString.Get().DrawCodeS((short)m_n, m_x, m_y, m_alpha, m_scale);
				break;
			}
		}
	}
}
