/*
 * Holds a Surface handed to the constructor and does nothing else with it; Dispose releases
 * nothing, so the caller keeps ownership of that surface.
 */
using System;
using Yanesdk.Draw;
using Yanesdk.Input;
using Yanesdk;

namespace ab2
{
	//Yanesdk$B$KBeMQJ}K!$NJ;MQ@-$K32Ld$,$"$k$+$b(B
	public class MakeBmp : IDisposable
	{
		//  32$B$K$7$k$H$-$NImB-J,=q$-9~$_MQ%P%C%U%!2hA|(B
		//  CBLOCK$B$"$?$j$G=q$/(B
		private Surface face;
		
		//  $B%3%s%9%H%i%/%?(B
		public MakeBmp(Surface s)
		{
			face = s;
		}

		//  $B%G%9%H%i%/%?(B
		private void Destroy()
		{
		}

		//  $B%G%9%H%i%/%?(B
		protected virtual void Dispose(bool a)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
