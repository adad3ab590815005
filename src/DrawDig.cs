/*
 * Draws the number m_n through the shared CDrawString. It uses an explicit width and height when
 * p_size is set; otherwise it uses one of three fixed-size methods chosen by m_size and scaled by
 * m_scale.
 */
using Yanesdk.Draw;

namespace ab2
{
	internal class DrawDig : DrawBase
	{
		protected int m_n;

		protected int m_size;

		protected int m_alpha;

		protected float m_scale;

		protected bool b_plus;

		protected Size p_size;

		public DrawDig(int n, int x, int y, int size, float scale, int a)
		{
			m_n = n;
			m_x = x;
			m_y = y;
			m_size = size;
			m_scale = scale;
			m_alpha = a;
		}

		/// <summary>
		/// A width and height of 0 leave p_size null, so Draw takes the size form.
		/// </summary>
		public DrawDig(int n, int x, int y, int size, int w, int h, int a)
			: this(n, x, y, size, 1f, a)
		{
			if (w != 0 || h != 0)
			{
				p_size = new Size(w, h);
			}
		}

		public override void Draw()
		{
			// The plus flag lives on the shared drawer, so it is set before every draw rather than
			// once.
			CDrawString.Get().SetPlus(b_plus);
			if (p_size != null)
			{
				CDrawString.Get().DrawDigit(m_n, m_x, m_y, m_alpha, p_size);
				return;
			}
			// 0 selects DrawDigitL, 1 DrawDigitM and 2 DrawDigitS; any other value draws nothing.
			switch (m_size)
			{
			case 0:
				CDrawString.Get().DrawDigitL(m_n, m_x, m_y, m_alpha, m_scale);
				break;
			case 1:
				CDrawString.Get().DrawDigitM(m_n, m_x, m_y, m_alpha, m_scale);
				break;
			case 2:
				CDrawString.Get().DrawDigitS(m_n, m_x, m_y, m_alpha, m_scale);
				break;
			}
		}
	}
}
