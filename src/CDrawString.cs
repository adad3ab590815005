/*
 * Draws text and number graphics onto a Yanesdk GL screen, keeping a pen position, font, size,
 * style and colour between calls. Text is rendered by the font into one shared surface, copied
 * into one shared texture and blitted; the formatted overloads run string.Format first, and the
 * line-feed overloads move the pen down by the font size. Numbers and a few symbols are cut from
 * digit sheets split into DIG_NUM equal cells and drawn right to left, starting from the ones
 * digit. A static instance made by the static initializer supplies the font for the static texture
 * builders, and SetScreen must be called before any method that blits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yanesdk.Draw;
using System.Windows.Forms;

namespace ab2
{
  public partial class CDrawString : IDisposable
  {
    /// <summary>
    /// Number of equal-width cells in each digit sheet: cells 0 to 9 hold the digits, cell 10 is
    /// drawn for a minus sign, cell 11 for code 47 and cell 12 for the plus sign, so a sheet 260
    /// pixels wide gives cells 20 pixels wide.
    /// </summary>
    private const int DIG_NUM = 13;
  	private FONT_TYPE m_type;
  	private bool b_shadow;
  	private bool b_plus;
  	/// <summary>ab2で使用するスクリーン変数</summary>
  	private Yanesdk.Draw.Screen2DGl m_screen;

  	private Yanesdk.Draw.FontLoader m_fontLoader;
  	private Yanesdk.Draw.FontRepository m_fontRepository;
  	private Yanesdk.Draw.Font m_font;
  	/// <summary>
  	/// Shared render target: every instance text draw overwrites this texture and m_face, so they
  	/// only ever hold the most recent string.
  	/// </summary>
  	private Yanesdk.Draw.GlTexture m_tex;
  	private Yanesdk.Draw.Surface m_face;

  	/// <summary>
  	/// Digit sheets in three sizes; the Size-based DrawDigit and DrawCode always draw from the
  	/// large one.
  	/// </summary>
  	private Yanesdk.Draw.GlTexture m_digit_l;
  	private Yanesdk.Draw.GlTexture m_digit_m;
  	private Yanesdk.Draw.GlTexture m_digit_s;

    /// <summary>
    /// Pen position used by the overloads that take no coordinates; the line-feed variants and
    /// NewLine add m_size to m_y.
    /// </summary>
    private int m_x;
    private int m_y;
    private int m_r;
    private int m_g;
    private int m_b;
    /// <summary>
    /// Point size passed to every font load, and also the line height used for line feeds and debug
    /// lines.
    /// </summary>
    private int m_size;
    /// <summary>
    /// Style put back on the font after the per-call style override in DrawString(x, y, style,
    /// ...).
    /// </summary>
    private int m_style;
    /// <summary>The font file chosen last, or null when it was chosen by number (m_font_no)</summary>
    private string m_font_file;
    /// <summary>
    /// Font number that ChangeSize reloads, read only while m_font_file is null.
    /// </summary>
    private int m_font_no;
    /// <summary>
    /// フォントタイプ情報ファイルのリスト
    /// </summary>
    private static List<string> l_font_type;
  	/// <summary>
  	/// Defaults match ChangeFont(FONT_TYPE.MSGOTHIC) at size 26 with a white colour; pen position
  	/// and shadow flag keep their zero defaults.
  	/// </summary>
  	public CDrawString()
  	{
  	  m_font = new Font();

  	  m_size = 26;
      m_font.Release();
      m_style = 0;
      m_font.Style = 0;
      m_font.Load("simhei.ttf",m_size,0);
      m_font_file = "simhei.ttf";
      
      l_font_type = new List<string>();
      m_face = new Surface();
      m_tex = new GlTexture();
  	  m_r = 0xff;
  	  m_g = 0xff;
  	  m_b = 0xff;
  	  b_plus = false;
      CAb2System.GetScr().Select();
      m_digit_l = new GlTexture();
      m_digit_l.Load("dat/d00/sys_digit_l.png");
      m_digit_m = new GlTexture();
      m_digit_m.Load("dat/d00/sys_digit_m.png");
      m_digit_s = new GlTexture();
      m_digit_s.Load("dat/d00/sys_digit_s.png");
      CAb2System.GetScr().Unselect();
  	}
  	
  	/// <summary>
  	/// Releases the font and frees the shared surface, texture and all three digit sheets; reached
  	/// only through Dispose(true).
  	/// </summary>
  	private void Destroy(){
  	  m_font.Release();
  	  if(m_face != null)
  	  {
  	    m_face.Dispose();
  	  }
  	  if(m_tex != null)
  	  {
  	    m_tex.Dispose();
  	  }
  	  m_digit_l.Release();
  	  if( m_digit_l != null )
  	  {
  	    m_digit_l.Dispose();
  	  }
  	  m_digit_m.Release();
  	  if( m_digit_m != null )
  	  {
  	    m_digit_m.Dispose();
  	  }
  	  m_digit_s.Release();
  	  if( m_digit_s != null )
  	  {
  	    m_digit_s.Dispose();
  	  }
  	}
    /// <summary>
    /// Shared instance returned by Get and used by the static texture builders, so its font, size
    /// and colour decide how those textures look.
    /// </summary>
    private static CDrawString m_ds = new CDrawString();
    /// <summary>
    /// 文章描画のデフォルト値(初期化)
    /// </summary>
    public void Init()
    {
      // Resets pen, style, shadow flag and colour to white; the loaded font and m_size are kept.
      this.m_x=0;
      this.m_y=0;
      this.m_style=0;
      this.m_font.Style=0;
      this.b_shadow=false;
      this.m_r=0xff;
      this.m_g=0xff;
      this.m_b=0xff;
      this.m_font.SetColor(this.m_r,this.m_g,this.m_b);
    }
    /// <summary>
    /// フォント変更（列挙型）
    /// </summary>
    public void ChangeFont(FONT_TYPE t)
    {
      // Both values load simhei.ttf and differ only in style, 0 for MSGOTHIC and 1 for MSMINCHO;
      // any other value leaves the font unchanged.
      switch (t)
      {
        case FONT_TYPE.MSGOTHIC:
          {
            this.m_font.Release();
            this.m_style=0;
            this.m_font.Style=0;
            this.m_font.Load("simhei.ttf",this.m_size,0);
            this.m_font_file="simhei.ttf";
          }
          break;
        case FONT_TYPE.MSMINCHO:
          {
            this.m_font.Release();
            this.m_style=1;
            this.m_font.Style=1;
            this.m_font.Load("simhei.ttf",this.m_size,0);
            this.m_font_file="simhei.ttf";
          }
          break;
      }
    }
    /// <summary>
    /// フォント変更（int型からなるフォントファイル名による指定）
    /// </summary>
    public void ChangeFont(int no)
    {
      this.m_font.Release();
      this.m_font.Load(no,this.m_size);
      // Clearing the file name makes ChangeSize reload by this number.
      this.m_font_file=null;
      this.m_font_no=no;
    }
    /// <summary>
    /// フォント変更（文字列によるフォントファイル名による指定）
    /// </summary>
    public void ChangeFont(string str)
    {
      this.m_font.Release();
      this.m_font.Load(str,this.m_size);
      // m_font_no keeps its old value, but ChangeSize ignores it while a file name is set.
      this.m_font_file=str;
    }
    /// <summary>
    /// フォント変更（文字の大きさ変更）
    /// </summary>
    public void ChangeSize(int size)
    {
      // Example: after ChangeFont(3) then ChangeSize(20), font number 3 is reloaded at size 20 and
      // later line feeds step 20 pixels.
      this.m_size=size;
      // The font chosen last is loaded again at the new size.
      this.m_font.Release();
      if (this.m_font_file!=null)
      {
        this.m_font.Load(this.m_font_file,this.m_size);
      }else{
        this.m_font.Load(this.m_font_no,this.m_size);
      }
    }
    public void SetFontColor(int r,int g,int b)
    {
      this.m_r=r;
      this.m_g=g;
      this.m_b=b;
      // Stored as well as applied so DrawString can restore it after drawing a black shadow.
      this.m_font.SetColor(r,g,b);
    }
    /// <summary>
    /// GetFontColor
    /// </summary>
    public unsafe void GetFontColor(int *r, int *g, int *b)
    {
      *r=this.m_r;
      *g=this.m_g;
      *b=this.m_b;
    }
    public void SetScreen(Yanesdk.Draw.Screen2DGl scr)
    {
      // Must be set before any drawing method runs; it also restarts the debug message column at
      // the top.
      this.m_screen=scr;
      this.DebugMsgYpos=0;
    }
    /// <summary>
    /// デバッグ用文字列表示
    /// </summary>
    /// <param name="format">書式文字列</param>
    public void msg(string format,params object[] ptr)
    {
      // Each debug line is drawn at x 0 below the previous one, stepping by m_size: at size 26 the
      // third call lands at y 52. Only SetScreen resets the column.
      string mStr=string.Format(format,ptr);
      this.m_font.DrawBlendedUnicode(this.m_face,mStr);
      this.m_tex.SetSurface(this.m_face);
      this.m_screen.BlendSrcAlpha();
      this.m_screen.Blt(this.m_tex, 0, this.DebugMsgYpos);
      this.DebugMsgYpos=this.m_size+this.DebugMsgYpos;
    }
    /// <summary>
    /// flagによって影を出す。
    /// flagがfalseなら出さない。
    /// </summary>
    /// <param name="line">文章の描画終了後に改行するならtrue</param>
    /// <param name="shadow">影を文字列の背後に出さないならfalse</param>
    /// <param name="str">描画する文章</param>
    public void DrawString(bool line,bool shadow,string str)
    {
      // The shadow is blitted first, 2 pixels right and down, so the coloured text drawn next
      // covers it.
      if (shadow)
      {
        this.m_font.SetColor(0,0,0);
        this.m_font.DrawBlendedUnicode(this.m_face,str);
        // After the shadow the colour is set back to the one chosen with SetFontColor.
        this.m_font.SetColor(this.m_r,this.m_g,this.m_b);
        this.m_tex.SetSurface(this.m_face);
        this.m_screen.Blt(this.m_tex, this.m_x+2, this.m_y+2);
      }
      this.DrawString(str);
      if(line)
      {
        this.m_y=this.m_size+this.m_y;
      }
    }
    /// <summary>
    /// SetPos()を扱わない
    /// </summary>
    public void DrawString(int n,string str)
    {
      // Remove(n) keeps the first n characters, so n 2 on "Hello" draws "He"; an n larger than the
      // string length makes Remove throw ArgumentOutOfRangeException.
      this.DrawString(str.Remove(n));
    }
    /// <summary>
    /// 影を表示しない
    /// </summary>
    /// <param name="line">文章の描画終了後に改行するならtrue</param>
    /// <param name="str">描画する文章</param>
    public void DrawString(bool line,string str)
    {
      // With no extra arguments, C# picks this overload over the params one, so the text is not
      // passed through string.Format.
      DrawString(str);
      if(line)
      {
        this.m_y=this.m_size+this.m_y;
      }
    }
    /// <summary>
    /// SetPos()を扱わない
    /// </summary>
    public void DrawString(string str)
    {
      // Calls with only a string bind here rather than to the params overload, so braces are drawn
      // as written; the pen is not moved.
      this.m_font.DrawBlendedUnicode(this.m_face,str);
      this.m_tex.SetSurface(this.m_face);
      this.m_screen.Blt(this.m_tex, this.m_x, this.m_y);
    }

    /// <summary>
    /// SetPos()を扱わない
    /// </summary>
    public void DrawString(int n,string format, params object[] ptr)
    {
      string mStr=string.Format(format,ptr);
      // Formatting comes first, so n counts characters of the formatted result.
      this.m_font.DrawBlendedUnicode(this.m_face,mStr.Remove(n));
      this.m_tex.SetSurface(this.m_face);
      this.m_screen.Blt(this.m_tex, this.m_x, this.m_y);
    }
    /// <summary>
    /// 文章表示
    /// </summary>
    /// <param name="b">文章の描画終了後に改行するならtrue</param>
    /// <param name="format">書式文字列</param>
    /// <param name="ptr">仮引数群</param>
    public void DrawString(bool b,string format, params object[] ptr)
    {
      // Passing m_style keeps the font style as set by SetStyle.
      this.DrawString(this.m_x,this.m_y,this.m_style,format,ptr);
      if(b)
      {
        this.m_y=this.m_size+this.m_y;
      }
    }
    /// <summary>
    /// SetPos()を扱わない
    /// </summary>
    public void DrawString(string format, params object[] ptr)
    {
      this.DrawString(this.m_x,this.m_y,this.m_style,format,ptr);
    }
    /// <summary>
    /// SetPos()を扱わない
    /// </summary>
    public void DrawString(int x,int y,int style,string format, params object[] ptr)
    {
      string mStr=string.Format(format,ptr);
      // The style applies only to this render and is set back to m_style right after.
      this.m_font.Style=style;
      this.m_font.DrawBlendedUnicode(this.m_face,mStr);
      this.m_font.Style=m_style;
      this.m_tex.SetSurface(this.m_face);
      m_screen.BlendSrcAlpha();
      this.m_screen.Blt(this.m_tex, x, y);
    }
    /// <summary>
    /// SetPos()を扱わない
    /// </summary>
    public void DrawString(int x,int y,string format, params object[] ptr)
    {
      string mStr=string.Format(format,ptr);
      this.m_font.DrawBlendedUnicode(this.m_face,mStr);
      this.m_tex.SetSurface(this.m_face);
      m_screen.BlendSrcAlpha();
      this.m_screen.Blt(this.m_tex, x, y);
    }
    public bool SurfaceDraw(Yanesdk.Draw.Surface face,string str)
    {
      // Null or empty text draws nothing and returns false; otherwise the current font renders
      // into the caller's surface.
      if (!(str == null || str.Equals(String.Empty)))
      {
        this.m_font.DrawBlendedUnicode(face,str);
        return true;
      }else{
      	return false;
      }
    }
    public static void MakeStringTexture (Yanesdk.Draw.GlTexture tex,string str)
    {
      Yanesdk.Draw.Surface mFace=new Yanesdk.Draw.Surface();
      // A fresh surface is used per call instead of m_face; for null or empty text the blank
      // surface is still handed to tex.
      if (!(str == null || str.Equals(String.Empty)))
      {
        m_ds.m_font.DrawBlendedUnicode(mFace,str);
      }
    	tex.SetSurface(mFace);
      mFace.Release();
      if (mFace !=null)
      {
      	mFace.Dispose();
      }
    }
    /// <summary>
    /// static
    /// </summary>
    public static void MakeStringTexCloudy(Yanesdk.Draw.GlTexture t, string s, uint c, int l)
    {
      // The text is drawn with the shared instance's font, then recoloured and blurred by
      // SurfaceDrawCloudy before the texture takes it.
      Yanesdk.Draw.Surface mFace=new Yanesdk.Draw.Surface();
      if (!(s == null || s.Equals(String.Empty)))
      {
        m_ds.m_font.DrawBlendedUnicode(mFace,s);
      }
      SurfaceDrawCloudy(mFace,s,c,l);
    
      t.SetSurface(mFace);
      mFace.Release();
      if (mFace !=null)
      {
        mFace.Dispose();
      }
    }
    /// <summary>
    /// 描画済みの文字の形を色cで塗り，lvピクセルにわたってぼかす
    /// </summary>
    public static unsafe void SurfaceDrawCloudy(Yanesdk.Draw.Surface face,string s,uint c,int lv)
    {
      // Each pixel takes the mean alpha of the lv-wide box around it, in the colour of c.
      int w=face.Width;
      int h=face.Height;
      // r is half of lv rounded down and the box is 2r+1 pixels wide: lv 4 or 5 gives a 5×5 box,
      // while lv 0 or 1 gives a single pixel, which keeps each alpha and only replaces the colour.
      int r=lv>>1;
      uint* p=(uint*)face.Pixels;
      // Alphas are copied out first because the loop below overwrites p in place, and later pixels
      // must average the original values.
      uint[] a=new uint[w*h];
      for(int i=0;i<w*h;i++)
      {
        a[i]=p[i]>>24;
      }
      for(int y=0;y<h;y++)
      {
        for(int x=0;x<w;x++)
        {
          uint sum=0;
          // The box is clamped to the surface, but the divisor stays the full box size, so near
          // the border fewer samples are summed and the alpha comes out lower: a corner pixel with
          // a 3×3 box sums 4 pixels and divides by 9.
          for(int ty=Math.Max(y-r,0);ty<=Math.Min(y+r,h-1);ty++)
          {
            for(int tx=Math.Max(x-r,0);tx<=Math.Min(x+r,w-1);tx++)
            {
              sum+=a[ty*w+tx];
            }
          }
          // The low 24 bits of c give the colour and the top byte becomes the mean alpha: c
          // 0xFF336699 with a mean of 128 writes 0x80336699.
          p[y*w+x]=(c & 0xFFFFFF) | (sum/(uint)((2*r+1)*(2*r+1)))<<24;
        }
      }
    }
    /// <summary>
    /// L, M and S choose the large, medium or small sheet; s is the scale factor handed to
    /// DrawDigit.
    /// </summary>
    public void DrawDigitL(int dig,int x, int y, int a, float s)
    {
    	DrawDigit(dig,x,y,a,s,m_digit_l);
    }
    public void DrawDigitM(int dig,int x, int y, int a, float s)
    {
    	DrawDigit(dig,x,y,a,s,m_digit_m);
    }
    public void DrawDigitS(int dig,int x, int y, int a, float s)
    {
    	DrawDigit(dig,x,y,a,s,m_digit_s);
    }
    /// <summary>
    /// The ones digit is drawn at x and each higher digit s.Cx further left, always from the large
    /// sheet. Example: with s.Cx 20, dig -305 draws 5 at x, 0 at x-20, 3 at x-40 and the minus cell
    /// at x-60.
    /// </summary>
    public void DrawDigit(int dig,int x, int y, int a, Yanesdk.Draw.Size s)
    {
    	float base_rate;

    	int drw_c=0;
    	base_rate=m_digit_l.Width/((float)DIG_NUM);
    	Yanesdk.Draw.Rect mRect=new Yanesdk.Draw.Rect();

    	int w,u;
    	float temp;
    	bool b_min=false;
    	w=dig;

    	// Zero is handled apart because the loop below stops at once for w 0 and would draw
    	// nothing.
    	if (dig == 0)
    	{
    	  mRect.SetRect(0.0F,0.0F,base_rate,m_digit_l.Height);
    	  // Below 255 the screen colour is set to white with alpha a for this blit and then back
    	  // to opaque white, so later blits are not faded.
    	  if (a<255)
    	  {
    	    this.m_screen.SetColor(255,255,255,a);
    	    this.m_screen.Blt(this.m_digit_l,x,y,mRect,s);
    	    this.m_screen.SetColor(255,255,255,255);
    	  }else{
    	  	this.m_screen.Blt(this.m_digit_l,x,y,mRect,s);
    	  }
    	}else{
        if (dig<0)
        {
          b_min=true;
          w=-dig;
        }
        while (true)
        {
      	  u=w/10;
      	  // The loop ends when no digits remain; each pass takes the lowest decimal digit, w-u*10,
      	  // as the cell index.
      	  if (u==0 && w==0)
      	  {
      	  	break;
      	  }
      	  // Example: w 305 gives u 30 and digit 5, so the cell starts at 5*base_rate.
      	  temp=((w-u*10))*base_rate;
      	  mRect.SetRect(temp,0.0F,temp+base_rate,m_digit_l.Height);
      	  if (a<255)
      	  {
      	    this.m_screen.SetColor(255,255,255,a);
      	    this.m_screen.Blt(this.m_digit_l,x-(int)s.Cx*drw_c,y,mRect,s);
      	    this.m_screen.SetColor(255,255,255,255);
      	  }else{
      	  	this.m_screen.Blt(this.m_digit_l,x-(int)s.Cx*drw_c,y,mRect,s);
      	  }
      	  drw_c+=1;
      	  w=u;
        }
        // The sign cell is placed one step left of the highest digit: minus for negative values,
        // otherwise plus when SetPlus(true) was called.
        if (b_min || this.b_plus)
        {
          if (b_min)
          {
            mRect.SetRect(base_rate*10.0F,0.0F,
              base_rate*11.0F,m_digit_l.Height);
          }else{
            mRect.SetRect(base_rate*12.0F,0.0F,
              base_rate*13.0F,m_digit_l.Height);
          }
          if (a<255)
          {
      	    this.m_screen.SetColor(255,255,255,a);
      	    this.m_screen.Blt(this.m_digit_l,x-(int)s.Cx*drw_c,y,mRect,s);
      	    this.m_screen.SetColor(255,255,255,255);
      	  }else{
      	  	this.m_screen.Blt(this.m_digit_l,x-(int)s.Cx*drw_c,y,mRect,s);
      	  }
        }
      	// b_plus lasts for a single nonzero draw; the zero path leaves it set.
      	this.b_plus=false;
      }
    }
    /// <summary>
    /// Uses the same layout as the Size version, but on sheet t and scaled by s through BltRotate;
    /// the step between digits is the scaled cell width cut to an int.
    /// </summary>
    public void DrawDigit(int dig,int x, int y, int a, float s,Yanesdk.Draw.GlTexture t)
    {
    	float base_rate;
    	base_rate=t.Width/((float)DIG_NUM);

    	Yanesdk.Draw.Rect mRect=new Yanesdk.Draw.Rect();
    	int drw_c=0;

      float left;
      float top;

      // left and top are half of how much a scaled cell grows: a 20×30 cell at s 1.5 gives left 5
      // and top 7.5, and subtracting them centres the scaled glyph where the unscaled one would
      // sit. top applies to every glyph, left only on the zero path.
      left=(base_rate*s-base_rate)*0.5f;
      top=(t.Height*s-t.Height)*0.5f;

    	int w,u;
    	float temp;
    	bool b_min=false;
    	w=dig;
    	if (dig==0)
    	{
    	  mRect.SetRect(0.0F,0.0F,base_rate,t.Height);
    	  if (a<255)
    	  {
    	    this.m_screen.SetColor(255,255,255,a);
    	    this.m_screen.BltRotate(t,(int)(x-left),(int)(y-top),mRect,0,s,0,0);
    	    this.m_screen.SetColor(255,255,255,255);
    	  }else{
    	    this.m_screen.BltRotate(t,(int)(x-left),(int)(y-top),mRect,0,s,0,0);
    	  }
    	}else{
        if (dig<0)
        {
          b_min=true;
          w=-dig;
        }
        while (true)
        {
      	  u=w/10;
      	  if (u==0 && w==0)
      	  {
      	    break;
      	  }
      	  temp=((w-u*10))*base_rate;
      	  mRect.SetRect(temp,0.0F,temp+base_rate,t.Height);
      	  if (a<255)
      	  {
      	    this.m_screen.SetColor(255,255,255,a);
      	    // The step between digits is the scaled cell width, so they sit side by side.
      	    this.m_screen.BltRotate(t,(int)(x-(int)(base_rate*s)*drw_c),(int)(y-top),mRect,0,s,0,0);
      	    this.m_screen.SetColor(255,255,255,255);
      	  }else{
        	  this.m_screen.BltRotate(t,(int)(x-(int)(base_rate*s)*drw_c),(int)(y-top),mRect,0,s,0,0);
        	}
      	  drw_c+=1;
      	  w=u;
        }
        if (b_min || this.b_plus)
        {
          if (b_min)
          {
            mRect.SetRect(10.0F*base_rate,0.0F,
              11.0F*base_rate,t.Height);
          }else{
            mRect.SetRect(12.0F*base_rate,0.0F,
              13.0F*base_rate,t.Height);
          }
      	  if (a<255)
      	  {
      	    this.m_screen.SetColor(255,255,255,a);
      	    this.m_screen.BltRotate(t,(int)(x-(int)(base_rate*s)*drw_c),(int)(y-top),mRect,0,s,0,0);
      	    this.m_screen.SetColor(255,255,255,255);
      	  }else{
      	    this.m_screen.BltRotate(t,(int)(x-(int)(base_rate*s)*drw_c),(int)(y-top),mRect,0,s,0,0);
      	  }
        }
      	this.b_plus=false;
      }
    }
    /// <summary>
    /// Sheet choice works as in DrawDigitL, M and S, but for a single symbol.
    /// </summary>
    public void DrawCodeL(short c,int x, int y, int a, float s)
    {
    	DrawCode(c,x,y,a,s,m_digit_l);
    }
    public void DrawCodeM(short c,int x, int y, int a, float s)
    {
    	DrawCode(c,x,y,a,s,m_digit_m);
    }
    public void DrawCodeS(short c,int x, int y, int a, float s)
    {
    	DrawCode(c,x,y,a,s,m_digit_s);
    }
    public void DrawCode(short c,int x, int y, int a, float s,Yanesdk.Draw.GlTexture t)
    {
    	float base_rate;
    	base_rate=t.Width/((float)DIG_NUM);

      Yanesdk.Draw.Rect mRect=new Yanesdk.Draw.Rect();

      float left=(base_rate*s-base_rate)*0.5f;
      float top=(t.Height*s-t.Height)*0.5f;
    	// Code 45 selects cell 10, the cell DrawDigit uses for minus, and code 47 selects cell 11;
    	// any other code leaves mRect as newly constructed, and that rectangle is blitted.
    	switch (c)
    	{
    	  case 45:
            mRect.SetRect(base_rate*10.0F,0.0F,
              base_rate*11.0F,t.Height);
            break;
    	  case 47:
            mRect.SetRect(base_rate*11.0F,0.0F,
            base_rate*12.0F,t.Height);
            break;
    	}
  	  if (a<255)
  	  {
  	    this.m_screen.SetColor(255,255,255,a);
  	    this.m_screen.BltRotate(t,(int)(x-left),(int)(y-top),mRect,0,s,0,0);
  	    this.m_screen.SetColor(255,255,255,255);
  	  }else{
  	    this.m_screen.BltRotate(t,(int)(x-left),(int)(y-top),mRect,0,s,0,0);
  	  }
    }
    public void DrawCode(short c,int x, int y, int a, Yanesdk.Draw.Size s)
    {
    	float base_rate;
    	base_rate=m_digit_l.Width/((float)DIG_NUM);

      Yanesdk.Draw.Rect mRect=new Yanesdk.Draw.Rect();

    	// This overload adds code 43, which selects cell 12, the cell DrawDigit uses for plus; it
    	// always draws from the large sheet and does not centre the scaled glyph.
    	switch (c)
    	{
    	case 45:
          mRect.SetRect(base_rate*10.0F,0.0F,
            base_rate*11.0F,m_digit_l.Height);
          break;
        case 47:
          mRect.SetRect(base_rate*11.0F,0.0F,
            base_rate*12.0F,m_digit_l.Height);
          break;
        case 43:
          mRect.SetRect(base_rate*12.0F,0.0F,
            base_rate*13.0F,m_digit_l.Height);
          break;
    	}
  	  if (a<255)
  	  {
  	    this.m_screen.SetColor(255,255,255,a);
  	    this.m_screen.Blt(this.m_digit_l,x,y,mRect,s);
  	    this.m_screen.SetColor(255,255,255,255);
  	  }else{
  	    this.m_screen.Blt(this.m_digit_l,x,y,mRect,s);
  	  }
    }
    /// <summary>
    /// Appends to the static list shared by all instances; duplicates are kept.
    /// </summary>
    public void AddFontType(string str)
    {
      l_font_type.Add(str);
    }
    /// <summary>
    /// 次文字入力位置指定
    /// </summary>
    public void SetPos(int x,int y)
    {
      // Moves the pen only; overloads that take x and y ignore it and do not move it.
      this.m_x=x;
      this.m_y=y;
    }
    /// <summary>
    /// 現文字入力位置情報
    /// </summary>
    public unsafe void GetPos(int *x,int *y)
    {
      *x=this.m_x;
      *y=this.m_y;
    }
    public void SetStyle(int style)
    {
      // Kept in m_style as well, so per-call style overrides can restore it.
      this.m_style=style;
      this.m_font.Style=style;
    }
    public void NewLine()
    {
      // Steps down one line of the current font size, 26 pixels at the default size.
      this.m_y=this.m_size+this.m_y;
    }
    /// <summary>
    /// 定義したオブジェクトを取得する　static関数で基本的につかわない
    /// </summary>
    public static CDrawString Get()
    {
      // Returns the static instance, the same one for every caller.
      return m_ds;
    }
    public int GetFontSize()
    {
      return this.m_size;
    }
    public bool GetShadow()
    {
      return this.b_shadow;
    }
    public void SetShadow(bool b)
    {
      this.b_shadow=b;
    }
    public bool GetPlus()
    {
      return this.b_plus;
    }
    public void SetPlus(bool b)
    {
      this.b_plus=b;
    }
    /// <summary>
    /// Y position of the next debug line from msg; set to 0 by SetScreen.
    /// </summary>
    private int DebugMsgYpos;
  	
  	private static Yanesdk.Draw.ITexture MakeTexture()
  	{
  	  return new Yanesdk.Draw.GlTexture();
  	}
  	
    /// <summary>
    /// Only a true argument releases resources; false does nothing.
    /// </summary>
    protected virtual void Dispose(bool a)
    {
      if (a)
      {
        this.Destroy();
      }
    }
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
