using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;
using Yanesdk.Draw;

namespace ab2.Tests
{
	/// <summary>
	/// The message being shown and the message log, reached through CAb2System as the start
	/// reaches them; what they draw is read back from the screen.
	/// </summary>
	public unsafe class MessageTests
	{
		static int Font { get { return CDrawString.Get().GetFontSize(); } }

		// Draws what is queued and gives the bounds {left, top, right, bottom} of the light pixels
		// between x0 and x1 (right -1 when there are none).
		static int[] Ink(int x0, int x1)
		{
			Surface s = Harness.Frame();
			int[] b = { int.MaxValue, int.MaxValue, -1, -1 };
			uint* p = (uint*)s.Pixels;
			for (int y = 0; y < s.Height; y++)
				for (int x = x0; x < x1; x++)
					if (((p[y * s.Width + x] >> 16) & 255) > 160)
					{
						b[0] = Math.Min(b[0], x); b[1] = Math.Min(b[1], y);
						b[2] = Math.Max(b[2], x); b[3] = Math.Max(b[3], y);
					}
			s.Dispose();
			return b;
		}

		// The log entry `back` entries before the next one to be written.
		static _logstr_ Entry(int back)
		{
			BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
			MessageLog log = CAb2System.GetMesLog();
			var a = (_logstr_[])typeof(MessageLog).GetField("a_log", f).GetValue(log);
			int n = (int)typeof(MessageLog).GetField("m_count", f).GetValue(log);
			return a[(n - back + MessageLog.LOG_BUFF) % MessageLog.LOG_BUFF];
		}

		static MessageTask Message(int x, int y, int w)
		{
			Harness.Init();
			MessageTask m = CAb2System.GetMessage();
			m.Clear();
			m.DrawOnOff(true);
			m.SetPos(x, y);
			m.SetLineMaxPixel(w);
			return m;
		}

		// One wheel message of `delta` (120 a notch) in a frame of the open log, then a frame
		// without; false when the log closes.
		static bool Wheel(int delta, MessageLog log = null)
		{
			CMouseInput.Get().SetMessage(null, 0x20A, (uint)(delta << 16), 0);
			CMouseInput.Get().Update();
			bool open = (log ?? CAb2System.GetMesLog()).Exec();
			CMouseInput.Get().Update();
			return open;
		}

		// Fills the log with `n` blank entries but `text` at `at` entries before the newest, back
		// at the newest end.
		static MessageLog Log(int n, int at, string text)
		{
			Harness.Init();
			MessageLog log = CAb2System.GetMesLog();
			for (int i = n; i > 0; i--)
				log.SetMessage(i == at ? text : null, null);
			while (Wheel(-32000))
			{
			}
			return log;
		}

		static int[] LogInk()
		{
			CAb2System.GetMesLog().Draw();
			return Ink(0, 700);
		}

		[Fact]
		public void MessageTypesOutAFrameAtATimeAndSkipShowsAll()
		{
			MessageTask m = Message(100, 300, 600);
			m.SetMessage("Hello world", "A");
			m.SetMessage("Again", "A");
			Assert.False(m.IsEnd());
			CAb2System.CallTask(null);
			Assert.False(m.IsEnd());
			int[] one = Ink(0, 800);
			int frames = 1;
			while (!m.IsEnd() && frames < 100)
			{
				CAb2System.CallTask(null);
				frames++;
			}
			Assert.Equal("Hello world".Length + "Again".Length, frames);
			int[] all = Ink(0, 800);
			Assert.True(one[2] >= 100 && one[2] < 100 + Font);		// one letter
			Assert.True(all[2] > one[2] + 4 * Font);
			Assert.True(all[3] > 300 + Font);						// two rows

			m.Clear();
			Assert.True(m.IsEnd());
			m.SetMessage("Once more", null);
			Assert.False(m.IsEnd());
			m.Skip();
			Assert.True(m.IsEnd());
			CAb2System.CallTask(null);
			Assert.True(Ink(0, 800)[2] > 100 + 3 * Font);
			m.Clear();
		}

		[Fact]
		public void HiddenMessageDrawsNothing()
		{
			MessageTask m = Message(100, 300, 600);
			m.SetMessage("Hidden", null);
			m.Skip();
			m.DrawOnOff(false);
			Assert.False(m.GetDrawOnOff());
			CAb2System.CallTask(null);
			Assert.Equal(-1, Ink(0, 800)[2]);
			m.DrawOnOff(true);
			CAb2System.CallTask(null);
			Assert.InRange(Ink(0, 800)[0], 100, 110);
			m.Clear();
		}

