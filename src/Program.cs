using System;
using System.Windows.Forms;

namespace ab2
{
	/// <summary>
	/// The start: an 800x600 window, the engine bound to its handle, and the frame loop that runs
	/// the game's script player until the script ends or the window closes.
	/// </summary>
	public static unsafe class Program
	{
		const string DEFAULT_SCRIPT = "dat/scr/start.txt";

		class GameForm : Form
		{
			public GameForm()
			{
				Text = "ab2";
				ClientSize = new System.Drawing.Size(800, 600);
				FormBorderStyle = FormBorderStyle.FixedSingle;
				MaximizeBox = false;
			}

			// Mouse and activation messages go to the engine as the window procedure receives them.
			protected override void WndProc(ref Message m)
			{
				if (m.Msg == 0x6 || (0x200 <= m.Msg && m.Msg <= 0x20A))
				{
					CMouseInput.Get().SetMessage((void*)m.HWnd, (uint)m.Msg, (uint)m.WParam.ToInt64(), (int)m.LParam.ToInt64());
					if (m.Msg == 0x6)
						CWindowControl.Get().ChangeActivityOnFullScreen((uint)m.WParam.ToInt64());
				}
				base.WndProc(ref m);
			}
		}

		[STAThread]
		public static int Main(string[] args)
		{
			string script = args.Length > 0 ? args[0] : DEFAULT_SCRIPT;
			GameForm form = new GameForm();
			form.Show();
			CAb2System.Init((void*)form.Handle);

			GameScriptPlayer player = new GameScriptPlayer();
			int code = 0;
			if (!player.Init(script))
			{
				Console.Error.WriteLine("ab2: cannot read the script " + script);
				code = 1;
			}
			else
			{
				for (int n = 0; n < (int)PB.JOYPAD_NUM; n++)
					CAb2System.GetJoyPad(n).LockOff();
				player.SetWindowState(true);		// the message window shows: so may the click-wait icon
				Run(form, player);
			}
			player.Exit();
			CAb2System.Exit();
			form.Dispose();
			return code;
		}

		static void Run(Form form, GameScriptPlayer player)
		{
			bool log = false;
			while (!form.IsDisposed && form.Visible)
			{
				Application.DoEvents();
				if (form.IsDisposed)
					break;

				CMouseInput mouse = CMouseInput.Get();
				mouse.Update();
				for (int n = 0; n < (int)PB.JOYPAD_NUM; n++)
					CAb2System.GetJoyPad(n).Update();
				CAb2System.Update();

				JoyPadInput pad = CAb2System.GetJoyPad(0);
				// Wheel up opens the message log; that same wheel notch scrolls it back.
				if (!log && mouse.Wheel() > 0)
					log = true;
				if (log)
				{
					log = CAb2System.GetMesLog().Exec();
				}
				else
				{
					if (mouse.Press(MB.R))
					{
						player.WindowSwitch("");
						player.SetWindowState(CAb2System.GetMessage().GetDrawOnOff());
					}
					else if (mouse.Press(MB.L) || pad.Press(PB.B0))
					{
						player.InputForward();
					}
					if (pad.On(PB.B1))
						player.Skip();
					if (!player.Exec())
						break;
				}

				CAb2System.CallTask(null);
				player.Draw();
				if (log)
					CAb2System.GetMesLog().Draw();

				bool skip = CAb2System.CheckFrameSkip() && CAb2System.Skip();
				CAb2System.SetFrameSkip(skip);
				CAb2System.SetScrUpdate(!skip);
				CAb2System.ScreenOpen();
				CAb2System.CallDrawTask(null);
				CAb2System.ScreenUpdate();
				CAb2System.Wait();
			}
		}
	}
}
