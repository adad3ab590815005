/*
 * Mouse-driven menus drawn from shared textures. MenuItem is one rectangle of a texture, drawn at
 * a screen position and hit-tested against the mouse. MenuList owns a texture and the items that
 * share it, stacks them vertically and returns an item's id when the left button is pressed over
 * it. SideSlideMenu and LengthSlideMenu reposition the items over time in Exec before running the
 * list's hit test, so the animation only advances while Exec is called. ClickablePart and
 * ClickableMapBase draw a background with recoloured regions and one focused region.
 */
using System;
using Yanesdk.Draw;
using Yanesdk.Input;
using Yanesdk.System;
using Yanesdk;

namespace ab2
{
	public class MenuItem : IDisposable
	{
		//  $B%a%K%e!<$NItemClass(V20081128)
		/*        ____
		 *       |_L__|
		 *       |    |
		 *       R    R
		 *       |    |
		 *       |_B__|
		 * RECT.LEFT, TOP, RIGHT, BOTTOM
		 */

		protected GlTexture p_tex;
		protected Rect p_rect;
		protected int m_Id;       //  Item$B4IM}HV9f(B
		protected int m_x;
		protected int m_y;
		protected int m_w;
		protected int m_h;
		protected bool no_use;
		protected bool now_collision;
		protected bool last_collision;

		//  $B>9F/(B
		public MenuItem(int id, GlTexture tex, float l, float t, float r, float b)
		{
			p_rect = new Rect(l, t, r, b);
			m_Id = id;
		    p_tex = tex;
			// Width and height come from the texture rectangle and are truncated, so l=10 and
			// r=130.5 give a width of 120. They drive both hit testing and MenuList stacking, and
			// SetRect changes only p_rect, not these sizes.
			m_w = (int)((double)r - (double)l);
			m_h = (int)((double)b - (double)t);
			no_use = false;
			now_collision = false;
			last_collision = false;
		}

		/// <summary>
		/// Leaves the size at zero, so Exec on such an item never reports a hit.
		/// </summary>
		public MenuItem()
		{
		}

		private void Destroy()
		{
		}

		public virtual void Draw()
		{
			GlTexture t = p_tex;

			if (t != null)
			{
				if (!no_use)
				{
					DrawTask.Draw(t, m_x, m_y, p_rect, Prio.WINDOW_01);
				}
			}
        }

		//  The id while the mouse is over the item, else -1; an item set no use is never chosen
		public virtual int Exec()
		{
			int x = CMouseInput.Get().PosX();
			int y = CMouseInput.Get().PosY();
			// Bounds are half-open: an item at x=100 with width 120 answers for mouse x from 100
			// to 219.
			if (!no_use && m_x <= x && x < m_x + m_w && m_y <= y && y < m_y + m_h)
			{
				return m_Id;
			}
			return -1;
		}

		public void SetPos(int x, int y)
		{
			m_x = x;
			m_y = y;
		}

		public void SetTexture(GlTexture tex)
		{
			p_tex = tex;
		}

		//  $B%F%/%9%A%c$N%5%$%:@_Dj(B
		public void SetRect(float l, float t, float r, float b)
		{
			p_rect.SetRect(l, t, r, b);
		}

		//  $B9b$5<hF@(J
		public int GetH()
		{
			return m_h;
		}

		//  $B%/%j%C%/>u67%/%j%"(J 
		public virtual void ClearClick()
		{
		}

		//  $B%/%j%C%/$5$l$?;~(B $BB3$1$kLdBj$O=PNO$7$J$$(J 
		public virtual void OnClick()
		{
		}

	    //  $B4IM}HV9f@_Dj(B
	    public virtual void SetItemId(int id)
	    {
	    }
	    
	    //  $B4IM}HV9fd(B
	    public virtual int GetItemId()
	    {
		    return 0;
	    }
	    
	    //  X$BLl<hF@(J
	    public virtual int GetX()
		{
			return m_x;
		}  
	    
