using System;
using Yanesdk.Draw;

namespace ab2{
  public class CWindowControl : IDisposable{
    /// <summary>
    /// ウィンドウ関係変数
    /// </summary>
    public float m_offset_x;
    public float m_offset_y;
    public float m_rate_w;
    public float m_rate_h;
    public float m_clip_rate_w;
    public float m_clip_rate_h;
    unsafe private void* m_hWnd;
    unsafe private void* m_hMenu;
    private bool isFullScreened;
    private bool isSysMenu;
    private int m_wndStyle;
    private int m_wndStyleEx;
    readonly Yanesdk.Draw.Win32DisplaySetting m_disp;
    private int m_w;
    private int m_h;
    private int m_col;
    private int m_full_w;
    private int m_full_h;
    private void Destroy()
    {
    }
    /// <summary>
    /// 800x600のウィンドウとして構築する
    /// </summary>
    public CWindowControl()
    {
      // The window is as large as the game screen, so the rates come out as 1 and mouse
      // positions are game pixels.
      this.m_w=800;
      this.m_h=600;
      this.m_col=32;
      this.m_full_w=800;
      this.m_full_h=600;
      // WS_OVERLAPPEDWINDOW and WS_EX_WINDOWEDGE, the frame put back when the menu returns.
      this.m_wndStyle=13565952;
      this.m_wndStyleEx=256;
      this.m_disp=new Yanesdk.Draw.Win32DisplaySetting();
    }

        private static CWindowControl m_window = new CWindowControl();
        public static CWindowControl Get()
        {
            return CWindowControl.m_window ;
        }
        
