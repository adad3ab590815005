/*
 * Turns window messages into per-frame mouse state for three buttons, the wheel and the cursor,
 * held in one shared instance returned by Get. SetMessage records raw down and up events and the
 * raw position as they arrive; Update, run once a frame, turns them into the pressed, released and
 * held flags that Press, Release and On report. Positions are mapped from window pixels to game
 * pixels with the offsets and rates of CWindowControl, and LockOn hides all input until LockOff.
 */
using System;
using Yanesdk.Draw;

namespace ab2
{
  public class CMouseInput{

    /// <summary>
    /// -1 after deactivation, 1 after activation, 0 after a button 0 press.
    /// </summary>
    public int b_active;
    private int m_xpos;
    private int m_ypos;
    private bool[] a_dwn;
    private bool[] a_up;
    private bool[] a_prs;
    private bool[] a_rls;
    private bool[] a_on;
    private bool m_perm;
    private int m_wheel;
    private int m_old_wheel;
    /// <summary>
    /// All bits set: an AND with it keeps a value, while m_lock 0 turns positions and wheel into 0.
    /// </summary>
    private const uint LOCK_OFF=0xFFFFFFFF;
    private uint m_lock;
    private bool b_lock;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public CMouseInput()
    {
      this.m_perm=true;
      this.m_xpos=0;
      this.m_ypos=0;
      this.m_wheel=0;
      this.m_old_wheel=0;
      this.m_lock=LOCK_OFF;
      this.b_lock=true;
      this.a_dwn=new bool[3];
      this.a_up=new bool[3];
      this.a_prs=new bool[3];
      this.a_rls=new bool[3];
      this.a_on=new bool[3];
    }

    public unsafe void SetMessage(void* hWnd,uint mes,uint wParam,int lParam){
      switch (mes)
      {
        case 0x200:
          {
            // Coordinates are the signed low and high words of lParam, so positions left of or
            // above the window come out negative.
            this.m_xpos=(int)(short)((uint)lParam & 0xFFFF);
            this.m_ypos=(int)(short)((uint)lParam >> 16);
            // A position outside 0 to 800 by 0 to 600 falls through into the activation handling
            // below, which reads this message's wParam as the activation flag.
            if (0 <= this.m_xpos && this.m_xpos <= 800 && 0 <= this.m_ypos && this.m_ypos <= 600)
            {
              break;
            }
          }goto case 0x6;
        case 0x6:
          {
            ushort num=(ushort)wParam;
            if (num == 0U)
            {
              this.b_active=-1;
            }else{
              this.b_active=1;
            }
            // In windowed mode, pending and held buttons are cleared; on deactivation every button
            // is marked up and released, so the next Update reports a release instead of leaving
            // buttons held.
            if(!CWindowControl.Get().IsFull())
            {
              Array.Clear(a_dwn,0,3);
              Array.Clear(a_prs,0,3);
              Array.Clear(a_on,0,3);
              if (num == 0U)
              {
                for(int i=0;i<3;i++)
                {
                  this.a_up[i]=true;
                  this.a_rls[i]=true;
                }
              }else{
                Array.Clear(a_up,0,3);
                Array.Clear(a_rls,0,3);
              }
            }
          }break;
        default:
          {
            // The offset from 0x201 picks the event: 0 and 1 are down and up of button 0, which
            // also take and release mouse capture; 3 and 4 are button 1, 6 and 7 are button 2, and
            // 9 is the wheel.
            switch ((int)mes-0x201)
            {
              case 0:
                Win32.SetCapture(hWnd);
                this.b_active=0;
                this.a_dwn[0]=true;
                break;
              case 1:
                Win32.ReleaseCapture();
                this.a_up[0]=true;
                break;
              case 3:
                this.a_dwn[1]=true;
                break;
              case 4:
                this.a_up[1]=true;
                break;
              case 6:
                this.a_dwn[2]=true;
                break;
              case 7:
                this.a_up[2]=true;
                break;
              case 9:
                // The wheel delta is the signed high word of wParam; a new message is never taken
                // for the old value, even when its delta is the same.
                this.m_wheel=(int)((short)(wParam >> 16));
                this.m_old_wheel=0;
                break;
              default:
                break;
            }
          }break;
      }
    }
    /// <summary>
    /// マウスの上げ下げ情報を整理する
    /// Loopの計算項目，必ず1フレームに１回にすること
    /// </summary>
    public void Update()
    {
      for(int i=0;i<3;i++)
      {
        // Example: a down and an up arriving in the same frame make Press and Release both true
        // and On false.
        if(this.a_dwn[i])
        {
          this.a_on[i]=true;
          this.a_prs[i]=true;
        }else{
          this.a_prs[i]=false;
        }
        if(this.a_up[i])
        {
          this.a_on[i]=false;
          this.a_rls[i]=true;
        }else{
          this.a_rls[i]=false;
        }
        this.a_dwn[i]=false;
        this.a_up[i]=false;
      }
      // A wheel value that no new message has set since the last Update is cleared, so each wheel
      // message is reported for one frame.
      if (this.m_wheel==this.m_old_wheel)
      {
        // Trace: a message sets m_wheel to -120 with m_old_wheel 0; the first Update copies -120
        // into m_old_wheel and Wheel reports -120; the next Update finds the two equal and clears
        // both.
        this.m_wheel=0;
        this.m_old_wheel=0;
      }else{
        this.m_old_wheel=this.m_wheel;
      }
    }
    private readonly static CMouseInput m_mouse_input=new CMouseInput();

