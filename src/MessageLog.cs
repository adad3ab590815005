using System;
using Yanesdk.Draw;
using Yanesdk.Input;
using Yanesdk.System;
using Yanesdk;

namespace ab2
{
	public partial class MessageLog: IDisposable
	{
	    /// <summary>
	    /// LOG_MAX lines are shown at once, out of a ring of LOG_BUFF entries.
	    /// </summary>
	    public  const int  LOG_MAX = 16;
	    public  const int  LOG_BUFF   = 2000;
	    public  const int  MES_X = 40;
	    public  const int  NAME_X = 30;
	
		//  $B%a%C%;!<%8%m%0(V20081126$B(B
		/* 800 * 600
		 * +---------------------------------------------+
		 * |   $BL>A0(B        |     $B%a%C%;!<%8$N%F%-%9%H(B        *|
		 * |   $BL>A0(B        |     $BJ#?tJRHO0O$NI=<((B         *|
		 * |   $BL>A0(B        |     $B:ZH/(B      |  $B%9%/%m!<%k%P(B *|
		 * |                 |                 |  $BL5$7(B        *|
		 * |     800 x 100   |    700x100      | 100px       *|
		 * +---------------------------------------------+
		 *i             800pix*200pix
		 */

		private Surface m_face;
		private GlTexture m_back_tex;
		private GlTexture m_mes_tex;
		
	    private _logstr_[] a_log;
	    private ScrollBar m_scrbar;
	
	    private int m_count;
	    private int m_top;
	    private bool b_loop;
	
	    private int m_mes_y;
	    private int m_index_offset;
	
	    private int m_r;
	    private int m_g;
	    private int m_b;

		//  $B%3%s%9%H%i%/%?(B
		public unsafe MessageLog()
		{
			m_back_tex = new GlTexture();
			m_mes_tex = new GlTexture();

			m_face = new Surface();
			m_face.CreateDIB(800, 600, true);

			// The loop steps 4 bytes per pixel, so ResourceSize is read as a byte count. Every
			// pixel becomes 0x80000000, with alpha in the top byte as in ClickableMapBase.
			uint* dots = (uint *)m_face.Pixels;
			
			for(int t = 0; t < m_face.ResourceSize; t += 4)
			{
				*dots = 0x80000000;
				dots ++;
			}

			//  Face -> Texture
			CAb2System.ScreenOpen();
			m_back_tex.SetSurface(m_face);
			CAb2System.ScreenClose();
			
			//  $B%m%0DI25MQ(B
			a_log = new _logstr_[LOG_BUFF];
			// Every slot gets an object up front, so SetMessage can read the fields of any entry.
			for(int n = 0; n < LOG_BUFF; n++)
			{
				a_log[n] = new _logstr_();
			}
			
			m_count = 0;
			m_top = 0;
			m_index_offset = 0;
			
			m_mes_y = CDrawString.Get().GetFontSize();

			CAb2System.ScreenOpen();
			m_r = 255;
			m_g = 255;
			m_b = 255;
			
			//  $B%9%/%m!<%k%P!<@8@.(B
			m_scrbar = new ScrollBar();
			m_scrbar.SetWheelValue(1);
			CAb2System.ScreenClose();
		}

		//  $B%G%9%H%i%/%?(B
		private void Destroy()
		{	    	    
			m_face.Release();
			m_back_tex.Release();
			m_mes_tex.Release();
		
			m_face?.Dispose();
			m_back_tex?.Dispose();
			m_mes_tex?.Dispose();
		
			a_log = null;
		
			m_scrbar?.Dispose();
		}

