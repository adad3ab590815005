/*
 * Drives the engine's mouse, keyboard pad, BGM player, draw queue, text drawing and menus the way
 * the frame loop would, then checks their state or reads pixels back from an 800x600 copy of the
 * screen. Input goes in as window messages built here, and Update turns them into the frame's
 * state. The mouse, pad, sound player and string drawer are shared singletons reached through Get,
 * so tests that hold a button, lock input or change a setting undo it in a finally block or with a
 * closing release. That way later tests do not inherit the change.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Yanesdk.Draw;
using Yanesdk.Input;

namespace ab2.Tests
{
	/// <summary>
	/// The engine's input, sound, draw-queue and menu rules, driven as the frame loop drives them.
	/// </summary>
	public unsafe class EngineTests
	{
		/// <summary>
		/// Raw window message numbers, passed straight to the input objects as if the form had
		/// received them.
		/// </summary>
		const uint WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201, WM_LBUTTONUP = 0x202;
		const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101;

		/// <summary>Reads the BGM state CPlaySound keeps to itself.</summary>
		class SoundProbe : CPlaySound
		{
			/// <summary>
			/// Reads the protected static BGM number, reached here through inheritance, so tests
			/// can see which track is current.
			/// </summary>
			public static int No { get { return m_bgm_no; } }
		}

		/// <summary>
		/// xUnit builds a new instance per test, so each test calls Init, which only does work the
		/// first time.
		/// </summary>
		public EngineTests()
		{
			Harness.Init();
		}

		/// <summary>
		/// Packs the point as the lParam of a mouse message, with y in the high 16 bits and x in
		/// the low 16. For example, (123, 456) gives (456 &lt;&lt; 16) | 123. Masking x keeps a
		/// negative x from spilling into the y bits.
		/// </summary>
		static void Mouse(uint msg, int x, int y, uint wParam = 0)
		{
			CMouseInput.Get().SetMessage(CAb2System.GetHwnd(), msg, wParam, (y << 16) | (x & 0xFFFF));
		}

		// Key messages reach the keyboard through its application message filter.
		static void Key(int msg, Keys k)
		{
			// The key code rides in wParam. lParam is left zero.
			Message m = Message.Create(Harness.Form.Handle, msg, (IntPtr)(int)k, IntPtr.Zero);
			new KeyBoardInput().PreFilterMessage(ref m);
		}

		/// <summary>
		/// An 8x8 texture of one ARGB colour: all 64 pixels of the surface are set before it is
		/// handed to the texture.
		/// </summary>
		static GlTexture Solid(uint argb)
		{
			Surface s = new Surface();
			s.CreateDIB(8, 8, true);
			for (int i = 0; i < 64; i++)
				((uint*)s.Pixels)[i] = argb;
			GlTexture t = new GlTexture();
			t.SetSurface(s);
			s.Dispose();
			return t;
		}

		static uint Pixel(Surface s, int x, int y)
		{
			// Assumes a row of 800 pixels, the width of the harness screen.
			return ((uint*)s.Pixels)[y * 800 + x];
		}

		const uint RED = 0xFFFF0000, BLUE = 0xFF0000FF, BLACK = 0xFF000000;

		[Fact]
		public void MousePositionComesOutInGamePixels()
		{
			Mouse(WM_MOUSEMOVE, 123, 456);
			Assert.Equal(123, CMouseInput.Get().PosX());
			Assert.Equal(456, CMouseInput.Get().PosY());
		}

		[Fact]
		public void LockedMouseReportsNoPositionOrButton()
		{
			CMouseInput mouse = CMouseInput.Get();
			Mouse(WM_MOUSEMOVE, 50, 60);
			Mouse(WM_LBUTTONDOWN, 50, 60);
			// Update latches the press, so it counts as held before the lock goes on.
			mouse.Update();
			mouse.LockOn();
			Assert.Equal(0, mouse.PosX());
			Assert.False(mouse.Press(MB.L));
			mouse.LockOff();
			Assert.Equal(50, mouse.PosX());
			Assert.True(mouse.Press(MB.L));
			// Releases the button so later tests do not start with it held.
			Mouse(WM_LBUTTONUP, 50, 60);
			mouse.Update();
		}

		[Fact]
		public void LeavingTheWindowReleasesHeldButtons()
		{
			CMouseInput mouse = CMouseInput.Get();
			Mouse(WM_LBUTTONDOWN, 10, 10);
			mouse.Update();
			Assert.True(mouse.On(MB.L));
			// x = 900 is past the 800-pixel client width, which counts as leaving the window.
			Mouse(WM_MOUSEMOVE, 900, 10);
			mouse.Update();
			Assert.False(mouse.On(MB.L));
			Assert.True(mouse.Release(MB.L));
			// After leaving, b_active is -1.
			Assert.Equal(-1, mouse.b_active);
			mouse.Update();
		}

		[Fact]
		public void WheelNotchesInConsecutiveFramesEachCount()
		{
			CMouseInput mouse = CMouseInput.Get();
			for (int i = 0; i < 2; i++)
			{
				// The wheel delta is in the high word of wParam, and 120 is one notch.
				Mouse(0x20A, 0, 0, 120u << 16);
				mouse.Update();
				Assert.Equal(120, mouse.Wheel());
			}
			// With no wheel message in this frame, the wheel reads 0 again.
			mouse.Update();
			Assert.Equal(0, mouse.Wheel());
		}

		[Fact]
		public void PadZeroPressesAndReleasesThroughTheKeyboard()
		{
			JoyPadInput pad = CAb2System.GetJoyPad(0);
			// The pad may still be locked by an earlier test, so it is unlocked first.
			pad.LockOff();
			Key(WM_KEYDOWN, Keys.Z);
			pad.Update();
			Assert.True(pad.Press(PB.B0));
			Assert.True(pad.On(PB.B0));
			Key(WM_KEYUP, Keys.Z);
			pad.Update();
			Assert.True(pad.Release(PB.B0));
			Assert.False(pad.On(PB.B0));
		}

		[Fact]
		public void PadReportsNothingWhileLockedOrInactive()
		{
			JoyPadInput pad = CAb2System.GetJoyPad(0);
			Key(WM_KEYDOWN, Keys.Escape);
			pad.LockOn();
			pad.Update();
			Assert.False(pad.On(PB.B1));
			pad.LockOff();
			Assert.True(pad.On(PB.B1));
			// While the system is inactive the pad reports nothing even though Escape is still
			// down.
			CAb2System.SetActive(false);
			try
			{
				Assert.False(pad.On(PB.B1));
			}
			finally
			{
				CAb2System.SetActive(true);
				// Releases Escape and latches it, so the key is not left held for later tests.
				Key(WM_KEYUP, Keys.Escape);
				pad.Update();
			}
		}

		[Fact]
		public void QueuedBgmStartsWhenTheFirstEnds()
		{
			CPlaySound ps = CPlaySound.Get();
			// Looping is turned off so track 1 ends instead of rewinding. The finally block turns
			// it back on.
			CPlaySound.BgmLoopOff();
			try
			{
				ps.PlayBgm(1);		// 0.2 s
				ps.PlayBgmWait(0);
				ps.Update();
				Assert.Equal(1, SoundProbe.No);
				// 300 ms outlasts the 0.2 s track. The queued track only starts on the Update
				// after that.
				Thread.Sleep(300);
				ps.Update();
				Assert.Equal(0, SoundProbe.No);
				Assert.True(ps.IsPlayBgm());
			}
			finally
			{
				CPlaySound.BgmLoopOn();
				ps.StopBgm();
			}
		}

		[Fact]
		public void FinishedBgmWithNothingQueuedStops()
		{
			CPlaySound ps = CPlaySound.Get();
			CPlaySound.BgmLoopOff();
			try
			{
				ps.PlayBgm(1);
				Thread.Sleep(300);
				ps.Update();
				Assert.False(ps.IsPlayBgm());
			}
			finally
			{
				CPlaySound.BgmLoopOn();
			}
		}

		[Fact]
		public void BgmRewindsAtItsLoopEnd()
		{
			CPlaySound ps = CPlaySound.Get();
			ps.PlayBgmLoop(2, 100.0, 0.3f);		// a 0.5 s track (not the first), looped 0.1 s .. 0.3 s
			Thread.Sleep(350);
			// The position runs past the loop end until Update applies the rewind.
			Assert.True(ps.GetBgmPos() >= 300f);
			ps.Update();
			Assert.InRange(ps.GetBgmPos(), 100f, 250f);
			ps.StopBgm();
		}

		[Fact]
		public void CrossfadedBgmPlaysOnWhenTheOldOneEnds()
		{
			CPlaySound ps = CPlaySound.Get();
			ps.PlayBgm(0);
			// A 50 ms crossfade, so by the 100 ms sleep the old track has ended and the new one is
			// the current BGM.
			ps.CrossfadeBgm(2, 50);
			Thread.Sleep(100);
			ps.Update();
			Assert.Equal(2, SoundProbe.No);
			Assert.True(ps.IsPlayBgm());
			ps.StopBgm();
		}

		[Fact]
		public void HigherLayersDrawOverLowerOnesWhateverTheQueueOrder()
		{
			// Red is queued first but on a higher layer, so it still covers blue.
			DrawTask.Draw(Solid(RED), 100, 100, Prio.CHAR_01);
			DrawTask.Draw(Solid(BLUE), 100, 100, Prio.BG_00);
			using (Surface s = Harness.Frame())
				Assert.Equal(RED, Pixel(s, 104, 104));
		}

		[Fact]
		public void OutOfRangePrioritiesGoToTheEndLayers()
		{
			// Within one layer the later command is on top.
			DrawTask.Draw(Solid(BLUE), 100, 100, Prio.BG_00);
			DrawTask.Draw(Solid(RED), 100, 100, (Prio)(-3));
			DrawTask.Draw(Solid(RED), 200, 100, (Prio)40);
			DrawTask.Draw(Solid(BLUE), 200, 100, Prio.SYSTEM_01);
			using (Surface s = Harness.Frame())
			{
				Assert.Equal(BLUE, Pixel(s, 104, 104));
				Assert.Equal(BLUE, Pixel(s, 204, 104));
			}
		}

		[Fact]
		public void SkippedFrameDropsTheQueue()
		{
			DrawTask.Draw(Solid(RED), 100, 100, Prio.SPRITE_00);
			// The skip flag is restored in finally so later frames draw.
			CAb2System.SetFrameSkip(true);
			try
			{
				Harness.Frame().Dispose();
			}
			finally
			{
				CAb2System.SetFrameSkip(false);
			}
			// The next frame shows black at that spot: the skipped frame's commands are not
			// carried over.
			using (Surface s = Harness.Frame())
				Assert.Equal(BLACK, Pixel(s, 104, 104));
		}

		[Fact]
		public void CloudyTextIsDrawnInTheShadowColour()
		{
			GlTexture t = new GlTexture();
			CDrawString.MakeStringTexCloudy(t, "W", 0xFF0000, 4);
			DrawTask.Draw(t, 0, 0, Prio.SPRITE_00);
			bool seen = false;
			using (Surface s = Harness.Frame())
				for (int y = 0; y < t.Height; y++)
					for (int x = 0; x < t.Width; x++)
					{
						uint c = Pixel(s, x, y);
						// No green or blue anywhere in the text's area; only the red shadow colour
						// may show.
						Assert.Equal(0u, c & 0xFFFF);
						seen |= (c & 0xFF0000) != 0;
					}
			Assert.True(seen);
		}

		// Items 7 and 9, 100x20 each, stacked from x, y.
		static T Menu<T>(int x, int y) where T : MenuList, new()
		{
			T menu = new T();
			menu.Add(7, 0, 0, 100, 20);
			// The last four arguments are corners, so each item is 100x20. At SetPos(200, 100),
			// item 9 covers y 120 to 140 and is hit by the point (250, 130).
			menu.Add(9, 0, 20, 100, 40);
			menu.SetPos(x, y);
			return menu;
		}

		[Fact]
		public void MenuListExecReturnsTheClickedItemOnly()
		{
			MenuList menu = Menu<MenuList>(200, 100);
			Mouse(WM_MOUSEMOVE, 250, 130);
			CMouseInput.Get().Update();
			// Hovering without a press selects nothing.
			Assert.Equal(-1, menu.Exec());
			Mouse(WM_LBUTTONDOWN, 250, 130);
			CMouseInput.Get().Update();
			Assert.Equal(9, menu.Exec());
			// Nor can an item set no use, nor one outside the draw range.
			menu.SetNoUse(9, true);
			Assert.Equal(-1, menu.Exec());
			menu.SetNoUse(9, false);
			// A draw maximum of 1 leaves only item 7 in range.
			menu.SetDrawMax(1);
			Assert.Equal(-1, menu.Exec());
			Mouse(WM_LBUTTONUP, 250, 130);
			CMouseInput.Get().Update();
		}

		[Fact]
		public void SlideEndsWithTheItemsAtTheTarget()
		{
			SideSlideMenu menu = Menu<SideSlideMenu>(100, 400);
			CAb2System.Update();
			// Slides to (300, 330) in 1 time unit, so after a 5 ms sleep and an Update the slide
			// is over. Item 9 then spans y 350 to 370, and the point (350, 355) is inside it.
			menu.MoveStart(300, 330, 1);
			Thread.Sleep(5);
			CAb2System.Update();
			Mouse(WM_MOUSEMOVE, 350, 355);
			Mouse(WM_LBUTTONDOWN, 350, 355);
			CMouseInput.Get().Update();
			Assert.Equal(9, menu.Exec());
			Assert.False(menu.IsMove());
			Mouse(WM_LBUTTONUP, 350, 355);
			CMouseInput.Get().Update();
		}

		[Fact]
		public void ShadowedTextKeepsTheChosenColour()
		{
			CDrawString ds = CDrawString.Get();
			int r, g, b;
			// The current colour is saved here and put back once the frame is taken.
			ds.GetFontColor(&r, &g, &b);
			ds.SetFontColor(255, 0, 0);
			Surface s = Harness.Frame(() =>
			{
				ds.SetPos(100, 100);
				ds.DrawString(false, true, "W");
				ds.SetPos(100, 200);
				ds.DrawString("W");
			});
			ds.SetFontColor(r, g, b);
			int red = 0;
			for (int i = 0; i < 800 * 600; i++)
			{
				uint c = ((uint*)s.Pixels)[i];
				// A low blue channel everywhere means neither the shadowed string nor the plain
				// one came out white.
				Assert.True((c & 0xFF) < 0x40, "white text");
				red += (c >> 16 & 255) > 200 ? 1 : 0;
			}
			s.Dispose();
			Assert.True(red > 20);
		}

		[Fact]
		public void ScaledDigitsSitSideBySide()
		{
			// "11" in the large digits (white cells 320/13 px wide) at scale 2: the tens digit
			// is drawn a whole scaled cell left of the units digit.
			DrawTask.Draw(11, 400, 300, 0, 2f, Prio.SPRITE_00, 255);
			using (Surface s = Harness.Frame())
			{
				Assert.Equal(0xFFFFFFFF, Pixel(s, 360, 310));
				Assert.Equal(BLACK, Pixel(s, 345, 310));
			}
		}

		// Bright pixels of a string drawn in the current font.
		static int TextInk(string text)
		{
			CDrawString ds = CDrawString.Get();
			int n = 0;
			using (Surface s = Harness.Frame(() => { ds.SetPos(0, 0); ds.DrawString(text); }))
				for (int i = 0; i < 800 * 600; i++)
					n += (((uint*)s.Pixels)[i] & 0xFF) > 128 ? 1 : 0;
			return n;
		}

		[Fact]
		public void NewSizeKeepsTheChosenFont()
		{
			CDrawString ds = CDrawString.Get();
			try
			{
				ds.ChangeSize(40);
				ds.ChangeFont(1);		// serif
				int serif = TextInk("Wig");
				// Changing only the size must keep the serif font, so the ink count stays the
				// same.
				ds.ChangeSize(40);
				Assert.Equal(serif, TextInk("Wig"));
			}
			finally
			{
				// Puts the shared drawer back to gothic at size 26.
				ds.ChangeFont(FONT_TYPE.MSGOTHIC);
				ds.ChangeSize(26);
			}
		}

		[Fact]
		public void ModelWithoutTextureReleases()
		{
			// Three vertices of three floats each and one triangle's three indices, with no
			// texture attached before Release.
			float* vtx = stackalloc float[9];
			uint* idx = stackalloc uint[3];
			new ModelData(vtx, idx, 3, 3).Release();
		}
	}
}
