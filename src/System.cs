/*
 * Keeps the program's shared runtime in static fields: the window and its screen, the frame-rate
 * timers, three task schedulers, two message tasks, a random source and the joypads. Init must run
 * first, because the accessors return, and the per-frame calls dereference, fields that it
 * creates. Each frame brackets drawing with ScreenOpen and then either ScreenUpdate or
 * ScreenClose. Update advances the fixed timer and the sound, and Wait and Skip pace the loop
 * through the FPS timer. Exit releases the particle controllers, schedulers, log, window and
 * random source, and the file also defines enums used as counts, indices and priorities.
 */
using System;
using System.Runtime.InteropServices;

using OpenGl;
using Yanesdk.Draw;
using Yanesdk.System;
using Yanesdk.Timer;
using Yanesdk.Math;

namespace ab2
{
	unsafe public class CAb2System : IDisposable
	{
		public static void* m_hWnd;                //BGクラスで描画するために

		static FpsTimer m_fpsTimer = null;	//タイマーに渡す
		static FpsLayer m_fpsLayer = null;	//FPSレイヤー

		static Win32Window m_window;

		static TaskController m_execTask;			//実行をスケジューリング	
		static TaskController m_systemTask;			//システム実行をスケジューリング
		static TaskController m_drawTask;				//描画のスケジューリング

		static FixTimer m_fixTimer;
		static Rand m_rand;

		/// <summary>
		/// When false, ScreenUpdate unselects the screen without presenting it, and FpsDraw draws
		/// nothing.
		/// </summary>
		static bool m_update = true;		//画面を更新する
		/// <summary>
		/// Stored and returned only through SetFrameSkip and GetFrameSkip; CheckFrameSkip ignores
		/// it.
		/// </summary>
		static bool m_frameSkip = false;

		//メッセージをタスクを登録
		static MessageTask m_message;
		static MessageTask m_sysMsg;                        //システムメッセージ表示用

		static MessageLog m_mesLog;						//ログ表示用

		static JoyPadInput[] a_joyPad;
		static bool b_active;

		const int DEF_FPS_MAX = 60;
		const int DEF_FPS_MIN = 15;

		/// <summary>
		/// m_fps_max becomes the timer's target rate, while m_fps_min is only the threshold that
		/// CheckFrameSkip compares against.
		/// </summary>
		static int m_fps_max;
		static int m_fps_min;

		public CAb2System()
		{

		}

		private void Destroy()
		{

		}

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="hwnd"></param>
		static public void Init(void* hwnd)
		{
			m_hWnd = hwnd;

			m_window = new Win32Window();

			m_window.InitByHWnd((IntPtr)m_hWnd);

			//キー入力用のウインドウコントローラ
			CWindowControl.Get().Init(m_hWnd);

			//アーカイバの登録
			FileSys.AddArchiver(new FileArchiverAb2());

			//メッセージ表示
			CDrawString.Get().Init();
			CDrawString.Get().SetScreen(m_window.Screen);
			CDrawString.Get().SetFontColor(255, 255, 255);

			//一応
			m_fps_max = DEF_FPS_MAX;
			m_fps_min = DEF_FPS_MIN;

			//タイマー初期化
			m_fixTimer = new FixTimer();

			m_fpsTimer = new FpsTimer();
			m_fpsLayer = new FpsLayer();
			// The layer holds the same timer object, so setting Fps through the layer sets the
			// target that Wait and Skip later use.
			m_fpsLayer.FpsTimer = m_fpsTimer;
			m_fpsLayer.FpsTimer.Fps = (float)m_fps_max;

			m_fixTimer.Reset();

			//Task
			m_execTask = new TaskController();
			m_systemTask = new TaskController();
			m_drawTask = new TaskController();

			//メッセージ
			m_message = new MessageTask();
			m_sysMsg = new MessageTask();

			m_execTask.AddTask(m_message, (int)TaskPrio.MESSAGE_PRIO);
			m_execTask.AddTask(m_sysMsg, (int)TaskPrio.MESSAGE_PRIO);

			// Registered at BACK_END, the lowest draw priority, value 0.
			m_drawTask.AddTask(DrawTask.m_drawtask, (int)ab2.Prio.BACK_END);

			//パーティクル
			for (int ii = 0; ii < 3; ii++)
				m_execTask.AddTask(ParticleCtrl.Get(ii), (int)TaskPrio.PARTICLE_PRIO);

			// Sound is initialised before it is scheduled, and Update also drives it directly once
			// per call.
			CPlaySound.Get().Init();
			m_execTask.AddTask(CPlaySound.Get(), (int)TaskPrio.SOUND_PRIO);

			m_fixTimer.Update();
			m_rand = new Rand(m_fixTimer.Time);

			m_mesLog = new MessageLog();

			// Two joypads, index 0 and 1; GetJoyPad does no range check.
			a_joyPad = new JoyPadInput[(int)PB.JOYPAD_NUM];

			for (int n = 0; n < (int)PB.JOYPAD_NUM; n++)
				a_joyPad[n] = new JoyPadInput(n);

			b_active = true;
		}