		//  $BF~NO(J
		public void SetMessage(string mes, string name)
		{
			// A null mes or name empties a reused slot to "" via Remove(0), so old text is not
			// left behind. A never-used slot stays null.
			if (a_log[m_count].mes == null)
			{
				a_log[m_count].mes = mes;
			}
			else if (mes == null)
			{
				if (a_log[m_count].mes.Length > 0)
				{
					a_log[m_count].mes = a_log[m_count].mes.Remove(0);
				}
			}
			else
			{
				a_log[m_count].mes = string.Copy(mes);
			}
		
			if (a_log[m_count].name == null)
			{
				a_log[m_count].name = name;
			}
			else if (name == null)
			{
				if (a_log[m_count].name.Length > 0)
				{
					a_log[m_count].name = a_log[m_count].name.Remove(0);
				}
			}
			else
			{
				a_log[m_count].name = string.Copy(name);
			}
		
		    // m_count is the next slot to write. After LOG_BUFF messages it wraps to 0 and b_loop
		    // stays set.
		    m_count++;
	
		    if (m_count >= LOG_BUFF)
		    {
		        m_count = 0;
		        b_loop = true;
		    }
		}
		
		//  $B<B9T(B
		public bool Exec()
		{
			int lines = m_scrbar.Exec();
			if (lines != 0)
			{
				// m_index_offset is 0 at the newest line and negative when scrolled back. It is
				// clamped to [-(entries - LOG_MAX), 0]: [-1984, 0] once the ring is full, and before
				// that no further back than the oldest entry on the first row. The text texture is
				// rebuilt whenever the scrollbar reports movement.
				lines += m_index_offset;
				m_index_offset = lines;
				int entries = b_loop ? LOG_BUFF : Math.Max(m_count, LOG_MAX);
				if (lines - LOG_MAX < -entries)
				{
					m_index_offset = -(entries - LOG_MAX);
				}
				if (m_index_offset > 0)
				{
					m_index_offset = 0;
				}
				CreateLogTexture();
			}
				
		    // A right click, or wheel down while at the newest line, resets the offset and returns
		    // false.
		    if (CMouseInput.Get().Press(MB.R))
		    {
		        m_index_offset = 0;
		        return false;
		    }

		    if ((m_index_offset == 0) && (CMouseInput.Get().Wheel() < 0))
		    {
		        m_index_offset = 0;
		        return false;
		    }

		    int total;
		    int top;
		    int count;
		    int shown;

		    if (b_loop)
		    {
		        total = LOG_BUFF;
		        top = m_top;
		        count = m_count;
		        int first;
		        if (top > count)
		        {
		            first = top - count;
		        }
		        else
		        {
		            // Distance from m_count back to m_top around the ring. top 0 and count 5 give
		            // 1995.
		            first = (top - count) + LOG_BUFF;
		        }
		        shown = LOG_MAX;
		        m_scrbar.SetBarParam(total, first, shown);
		    }
		    else
		    {
		        count = m_count;
		        total = count;
		        top = m_top;
		        // Before the ring fills, the bar covers only m_count entries and shows at most
		        // LOG_MAX.
		        if (count < LOG_MAX)
		        {
		            shown = count;
		        }
		        else
		        {
		            shown = LOG_MAX;
		        }
		        
		        m_scrbar.SetBarParam(total, top, shown);
		    }

		    return true;
		}

		//  $BGX7J(J
		public void Draw()
		{
		    DrawTask.Draw(m_back_tex, 0, 0, Prio.WINDOW_01);
		    DrawTask.Draw(m_mes_tex, 0, 0, Prio.MESSAGE_01);
		    m_scrbar.Draw();
		}
		
		//  $B:ZH/?'(J
		public void SetColor(int r, int g, int b)
		{
		    m_r = r;
		    m_g = g;
		    m_b = b;
		}