	    //  Y $BLl<hF@(J
	    public virtual int GetY()
		{
			return m_y;
		}  
		
		//  $BItIJHV9f$N<hF@(J
		public virtual int GetId()
		{
			return m_Id;
		}

		public void SetNoUse(bool b)
		{
			no_use = b;
		}

		protected virtual void Dispose(bool a)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	public class MenuList : IDisposable
	{		
		/**
		 * $B%a%K%e!<$NItemClass(V20081203)
		 *     ____                           ____
		 *    |_L__| <- (l_menu[i].p_tex) -> |    |
		 *    |    |                         R    R
		 *    R    R $B>e%a%K%e!<(B(i-1)     |    |
		 *    |    |                         |_B__|
		 *    |_B__|                       <---m_x-->
		 *   <-m_x->                        RECT.R - RECT.L
		 *   RECT.L, RECT.T, RECT.R, RECT.B
		 */

		protected System.Collections.Generic.List<MenuItem> l_menu;
		/// <summary>
		/// One texture is shared by every item created by Add; Release disposes it, sets it to null
		/// and empties the list.
		/// </summary>
		protected Yanesdk.Draw.GlTexture p_tex;
		protected int m_x;
		protected int m_y;
		protected int m_draw_min;
		protected int m_draw_max;

		public MenuList()
		{
			p_tex = new GlTexture();
			l_menu = new System.Collections.Generic.List<MenuItem>();
			m_x = 0;
			m_y = 0;
			m_draw_min = 0;
			m_draw_max = 0;
		}

		//  $B%G%9%H%i%/%?!<(B
		protected virtual void Dispose(bool a)
		{
			if (a)
			{
				// Release sets p_tex to null, so this check makes a second Dispose do nothing.
				if (p_tex != null)
				{
					Release();
				}
			}
			else
			{
				FinalizeTextures();
			}
		}

		//  $BA4$F$N(Bdelete func$B$,(Bprotected$B$@$C$?$N$HI=<(JV2008$B$GLa$?(B

		private void Destroy()
		{
			if (p_tex != null)
			{
				Release();
			}
		}
	
		private void FinalizeTextures()
		{
			if (p_tex != null)
			{
			    Release();
			}
		}

		//  $B%F%/%9%A%c(B
		public void Load(string file)
		{
			p_tex.Load(file);
		}
		
		//  $B>C5n(B
		public void Release()
		{
			// The texture is released and disposed before the items, which hold the same texture
			// reference but do nothing with it in their Dispose.
			p_tex.Release();

			p_tex.Dispose();

			p_tex = null;

			foreach (MenuItem item in l_menu)
			{
				item?.Dispose();
			}

			l_menu.Clear();
		}

		//  $B0LCV@_Dj(B
		public virtual void SetPos(int x, int y)
		{
			m_x = x;
			m_y = y;

			// Items are stacked downward from y by their own heights: y=100 with heights 40, 40
			// and 30 puts them at 100, 140 and 180.
			int ty = y;

			foreach (MenuItem item in l_menu)
			{
				item.SetPos(m_x, ty);
				ty = item.GetH() + ty;
			}
		}

		//  $B%a%K%e!<DI2C(B
		public virtual void Add(int id, float l, float t, float r, float b)
		{
			l_menu.Add(new MenuItem(id, p_tex, l, t, r, b));
			// Restacks the whole list, so each new item lands under the previous ones.
			SetPos(m_x, m_y);
		}
		
		//  $B%a%K%eDL>o<B9T(B
		public virtual int Exec()
		{
			int result = -1;
			// When both bounds are 0, every item is tested. Otherwise only indices from m_draw_min
			// up to, but not including, m_draw_max are tested, and m_draw_max must not exceed the
			// item count or indexing throws ArgumentOutOfRangeException.
			int draw_begin = m_draw_min;
			//  $BI=<(HO0O%G%U%)(B
			if((draw_begin == 0) && (m_draw_max == 0))
			{
				System.Collections.Generic.List<MenuItem>.Enumerator it = l_menu.GetEnumerator();
				if (it.MoveNext())
				{
					do
					{
						// Items are checked in list order, so when items overlap the first one
						// under the mouse wins. Hovering without a left press resets result to -1
						// and the scan goes on, so Exec returns -1 unless a click lands on an
						// item.
						MenuItem item = it.Current;
						result = item.Exec();
						if (result >= 0)
						{
							if (CMouseInput.Get().Press(MB.L))
							{
								return result;
							}
							else
							{
								result = -1;
							}
						}
					}
					while (it.MoveNext());
				}
			}
			//  $BI=<(HO0OEAG[(B
			else
			{
				int draw_end = m_draw_max;
				int n = draw_begin;
				
				// Items outside this range keep the positions SetPos gave them but are neither
				// tested nor drawn.
				for (n = draw_begin; n < draw_end; n++)
				{
					result = l_menu[n].Exec();
					if (result >= 0)
					{
						if (CMouseInput.Get().Press(MB.L))
						{
							return result;
						}
						else
						{
							result = -1;
						}
					}
				}
			}
			return result;
		}

		//  $BIA2h(B
		public virtual void Draw()
		{
			int draw_begin = m_draw_min;

			// Uses the same range rule as Exec, so the drawn items and the clickable items are the
			// same ones.
			if ((draw_begin == 0) && (m_draw_max == 0))
			{
				foreach (MenuItem item in l_menu)
				{
					item.Draw();
				}
			}
			else
			{
				int draw_end = m_draw_max;
				int n = draw_begin;

				for (n = draw_begin; n < draw_end; n++)
				{
				    l_menu[n].Draw();
				}
			}
		}

		//  $BItIJHs3hFb@_Dj(B
		public void SetNoUse(int id, bool b)
		{
			System.Collections.Generic.List<MenuItem>.Enumerator it = l_menu.GetEnumerator();
			if (it.MoveNext())
			{
				MenuItem item = null;
				bool found = false;
				do
				{
					item = it.Current;
					// Stops at the first item with a matching id, so with duplicate ids only the
					// first changes; an unknown id changes nothing.
					found = (id == item.GetId());
				}
				while ((!found) && (it.MoveNext()));
			
				if (found)
				{
					item.SetNoUse(b);
				}
			}
		}

		public int GetXPos()
		{
			return m_x;
		}

		public int GetYPos()
		{
			return m_y;
		}

		//  $BI=<(HO0O@_Dj(B
		public void SetDrawMin(int m)
		{
			m_draw_min = m;
		}

		//  $BI=<(HO0O@_Dj(B
		public void SetDrawMax(int m)
		{
			m_draw_max = m;
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	public class SideSlideMenu : MenuList
	{
		protected int s_x;
		protected int s_y;
	    protected int e_x;
	    protected int e_y;
	    protected int s_time;
	    protected int m_time;
	    protected bool b_move;

		public SideSlideMenu()
		{
		    b_move = false;
		}

		//  $B%G%9%H%i%/%?!<(B
		private void Destroy()
		{
		}

		public override int Exec()
		{
			if (b_move)
			{
				float x;

				// t is the elapsed share of m_time, from 0 at MoveStart to 1 at the end. m_x and
				// m_y stay at the start position until t reaches 1, when they jump to the end
				// point.
				float t = ((float)(CAb2System.GetTimer().Time - s_time) / (float)m_time);
				if (t >= 1f)
				{
					b_move = false;
					t = 1f;
					m_x = e_x;
					m_y = e_y;
				}

				//  $B%S%5%J%*%j%F%0(B
				int stack_h = 0;
				float extra_x;
				float dy;
				float dx;
				// extra_x starts at the distance D and shrinks by dx per item, so while m_x equals
				// s_x, item k of N sits at s_x + D*(2 - k/N)*t. With s_x=0, e_x=100 and 4 items at
				// t=0.25, that gives 50, 43, 37 and 31; the first item arrives at t=0.5 and the
				// last at t=0.8.
				dx = (float)((double)(float)(e_x - s_x) / l_menu.Count);
				extra_x = e_x - s_x;
				// The whole column moves linearly by dy from s_y to e_y, with the items still
				// stacked by height.
				dy = (float)((double)(float)(e_y - s_y) * t);

				System.Collections.Generic.List<MenuItem>.Enumerator it = l_menu.GetEnumerator();
				if (it.MoveNext())
				{
					int off = (int)dy;

					do
					{
						MenuItem item = it.Current;
						float end_x = e_x;
						x = (float)((float)m_x + (((double)end_x + (double)extra_x - (float)s_x) * t));

						// The clamp stops items from overshooting e_x in either direction. On the
						// final frame, where m_x already equals e_x, it is what puts every item
						// exactly on e_x.
						if (e_x > s_x)
						{
							if (x > end_x)
							{
								x = end_x;
							}
						}
						else
						{
							if (x < end_x)
							{
								x = end_x;
							}
						}

						//  $BF0$/(B
						item.SetPos((int)((double)x), s_y + off + stack_h);
						stack_h = item.GetH() + stack_h;
						extra_x = (float)((double)extra_x - dx);
					}
					while (it.MoveNext());
				}
			}

			// The hit test runs on every call, also during the move, using the positions just set.
			return base.Exec();
		}

		//  $B3+;O(J
		public void MoveStart(int xend, int yend, int time)
		{
			// Starts from the current m_x and m_y. Because those keep the old start until a move
			// ends, calling this mid-move restarts from that old point, not from where the items
			// are drawn.
			s_x = m_x;
			s_y = m_y;
		    e_x = xend;
		    e_y = yend;
		    s_time = CAb2System.GetTimer().Time;
		    m_time = time;
		    b_move = true;
		}

		//  $BFbIt>pJs(J
		public bool IsMove()
		{
		    return b_move;
		}
	}

	public class LengthSlideMenu : MenuList
	{
		protected int s_x;
	    protected int e_x;
	    protected int s_time;
	    protected int m_time;
	    protected bool b_move;
	    protected bool b_open;

		public LengthSlideMenu()
		{
			b_move = false;
			b_open = false;
		}

		//   $B%G%9%H%i%/%?!<(B
		private void Destroy()
		{
		}

		/// <summary>
		/// Unlike MenuList, puts every item on the same point; the vertical spread is applied only
		/// while Exec animates a move.
		/// </summary>
		public override void SetPos(int x, int y)
		{
			m_x = x;
			m_y = y;
		
			foreach (MenuItem item in l_menu)
			{
				item.SetPos(m_x, m_y);
			}
		}

		//  $BDI2C(B
		public override void Add(int id, float l, float t, float r, float b)
		{
			// Places only the new item at m_x, m_y without restacking the others.
			MenuItem menuitem = new MenuItem(id, p_tex, l, t, r, b);
			menuitem.SetPos(m_x, m_y);

			l_menu.Add(menuitem);
		}

		public override int Exec()
		{
			if (b_move)
			{
				float t = ((float)(CAb2System.GetTimer().Time - s_time) / (float)m_time);
				if (t >= 1f)
				{
					b_move = false;
					t = 1f;
					m_x = e_x;
				}

				float stack_h;
				float dist;
				float x;

			    // Opening grows the spread from 0 to 1 and closing shrinks it from 1 to 0, so
			    // after Close all items end on m_y.
			    float spread = t;
				
				if (!b_open)
				{
					spread = (float)(1d - t);
				}
				
				stack_h = 0;
				dist = (float)(e_x - s_x);

				System.Collections.Generic.List<MenuItem>.Enumerator it = l_menu.GetEnumerator();
				if(it.MoveNext())
				{
					// Cubic easing of the vertical spread. spread=0.5 gives 0.125, so an item below
					// a 40px item sits 5px lower. At spread=0 all items sit on m_y.
					double ease = (double)spread * spread * spread;

					do
					{
						MenuItem item = it.Current;
						// dist shrinks by a factor of t per item, so item k moves (e_x - s_x) *
						// t^(k+1). With a distance of 100 and t=0.5 that gives 50, 25 and 12.5.
						dist = (float)((double)dist * (double)t);
						// x counts from m_x, which still holds s_x during the move and becomes e_x
						// on the final frame, where the clamp below puts every item on e_x.
						x = (float)((double)(float)m_x + (double)dist);
						float lim = e_x;

						if (e_x > s_x)
						{
							if (x > lim)
							{
								x = lim;
							}
						}
						else
						{
							if (x < lim)
							{
								x = lim;
							}
						}

						item.SetPos((int)((double)x), (int)(float)((float)m_y + (stack_h * ease)));
						stack_h = (float)item.GetH() + stack_h;
					}
					while (it.MoveNext());
				}
			}
			return base.Exec();
		}

		//  $B3+;O(J
		public void MoveStart(int xend, int time)
		{
			// Called directly, this starts a move without changing b_open, so the spread follows
			// whichever state Open or Close last set.
			s_x = m_x;
			e_x = xend;
			s_time = CAb2System.GetTimer().Time;
			m_time = time;
			b_move = true;
		}
		
		//  $BNci]IU(J
		public void Open(int xend, int time)
		{
			// Ignored while a move runs or when already open. b_open is set before the next Exec,
			// so the first animated frame already uses the opening spread.
			if (!b_move)
			{
				if (!b_open)
				{
					MoveStart(xend, time);
					b_open = true;
				}
			}
		}
		
		//  $B%/%m!<%:(J
		public void Close(int xend, int time)
		{
			// Ignored while moving or when already closed; xend is the x the items slide to as
			// they fold together.
			if (!b_move)
			{
				if (b_open)
				{
					MoveStart(xend, time);
					b_open = false;
				}
			}
		}
		
		//  $BFbIt>pJs(J
		public bool IsMove()
		{
			return b_move;
		}

		//  $BFbIt>pJs(J
		public bool IsOpen()
		{
			return b_open;
		}
	}

	public class ClickablePart : IDisposable
	{
		//  $B8!BJMQ%?%0$N(Bclass
		protected GlTexture p_tex;       //      $B%F%/%9%A%c(B
		protected GlTexture p_color;     //      $B%S%C%HItJ,$N%F%/%9%A%c(B
		protected Surface p_face;
		    
		protected int m_x;            //  $B%F%/%9%A%ci(BSprite$BIA2h;~$N(BX$BI8(B
		protected int m_y;            //  $B%F%/%9%A%ci(BSprite$BIA2h;~$N(BY$BI8(B
		
		//  $B%3%s%9%H%i%/%?(B
		public ClickablePart(int x, int y)
		{
			// Each part owns its focus texture, colour texture and surface, and disposes all three
			// in Destroy.
			p_tex = new GlTexture();
			p_color = new GlTexture();
			p_face = new Surface();
			m_x = x;
			m_y = y;
		}

		//  $B%G%9%H%i%/%?(B
		private void Destroy()
		{
			p_tex?.Dispose();
			p_color?.Dispose();
			p_face?.Dispose();
		}

		//  $B%F%/%9%A%c%m!<%I(JCLASS$BFb$GAH$`;EMM(J
		public void Load(string file)
		{
			p_face.Load(file);
			p_tex.SetSurface(p_face);
		}

		//  $B%F%/%9%A%c%j%j!<%9(J
		public void Release()
		{
			p_face.Release();
			p_color.Release();
			p_tex.Release();
		}
		
		//  $B%F%/%9%A%c%+%i!<E,MQ(J
		public void SetColor(uint col)
		{
			// Recolouring rewrites p_face in place before p_color is rebuilt from it, so a later
			// SetColor or SetColorRGB works on pixels that are already recoloured.
			ClickableMapBase.SetSurfaceColor(p_face, col);
			p_color.SetSurface(p_face);
		}

		//  $B%F%/%9%A%c%+%i!<E,MQ(JRGB
		public void SetColorRGB(uint col)
		{
			ClickableMapBase.SetSurfaceColorRGB(p_face, col);
			p_color.SetSurface(p_face);
		}

		//  $BLdBj$7$J$$$,>C$7$FBd$$$?$$$d$D(J
		public void Exec()
		{
		}

		//  $B;XDj$7$?(Bx,y$B@h$GE,MQ(J
		public virtual void DrawColor(int x, int y, Prio p)
		{
		    // The part's own offset is added to the x, y passed in, which ClickableMapBase passes
		    // as the map's position.
		    DrawTask.Draw(p_color, m_x + x, m_y + y, p);
		}

		//  $B;XDj$7$?(Bx,y$B@h$GE,MQ(J
		//  ClickableMap$B%/%i%9$H8_49@-$N$?$a$K$OCY$$$1$I0)B;@h$M(J
		public void DrawFocus(int x, int y, Prio p)
		{
			DrawTask.Draw(p_tex, m_x + x, m_y + y, p);
		}
	    
	    
		public Surface GetSurface()
		{
			return p_face;
		}

		public unsafe void GetPos(int* x, int* y)
		{
		    *x = m_x;
		    *y = m_y;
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

	public abstract class ClickableMapBase : IDisposable
	{
		/** 
		 *  $BItJ,E*$K%/%j%C%/2DG=$K$7$?2hA|(B
		 *  $B:BI8$G$"$k(B
		 *  $B$3$l$r%a%K%e!<$N(BClass$B$K$9$k$H$$$$46$8(J
		 */
		protected GlTexture p_bg;         //  $BGX7J%F%/%9%A%c(B
		protected Surface p_cllface;       //  $B%/%j%C%/%^%C%W(B
		protected ClickablePart[] a_part;  //  $B%+%i!<I=<(ItJ,(B
		protected int m_num;              //  $BItJ,;Q$N?t(B
		protected int m_x;                //  $BIA2h;~$N(BX$BI8(B
		protected int m_y;                //  $BIA2h;~$N(BY$BI8(B
		protected int m_focus;            //  $B%U%)!<%+%9%+%i!<(B
		
		//  $B%3%s%9%H%i%/%?(B
		public ClickableMapBase(string bgfile, string cllfile)
		{
			// Loads the background texture and the click surface. With m_num and m_focus at -1,
			// Draw shows only the background until a_part, m_num and a focus are set.
			Surface s;
			
			GlTexture tex = new GlTexture();
			p_bg = tex;
			tex.Load(bgfile);
				
			s = new Surface();           //  $B%/%j%C%/%^%C%W(B
			p_cllface = s;
			s.Load(cllfile);

			m_x = 0;                        //  $B;XDjEpCJ(B
			m_y = 0;
			m_focus = -1;
			m_num = -1;
		}
		
		public ClickableMapBase()
		{
		}
		
		//  $BFbIt$GAH$`;EMM(J
		public abstract void Load(string cvs);
		
		//  $BFbIt$GAH$`;EMM(J
		public abstract void Release();

		//  $B%G%9%H%i%/%?(B
		private void Destroy()
		{
			// Only the background and the click surface are freed; the parts in a_part are not
			// disposed here.
			p_bg.Release();
			p_bg.Dispose();

			p_cllface.Release();
			p_cllface.Dispose();
		}

		//  $B>8A!EY2hA|A4BN(JSprite$BIA2h(B
		//  20081216$B8_49@-(BTexture DRAW$B$K(BPrio$B$rDI2C(B
		public virtual void Draw()
		{
			//  $BGX7J%&%#%s%I%&!<(B
			DrawTask.Draw(p_bg, m_x, m_y, Prio.BG_01);
			//  $BItJ,IA2h(B
			{
				int n;
				for(n = 0; n < m_num; n++)
				{
					a_part[n].DrawColor(m_x, m_y, Prio.BG_02);
				}
			}
	
			//  $B%U%)!<%+%9?'(B
			if (m_focus >= 0)
			{
				// When non-negative, m_focus must be below the length of a_part, or indexing
				// throws IndexOutOfRangeException.
				a_part[m_focus].DrawFocus(m_x, m_y, Prio.SPRITE_00);
			}
		}

		//  $BFC$K$J$7(J
		public virtual void DrawFocus(int n)
		{
			a_part[n].DrawFocus(m_x, m_y, Prio.SPRITE_00);
		}
		
		//  $BItJ,<hF@(J
		public ClickablePart GetPart(int i)
		{
			return a_part[i];
		}
		
		//  $B0LCV@_Dj(J
		public void SetPos(int x, int y)
		{
			m_x = x;
			m_y = y;
		}
		
		//  $BItJ,;Q<hF@(J
		public int GetPartsNum()
		{
			return m_num;
		}
		
		//  $B%U%)!<%+%9%+%i!<@_Dj(J
		public void SetFocus(int n)
		{
			m_focus = n;
		}
		
		//  $B%5!<%U%'%$%9$N?'$rJ#?t$GE0$$$1$k$N$r8!BX$9$k(B
		//  $B%5!<%U%'%$%9$rEO$9$H?'$r$"$?$($F!"(B
		//  $BF9L@EY(B 0 $B$H$d(B
		//  $BF9L@EY(B 255$B$H$d!"(B
		//  $BF9L@EY(B $B2r@O$O$B$$$*$K$?$l$:$$$9$C$H$>$5$C$6$"$NA0$i$U$sF~$C$F$$$3$J$$(J
		public static unsafe void SetSurfaceColor(Surface s, uint col)
		{
		    int *p = (int *)s.Pixels;

		    int i;
		    // An empty surface is skipped. Otherwise every pixel whose top byte is non-zero is
		    // replaced whole by col, top byte included, and pixels with a zero top byte are left
		    // as they are.
		    if(0 < s.Width * s.Height)
		    {
		        i = s.Width * s.Height;
		        do
		        {
		            if ((*p & 4278190080U) != 0)
		            {
		                *p = unchecked((int)col);
		            }

		            p ++;
		            i --;
		        }
		        while (i > 0);
		    }
		}

		//  $B%5!<%U%'%$%9$N?'$rJ#?t$GE0$$$1$k$N$r8!BX$9$k(B
		//  SetSurfaceColor$B$O(BRGB$B$b(BA(0)$B$K$7$F$$$?$,!"(B
		//  $B$3$l$O$R$@$jAR$N$G!"(BRGB$B$N$_HyJ,$dFI(B
		//  $B@_Dj$9$k(BVER$B$rHMMW$9$k(B
		public static unsafe void SetSurfaceColorRGB(Surface s, uint col)
		{
		    int *p = (int *) s.Pixels;
		
		    int i;
		    uint tmp = 0;
		    if (0 < s.Width * s.Height)
		    {
		        i = s.Width * s.Height;
		        do
		        {
		            // Keeps the pixel's top byte and ORs col into it: pixel 0x80FFFFFF with col
		            // 0x00FF0000 becomes 0x80FF0000. Any bits set in col's top byte are added to
		            // the kept byte.
		            tmp = (uint)(*p & 4278190080);
		            if (tmp != 0x0)
		            {
		                *p = (int)(tmp | col);
		            }
		            p++;
		            i --;
		        }
		        while (i > 0);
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
}
