using Yanesdk.Input;
using Yanesdk.System;

namespace ab2
{
	/// <summary>
	/// All queries return false while the application is inactive or m_lock is false. m_lock starts
	/// false, so input stays blocked until LockOff.
	/// </summary>
	public class JoyPadInput : VirtualKey
	{
		private KeyBoardInput keyboard;
		private JoyStick joystick;
		private bool m_lock;

		/// <summary>
		/// Device 0 is the keyboard, read by pad 0 only; device 1 is joystick n, whose keys 0..12
		/// are taken as the PB buttons of the same number.
		/// </summary>
		public JoyPadInput(int n)
		{
			keyboard = new KeyBoardInput();
			joystick = new JoyStick(n);
			AddDevice(keyboard);
			AddDevice(joystick);
			if (n == 0)
			{
				AddKey((int)PB.U, 0, KeyCode.UP);
				AddKey((int)PB.D, 0, KeyCode.DOWN);
				AddKey((int)PB.L, 0, KeyCode.LEFT);
				AddKey((int)PB.R, 0, KeyCode.RIGHT);
				AddKey((int)PB.B0, 0, KeyCode.Z);
				AddKey((int)PB.B0, 0, KeyCode.RETURN);
				AddKey((int)PB.B0, 0, KeyCode.SPACE);
				AddKey((int)PB.B1, 0, KeyCode.X);
				AddKey((int)PB.B1, 0, KeyCode.ESCAPE);
			}
			for (int i = 0; i < (int)PB.P_NUM; i++)
			{
				AddKey(i, 1, i);
			}
		}
		

		//  Press
		public bool Press(PB no)
		{
			if (CAb2System.GetActive())
			{
				if (IsPush((int)no) & m_lock)
				{
					return true;
				}
			}
			return false;
		}
		
		//  On
		public bool On(PB no)
		{
			if (CAb2System.GetActive())
			{
				if (IsPress((int)no) & m_lock)
				{
					return true;
				}
			}
			return false;
		}
		
		//  Release
		public bool Release(PB no)
		{
			if (CAb2System.GetActive())
			{
				if (IsPull((int)no) & m_lock)
				{
					return true;
				}
			}
			return false;
		}

		public void LockOn()
		{
			m_lock = false;
		}

		public void LockOff()
		{
			m_lock = true;
		}		
	}
}