		//  Log texture: the LOG_MAX entries ending m_index_offset entries before the newest, a row
		//  each, under a row with the speaker's name where the speaker changes.
		private unsafe void CreateLogTexture()
		{
		    // Before the ring has wrapped, the entries before slot 0 do not exist and are left out.
		    // m_top becomes the slot of the first entry shown, which the scroll bar shows.
		    int first = m_count - LOG_MAX + m_index_offset;
		    m_top = b_loop ? (first + LOG_BUFF) % LOG_BUFF : Math.Max(first, 0);

		    System.Collections.Generic.List<int> a_x = new System.Collections.Generic.List<int>();
		    System.Collections.Generic.List<string> a_str = new System.Collections.Generic.List<string>();
		    string name = null;
		    int n;
		    for (n = first; n < first + LOG_MAX; n++)
		    {
		        if (n < 0 && !b_loop)
		        {
		            continue;
		        }
		        _logstr_ l = a_log[(n + LOG_BUFF) % LOG_BUFF];
		        if (!string.IsNullOrEmpty(l.name) && l.name != name)
		        {
		            a_x.Add(NAME_X);
		            a_str.Add(l.name);
		        }
		        name = l.name;
		        int sp, c;
		        string mes = l.mes ?? string.Empty;
		        GetSpaceAndCount(mes, &sp, &c);
		        a_x.Add(MES_X + sp);
		        a_str.Add(mes.TrimStart(' ', '\u3000'));
		    }

		    uint* dots = (uint*)m_face.Pixels;
		    for (n = m_face.Width * m_face.Height; n > 0; n--)
		    {
		        *dots++ = 0;
		    }

		    // Rows start one row below the top; when there are more than fit, the oldest go.
		    int skip = Math.Max(a_str.Count - (m_face.Height / m_mes_y - 2), 0);
		    int r, g, b;
		    CDrawString.Get().GetFontColor(&r, &g, &b);
		    CDrawString.Get().SetFontColor(m_r, m_g, m_b);
		    Surface s = new Surface();
		    for (n = skip; n < a_str.Count; n++)
		    {
		        if (CDrawString.Get().SurfaceDraw(s, a_str[n]))
		        {
		            Put(s, a_x[n], (n - skip + 1) * m_mes_y);
		        }
		    }
		    s.Dispose();
		    CDrawString.Get().SetFontColor(r, g, b);

		    m_mes_tex.Release();
		    m_mes_tex.SetSurface(m_face);
		}

		//  Copies the text surface into m_face at x, y where it is the more opaque.
		private unsafe void Put(Surface s, int x, int y)
		{
		    uint* src = (uint*)s.Pixels;
		    uint* dst = (uint*)m_face.Pixels;
		    int w = m_face.Width;
		    int i, j;
		    for (j = 0; j < s.Height && y + j < m_face.Height; j++)
		    {
		        for (i = 0; i < s.Width && x + i < w; i++)
		        {
		            uint c = src[j * s.Width + i];
		            if ((c >> 24) > (dst[(y + j) * w + x + i] >> 24))
		            {
		                dst[(y + j) * w + x + i] = c;
		            }
		        }
		    }
		}
		
		//  $BJ8;zNs$N%9%Z!<%9$H>eDY$j2<$,(J
		//  $B$"$kJ8;z$N7W;;(J
		private unsafe void GetSpaceAndCount(string str, int* s, int* c)
		{
		    *s = 0;
		    *c = 0;
		
		    int sb;
		    sb = CDrawString.Get().GetFontSize();
		
		    int strsize = str.Length;
		
		    int n;
		    // Adds half the font size per " " and the full size per U+3000, stopping at the first
		    // other character. With font size 16, two spaces then U+3000 give 32. *c is always
		    // left 0.
		    for(n = 0; n < strsize; n ++)
		    {
		        if (string.Compare(str, n, " ", 0, 1) == 0)
		        {
		            *s = *s + (sb >> 1);
		        }
		        else if (string.Compare(str, n, "\u3000", 0, 1) == 0)
		        {
		                *s = *s + sb;
		        }
		        else
		        {
		            break;
		        }
		    }
		}
				
	    //  $B%G%9%H%i%/%?(B
	    protected virtual void Dispose(bool a)
		{
	        if (a)
			{
	            Destroy();
	        }
	    }
	    
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	//  One log entry: the message line and its speaker.
	public class _logstr_
	{
		public string mes;
		public string name;
	}
}