		[Fact]
		public void LongLineWrapsBetweenWordsAtTheLineWidth()
		{
			const string fox = "The quick brown fox jumps over the lazy dog.";
			MessageTask m = Message(100, 200, 200);
			m.SetMessage(fox, "A");
			m.SetMessage("End.", "A");
			m.Skip();
			CAb2System.CallTask(null);
			int[] b = Ink(0, 800);
			Assert.InRange(b[0], 100, 110);
			Assert.InRange(b[2], 110, 300);
			Assert.True(b[3] > 200 + 2 * Font);

			// Each row goes to the log: the rows put back together give the line.
			m.RecordMessageLog("A");
			Assert.Equal("End.", Entry(1).mes);
			var rows = new List<string>();
			for (int i = 2; i < 10 && string.Join(" ", rows).Length < fox.Length; i++)
				rows.Insert(0, Entry(i).mes);
			Assert.True(rows.Count >= 3);
			Assert.Equal(fox, string.Join(" ", rows));
			Assert.Equal("A", Entry(1).name);
			m.Clear();
		}

		[Fact]
		public void ClickWaitRecordsEachLineUnderTheSpeakerThenABlank()
		{
			Harness.Init();
			CAb2System.GetMessage().Clear();
			string f = Path.GetTempFileName();
			File.WriteAllText(f, "@NameChange Aki\nFirst line.\nSecond line.\n@InputWait\nLater.\n", new UTF8Encoding(false));
			var p = new GameScriptPlayer();
			Assert.True(p.Init(f));
			for (int i = 0; i < 10 && !p.IsWait(); i++)
			{
				CAb2System.Update();
				p.Exec();
				CAb2System.CallTask(null);
			}
			Assert.True(p.IsWait());
			Assert.False(CAb2System.GetMessage().IsEnd());		// both lines still typing
			Assert.Equal("Aki|First line.", Entry(3).name + "|" + Entry(3).mes);
			Assert.Equal("Aki|Second line.", Entry(2).name + "|" + Entry(2).mes);
			Assert.True(string.IsNullOrEmpty(Entry(1).mes) && string.IsNullOrEmpty(Entry(1).name));
			p.Exit();
			CAb2System.GetMessage().Clear();
		}

		[Fact]
		public void LogScrollsBackARowANotchAndClosesPastTheNewest()
		{
			Log(20, 6, "Mark");
			Assert.True(Wheel(120));
			int[] one = LogInk();
			Assert.True(one[2] > 0);
			Assert.True(Wheel(120));
			Assert.Equal(one[1] + Font, LogInk()[1]);
			Assert.True(Wheel(-120));
			Assert.Equal(one, LogInk());
			Assert.False(Wheel(-120));		// at the newest: the log closes
			Assert.False(Wheel(-120));		// and goes no further
			Assert.True(Wheel(120));
			Assert.Equal(one, LogInk());
		}

		[Fact]
		public void LogStopsAtTheOldestEntryOfAFullRing()
		{
			Log(MessageLog.LOG_BUFF, MessageLog.LOG_BUFF - 1, "Second");
			for (int i = 0; i < 9; i++)
				Assert.True(Wheel(30000));		// 250 lines a message
			int[] end = LogInk();
			Assert.InRange(end[1], 2 * Font, 3 * Font);		// the second row
			Assert.True(Wheel(30000));
			Assert.Equal(end, LogInk());
			Assert.True(Wheel(-120));
			Assert.Equal(end[1] - Font, LogInk()[1]);
		}

		[Fact]
		public void LogStopsAtTheOldestEntryBeforeTheRingFills()
		{
			Harness.Init();
			var log = new MessageLog();
			log.SetMessage("Oldest", null);
			for (int i = 0; i < 19; i++)
				log.SetMessage(null, null);
			for (int i = 0; i < 12; i++)
				Assert.True(Wheel(120, log));
			log.Draw();
			Assert.InRange(Ink(0, 700)[1], Font, 2 * Font);		// on the first row
			Assert.True(Wheel(-120, log));
			log.Draw();
			Assert.Equal(-1, Ink(0, 700)[2]);		// a row newer: it is gone
			log.Dispose();
		}

		[Fact]
		public void LogIndentsLeadingSpacesAndUsesItsColour()
		{
			int r, g, b;
			CDrawString.Get().GetFontColor(&r, &g, &b);
			Log(20, 3, "Mark");
			Wheel(120);
			int x = LogInk()[0];
			Log(20, 3, "  Mark");
			Wheel(120);
			Assert.Equal(x + Font, LogInk()[0]);		// half the font size a space

			CAb2System.GetMesLog().SetColor(255, 0, 0);
			Wheel(-120);
			Wheel(120);
			CAb2System.GetMesLog().Draw();
			Surface s = Harness.Frame();
			CAb2System.GetMesLog().SetColor(255, 255, 255);
			int red = 0, white = 0;
			uint* p = (uint*)s.Pixels;
			for (int i = 0; i < s.Width * s.Height; i++)
				if (((p[i] >> 16) & 255) > 200)
				{
					if (((p[i] >> 8) & 255) < 60) red++;
					else if (i % s.Width < 700) white++;
				}
			s.Dispose();
			Assert.True(red > 20 && white == 0);
			int r2, g2, b2;
			CDrawString.Get().GetFontColor(&r2, &g2, &b2);
			Assert.Equal(new[] { r, g, b }, new[] { r2, g2, b2 });	// the messages' colour is kept
		}
	}
}