    public int PosX()
    {
      // Example: with offset_x 200 and clip rate 1.5, a window x of 800 maps to (800-200)/1.5 =
      // 400, which the lock mask then keeps or turns into 0.
      int x=(int)(((float)this.m_xpos - CWindowControl.Get().m_offset_x) 
        / CWindowControl.Get().m_clip_rate_w);
      return (int)this.m_lock & x;
    }
    public int PosY()
    {
      int y=(int)(((float)this.m_ypos - CWindowControl.Get().m_offset_y) 
        / CWindowControl.Get().m_clip_rate_h);
      return (int)this.m_lock & y;
    }
    /// <summary>
    /// マウス情報（現在位置）（ポインタ引数）
    /// </summary>
    public unsafe void GetPos(int *x, int *y)
    {
      int num=(int)(((float)this.m_ypos - 
        CWindowControl.Get().m_offset_y) / 
        CWindowControl.Get().m_clip_rate_h);
      *x=(int)this.m_lock & ((int)(((float)this.m_xpos - 
        CWindowControl.Get().m_offset_x) / 
        CWindowControl.Get().m_clip_rate_w));
      *y=(int)this.m_lock & num;
    }
    public static CMouseInput Get()
    {
      return CMouseInput.m_mouse_input;
    }
    public bool Press(MB btn)
    {
      // Indexed by the MB value cast to int, so it must be 0, 1 or 2; false while locked.
      return this.a_prs[(int)btn] && this.b_lock;
    }
    public bool Release(MB btn)
    {
      return this.a_rls[(int)btn] && this.b_lock;
    }
    public bool On(MB btn)
    {
      return this.a_on[(int)btn] && this.b_lock;
    }
    public int Wheel()
    {
      return (int)this.m_lock & this.m_wheel;
    }
    public void LockOn()
    {
      // The zero mask and false flag make every query return 0 or false until LockOff, while
      // SetMessage and Update still record events.
      this.m_lock=0;
      this.b_lock=false;
    }
    public void LockOff()
    {
      this.m_lock=LOCK_OFF;
      this.b_lock=true;
    }
    public void PressOff(MB b)
    {
      // Clears this frame's press for one button, so later Press calls in the same frame return
      // false.
      this.a_prs[(int)b]=false;
    }
    /// <summary>
    /// Same mapping as PosX, but without the lock mask.
    /// </summary>
    private int GetScreenPosX()
    {
      CWindowControl cWindowControl=CWindowControl.Get();
      return (int)(((float)this.m_xpos - cWindowControl.m_offset_x) / cWindowControl.m_clip_rate_w);
    }
    private int GetScreenPosY()
    {
      CWindowControl cWindowControl=CWindowControl.Get();
      return (int)(((float)this.m_ypos - cWindowControl.m_offset_y) / cWindowControl.m_clip_rate_h);
    }
  }
}