    /// <summary>
    /// ウィンドウハンドルを登録し，ウィンドウの初期化をする
    /// </summary>
    /// <param name="hwnd">ウィンドウハンドル</param>
    public unsafe  void Init(void* hwnd)
    {
      m_hWnd = hwnd;
      m_hMenu = Win32.GetMenu(hwnd);
      this.isFullScreened = false;
      this.isSysMenu = false;
      this.SetScreenParam(this.m_w,this.m_h);
    }
    /// <summary>
    /// フルスクリーン時限定でスクリーン状態を変えることができる。
    /// ただし，起動初期段階(Exec()内)からフルスクリーン(構築時モードチェンジ)なら切替不可。
    /// </summary>
    /// <param name="wParam">Windows標準的ウィンドウメッセージパラメータ</param>
    public unsafe  void ChangeActivityOnFullScreen(uint wParam)
    {
      if (m_window != null && this.isFullScreened)
      {
        // The low word of wParam is zero when the window is being deactivated; then the display
        // returns to window mode and the window is shrunk and moved partly off screen.
        if ((short)wParam == 0)
        {
          m_disp.WindowMode();
          // Index -16 is the window style; the masked bits are cleared from the stored style
          // before it is written.
          Win32.SetWindowLongA(m_hWnd, -16,m_wndStyle & ~720896 );
          // Flag 32 applies the new frame style and flag 64 shows the window, so the style change
          // takes effect before the window is shown again.
          Win32.SetWindowPos(m_hWnd,IntPtr.Zero,0,0,150,26,(uint)32);
          Win32.SetWindowPos(m_hWnd,IntPtr.Zero,0,-100,150,26,(uint)64);
        }else{
          // On reactivation the window style is set to the fixed full-screen style and the window
          // is made topmost (-1) at full-screen size before the display mode is switched back.
          Win32.SetWindowLongA(m_hWnd,-16,-2046820352);
          Win32.SetWindowPos(m_hWnd,new IntPtr(-1),0,0,m_full_w,m_full_h,(uint)32);
          Win32.SetWindowPos(m_hWnd,new IntPtr(-1),0,0,m_full_w,m_full_h,(uint)64);
          // The display mode changes only after the window has been resized, so the window already
          // covers the new resolution.
          m_disp.FullScreenMode(m_full_w,m_full_h,m_col);
        }
      }
    }
    /// <summary>
    /// フルスクリーン時限定でメニューバーの有無を設定する。
    /// ただし，コンストラクタから変更するとスクリーンの描画位置がずれるかもしれない。
    /// </summary>
    /// <param name="menu">メニューバーの表示／非表示</param>
    public unsafe  void ChangeWindowStyle(bool menu)
    {
      if (this.isFullScreened)
      {
        // Only a real change of state does any work; asking for the current state returns early
        // without repositioning the window.
        if (this.isSysMenu && !menu)
        {
          // Index -16 is the window style; without the menu the window takes the same fixed style
          // used for full screen.
          Win32.SetWindowLongA(m_hWnd,-16,-2046820352);
          Win32.SetWindowLongA(m_hWnd,-20,m_wndStyleEx);
          Win32.SetMenu(m_hWnd,null);
          this.isSysMenu = false;
        }else if (!this.isSysMenu && menu){
          // With the menu, two style bits are masked out of the stored style and another is added
          // before the menu is attached.
          Win32.SetWindowLongA(m_hWnd,-16,(int)(m_wndStyle & ~196608) | 524288);
          Win32.SetWindowLongA(m_hWnd,-20,m_wndStyleEx);
          Win32.SetMenu(m_hWnd,m_hMenu);
          this.isSysMenu = true;
        }else{
          return;
        }
        // Both calls run only after a style change, so the frame is recalculated (32) and then the
        // window is shown (64) at full-screen size.
        Win32.SetWindowPos(m_hWnd,new IntPtr(-1),0,0,m_full_w,m_full_h,(uint)32);
        Win32.SetWindowPos(m_hWnd,new IntPtr(-1),0,0,m_full_w,m_full_h,(uint)64);
      }
    }
    /// <summary>
    /// 現在のウィンドウがフルスクリーン状態か否か
    /// </summary>
    /// <returns>フルスクリーン時はtrue</returns>
    public bool IsFull()
    {
      return this.isFullScreened;
    }
    /// <summary>
    /// 現在のウィンドウがメニューバー表示状態か否か
    /// </summary>
    /// <returns>メニューバー表示時はtrue</returns>
    public bool IsSysMenu()
    {
      return this.isSysMenu;
    }
    /// <summary>
    /// コンストラクタ直後のウィンドウサイズから，現在の画面サイズを使った比率計算
    /// </summary>
    private void SetScreenRate(int w,int h)
    {
      float screen_w=(float)w;
      float base_w=(float)this.m_w;
      this.m_rate_w=screen_w/base_w;
      float screen_h=(float)h;
      float base_h=(float)this.m_h;
      this.m_rate_h=screen_h/base_h;
      this.m_offset_x=0.0F;
      this.m_offset_y=0.0F;
      // The smaller rate decides the scale and the spare space on the other axis is centred; in
      // the example the x offset is (1600-1.5*800)/2 = 200.
      if (m_rate_h < m_rate_w)
      {
        this.m_offset_x=(screen_w-m_rate_h*base_w)*0.5F;
      }else if (m_rate_w < this.m_rate_h)
      {
        this.m_offset_y=(screen_h-base_h*this.m_rate_w)*0.5F;
      }
    }
    /// <summary>
    /// コンストラクタ直後のウィンドウサイズから，現在の画面サイズを使ったオフセット，クリップ算出
    /// </summary>
    private void SetScreenParam(int w,int h)
    {
      this.SetScreenRate(w,h);
      CAb2System.GetScr().DrawContext.ViewOffsetX=(int)this.m_offset_x;
      CAb2System.GetScr().DrawContext.ViewOffsetY=(int)this.m_offset_y;
      this.m_clip_rate_w=this.m_rate_w;
      this.m_clip_rate_h=this.m_rate_h;
      // Both clip rates become the smaller rate so the view keeps its aspect ratio; the clip
      // rectangle is then 1200x900.
      if (this.m_rate_h < this.m_rate_w)
      {
        this.m_clip_rate_w=this.m_rate_h;
      }else if (this.m_rate_w < this.m_rate_h)
      {
        this.m_clip_rate_h=this.m_rate_w;
      }
      Yanesdk.Draw.Rect rect=
        new Yanesdk.Draw.Rect(0.0F,0.0F,
          this.m_w*this.m_clip_rate_w,
          this.m_h*this.m_clip_rate_h);
      // Clipping is enabled after the rectangle is set so nothing is drawn outside the scaled
      // view.
      CAb2System.GetScr().DrawContext.SetClipRect(ref rect);
      CAb2System.GetScr().DrawContext.Clip=true;
    }

    protected virtual void Dispose(bool a)
    {
      if (a)
      {
        this.m_disp.Dispose();
      }
    }
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