		static public void Init(IntPtr p)
		{
			Init((void*)p.ToInt32());
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		static public void Update()
		{
			m_fixTimer.Update();

			CPlaySound.Get().Update();
		}

		static public void Exit()
		{
			// Releases controllers 0 to 2, the same three that Init registers. These calls are not
			// null-checked like the fields below, so they assume Init ran.
			for (int i = 0; i < 3; i++)
			{
				ParticleCtrl.Get(i).Release();
			}

			if (m_execTask != null)
				m_execTask.Dispose();
			if (m_systemTask != null)
				m_systemTask.Dispose();
			if (m_drawTask != null)
				m_drawTask.Dispose();

			if (m_mesLog != null)
				m_mesLog.Dispose();

			if (m_window != null)
				m_window.Dispose();

			// The as cast yields null when Rand does not implement IDisposable, and disposal is
			// then skipped.
			if (m_rand as IDisposable != null)
				(m_rand as IDisposable).Dispose();

		}

		static public void ScreenOpen()
		{
			m_window.Screen.Select();			//描画先選択
			m_window.Screen.Clear();				//クリア

			// Screen.Clear is followed by an explicit depth-buffer clear, so each frame's 3D
			// drawing starts with a fresh depth buffer.
			OpenGl.Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);	//深度クリア
		}
		static public void ScreenUpdate()
		{
			if (m_update)
			{
				m_window.Screen.Update();	//スクリーン更新
			}
			else
			{
				m_window.Screen.Unselect();	//非選択にする
			}
		}

		static public void ScreenClose()
		{
			m_window.Screen.Unselect();			//非選択にする
		}

		//タスクをコールする
		static public void CallTask(object o)
		{
			m_execTask.CallTask(o);
		}

		static public void CallSystemTask(object o)
		{
			m_systemTask.CallTask(o);
		}

		static public void CallDrawTask(object o)
		{
			m_drawTask.CallTask(o);
		}

		//FPS描画
		static public void FpsDraw()
		{
			if (m_update)
			{
				m_fpsLayer.OnDraw(m_window.Screen, 0, 5);
			}
		}

		/// <summary>
		/// U1 marshals the bool as a single byte for native callers. The same attribute appears on
		/// the other bool returns and parameters.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		static public bool CheckFrameSkip()
		{
			// The measured rate is truncated before the comparison: with a minimum of 15, a
			// measured 14.9 gives 14 and returns true, while 15.0 returns false.
			return ((int)m_fpsTimer.RealFps < m_fps_min);
		}

		static public int StrToVal(string str)
		{
			int val = 0, i = 0;
			bool minus = false;

			// An empty trim array removes leading whitespace. An empty or all-whitespace string
			// then throws at str[0].
			str = str.TrimStart(new char[0]);

			if (str[0] == '-')
			{
				minus = true;
				i = 1;
			}

			// Non-digits are skipped rather than ending the scan, and a minus sign counts only in
			// the first position. For example, "  -12x3" gives 123 and returns -123.
			for (; i < str.Length; i++)
			{
				if (('0' <= str[i]) && (str[i] <= '9'))
				{
					val = val * 10 + (str[i]) - '0';
				}
			}

			if (minus)
				val = -val;

			return val;
		}

		static public void* GetHwnd()
		{
			return m_hWnd;
		}

		static public Yanesdk.Draw.Screen2DGl GetScr()
		{
			return m_window.Screen;
		}

		static public TaskController GetExecTask()
		{
			return m_execTask;
		}
		static public TaskController GetSystemTask()
		{
			return m_systemTask;
		}
		static public TaskController GetDrawTask()
		{
			return m_drawTask;
		}

		static public FixTimer GetTimer()
		{
			return m_fixTimer;
		}

		static public Rand GetRand()
		{
			return m_rand;
		}

		static public MessageTask GetMessage()
		{
			return m_message;
		}

		static public MessageTask GetSysMsg()
		{
			return m_sysMsg;
		}

		static public MessageLog GetMesLog()
		{
			return m_mesLog;
		}

		static public JoyPadInput GetJoyPad(int n)
		{
			return a_joyPad[n];
		}

