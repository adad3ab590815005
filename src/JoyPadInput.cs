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
		

		//  Press
		public bool Press(PB no)
		{
			bool a;
			if (CAb2System.GetActive())
			{
				a = IsPush((int)no) & m_lock;
				if (a)
				{
					return true;
				}
			}
			return false;
		}
		
		//  On
		public bool On(PB no)
		{
			bool b;
			if (CAb2System.GetActive())
			{
				b = IsPress((int)no) & m_lock;
				if (b)
				{
					return true;
				}
			}
			return false;
		}
		
		//  Release
		public bool Release(PB no)
		{
			bool c;
			if (CAb2System.GetActive())
			{
				c = IsPull((int)no) & m_lock;
				if (c)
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