		static public void Wait()
		{
			m_fpsLayer.FpsTimer.WaitFrame();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		static public bool Skip()
		{
			// This flag comes from the FPS timer itself, which is separate from CheckFrameSkip's
			// comparison against m_fps_min.
			return m_fpsLayer.FpsTimer.ToBeSkip;
		}

		static public void SetScrUpdate([MarshalAs(UnmanagedType.U1)] bool b)
		{
			m_update = b;
		}

		static public void SetFrameSkip([MarshalAs(UnmanagedType.U1)] bool b)
		{
			m_frameSkip = b;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		static public bool GetFrameSkip()
		{
			return m_frameSkip;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		static public bool GetActive()
		{
			return b_active;
		}

		static public void ChangeActive()
		{
			b_active = !b_active;
		}

		static public void SetActive([MarshalAs(UnmanagedType.U1)] bool b)
		{
			b_active = b;
		}

		static public void SetFps(int max, int min)
		{
			m_fps_min = min;
			m_fps_max = max;

			// Only the maximum reaches the timer. This dereferences m_fpsLayer, so Init must run
			// first.
			m_fpsLayer.FpsTimer.Fps = (float)m_fps_max;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool a)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}

	//*************************************************************************************
	//定義
	//*************************************************************************************

	public enum Blend : int
	{
		/// <summary>
		/// BLEND_NUM is the count of the four modes. FileDataParticle casts block values directly
		/// to this type.
		/// </summary>
		BLEND_NUM = 4,

		ADD = 3,
		DODGE = 2,
		REVERSE = 1,
		NORMAL = 0
	}

	public enum FONT_TYPE : int
	{
		FONT_NUM = 2,

		MSMINCHO = 1,
		MSGOTHIC = 0
	}

	public enum MB : int
	{
		/// <summary>
		/// B_NUM counts the three buttons L, R and M.
		/// </summary>
		B_NUM = 3,
		M = 2,
		R = 1,
		L = 0
	}

	public enum PB : int
	{
		/// <summary>
		/// P_NUM counts values 0 through 12 (directions U, D, L, R and buttons B0 to B8).
		/// JOYPAD_NUM is a separate count that sizes the joypad array.
		/// </summary>
		P_NUM = 13,	//ボタン数

		R = 3,
		L = 2,

		JOYPAD_NUM = 2,
		B8 = 12,
		B7 = 11,
		B6 = 10,
		B5 = 9,
		B4 = 8,
		B3 = 7,
		B2 = 6,
		B1 = 5,
		B0 = 4,

		D = 1,
		U = 0
	}

	// 描画プライオリティ
	public enum Prio : int
	{
		/// <summary>
		/// DRAWLIST_NUM is one past the highest priority, SYSTEM_01 at 27.
		/// </summary>
		DRAWLIST_NUM = 28,

		SYSTEM_01 = 27,
		SYSTEM_00 = 26,

		FRONT_END = 25,
		DRAG_ITEM = 24,

		MESSAGE_01 = 23,
		MESSAGE_01S = 22,

		WINDOW_01 = 21,

		MESSAGE_00 = 20,
		MESSAGE_00S = 19,

		WINDOW_00 = 18,

		REVERSE_WHITE = 17,

		CUT_IN_00 = 16,

		INFO_STRING = 15,

		INFO_PANEL = 14,

		OBJ_3D_02 = 13,

		CHAR_01 = 12,
		CHAR_00 = 11,

		OBJ_3D_01 = 10,
		SPRITE_04 = 9,
		SPRITE_03 = 8,
		SPRITE_02 = 7,
		SPRITE_01 = 6,
		SPRITE_00 = 5,

		OBJ_3D_00 = 4,

		BG_02 = 3,
		BG_01 = 2,
		BG_00 = 1,

		BACK_END = 0
	}

	//画面を揺らす
	public enum SD_PTN : int
	{
		NUM = 4,

		SIN = 3,
		ROOT = 2,
		SQUR = 1,
		LINE = 0
	}

	public enum SD_STATE : int
	{
		/// <summary>
		/// Several names share values: DRAW_NUM, MWIN and DRAW_END are 15, CUT_IN and POS_END are
		/// 4, and A and POS_START are 1. POS_NUM counts A, B and C (1 to 3), and STATE_NUM is one
		/// past QUAKE.
		/// </summary>
		DRAW_NUM = 15,
		POS_NUM = 3,

		STATE_NUM = 27,

		QUAKE = 26,
		SCROLL = 25,
		SCALE = 24,
		JUMP = 23,
		MOVE = 22,

		DRAW_ON = 21,

		CLICK_WAIT = 20,

		NAME_R = 19,
		NAME_L = 18,

		NAME_WIN_R = 17,
		NAME_WIN_L = 16,

		MWIN = 15,

		DRAW_END = 15,

		ANIM_7 = 14,
		ANIM_6 = 13,
		ANIM_5 = 12,
		ANIM_4 = 11,
		ANIM_3 = 10,
		ANIM_2 = 9,
		ANIM_1 = 8,
		ANIM_0 = 7,

		EFFECT = 6,

		BG_OPT = 5,

		CUT_IN = 4,

		POS_END = 4,

		C = 3,
		A = 1,

		POS_START = 1,
		BG = 0,										//背景
		B = 2							//スプライト
	}

	//スケジューラプライオリティ
	public enum TaskPrio : int
	{
		/// <summary>
		/// Passed to AddTask as ints: MESSAGE_PRIO for both message tasks, PARTICLE_PRIO for the
		/// three particle controllers and SOUND_PRIO for sound.
		/// </summary>
		ETC_PRIO = 5,
		SOUND_PRIO = 4,
		MESSAGE_PRIO = 3,
		PARTICLE_PRIO = 2,
		SCENE_PRIO = 1,
		TRANSITION_PRIO = 0
	}
}
