/*
 * Drives script files through GameScriptPlayer frame by frame and checks what each command leaves
 * behind: parsed lines, the shared message log, the draw list, screen offsets and pixels. Start
 * writes the text to a temporary file and loads it, and Frame runs one frame in the same order as
 * the start. RunUntil repeats Frame until a condition holds or 400 frames pass. The message log
 * and the choice window are static and shared across tests, so each test reads the log only from
 * the count it took before starting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace ab2.Tests
{
	/// <summary>
	/// Scripts written here run through the game's own player as the start runs it: Exec, the
	/// tasks, Draw and the draw tasks once a frame.
	/// </summary>
	public unsafe class ScriptTests
	{
		// Reads the game's static choice window, which only subclasses can see.
		class Probe : GameScriptPlayer
		{
			/// <summary>
			/// p_select_window is a static field of GameScriptPlayer, so this reads whichever
			/// choice window the running player last set up.
			/// </summary>
			public static SelectWindow Window { get { return p_select_window; } }
		}

		static string Script(string text)
		{
			// Each call makes a new temporary file, so a test can load two scripts at once, as the
			// NextFileInit test does.
			string f = Path.GetTempFileName();
			// UTF8Encoding(true) writes a byte order mark first, so the player's reader sees the
			// file as it would a UTF-8 script saved with one.
			File.WriteAllText(f, text, new UTF8Encoding(true));
			return f;
		}

		static GameScriptPlayer Start(string text)
		{
			Harness.Init();
			// Clearing the message first keeps text from an earlier test from showing before this
			// script's first line.
			CAb2System.GetMessage().Clear();
			GameScriptPlayer p = new GameScriptPlayer();
			// A failed load stops the test here instead of letting later frames run on an empty
			// script.
			Assert.True(p.Init(Script(text)));
			return p;
		}

		static bool Frame(GameScriptPlayer p)
		{
			CMouseInput.Get().Update();
			CAb2System.Update();
			// Exec's result is kept because it turns false once the script has ended, which
			// UnknownCommandIsPassedOverAndTheScriptEnds waits for.
			bool alive = p.Exec();
			CAb2System.CallTask(null);
			p.Draw();
			CAb2System.ScreenOpen();
			CAb2System.CallDrawTask(null);
			CAb2System.ScreenUpdate();
			// The 5 ms pause lets timed steps advance between frames, so the 400-frame cap in
			// RunUntil gives them at least two seconds.
			Thread.Sleep(5);
			return alive;
		}

		static void RunUntil(GameScriptPlayer p, Func<bool> done)
		{
			// The condition is checked before any frame, so a state that already holds costs no
			// frame.
			bool ok = done();
			for (int i = 0; i < 400 && !ok; i++) {
				Frame(p);
				ok = done();
			}
			Assert.True(ok);
		}

		// Clicks through the current click wait, as a left click does.
		static void Forward(GameScriptPlayer p)
		{
			int line = p.GetNowLineCount();
			// The click is sent again on every check, including the first one before any frame,
			// until the line count moves. A single click can be dropped while the message is still
			// coming in.
			RunUntil(p, () => { p.InputForward(); return p.GetNowLineCount() != line; });
		}

		// The log entries ("name|text") recorded since entry `from`.
		static List<string> Log(int from)
		{
			MessageLog log = CAb2System.GetMesLog();
			BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
			// a_log and m_count are private to MessageLog, so reflection reads them. The entries
			// are read by index, up to m_count.
			var a = (_logstr_[])typeof(MessageLog).GetField("a_log", f).GetValue(log);
			int n = LogCount();
			var r = new List<string>();
			for (int i = from; i < n; i++)
				if (!string.IsNullOrEmpty(a[i].mes))
					r.Add(a[i].name + "|" + a[i].mes);
			return r;
		}

		static int LogCount()
		{
			// Init runs here so a test can take the count before Start has set anything up.
			Harness.Init();
			return (int)typeof(MessageLog).GetField("m_count", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(CAb2System.GetMesLog());
		}

		[Fact]
		public void InitReadsCommandsLabelsAndText()
		{
			// The seven source lines give five entries, because the blank and whitespace-only
			// lines are dropped. Command arguments lose their outer spaces but keep the inner
			// ones, while a text line keeps its leading spaces.
			GameScriptPlayer p = Start("@LabelCheck 7\n\n  \r\n@DrawBg  room.png, 1 \r\n  Some text\n@NoSuchThing a\n@InputWait\n");
			LineData[] l = p.GetLineData();
			Assert.Equal(5, l.Length);
			Assert.Equal(32, l[0].m_cmd);
			Assert.Equal(7, l[0].m_label);
			Assert.Equal(9, l[1].m_cmd);
			Assert.Equal("room.png, 1", l[1].m_str);
			Assert.Equal(-1, l[2].m_cmd);
			Assert.Equal("  Some text", l[2].m_str);
			Assert.Equal(47, l[3].m_cmd);			// ErrorCode
			Assert.Equal(7, l[4].m_cmd);
			Assert.Equal("", l[4].m_str);
			p.Exit();
		}

		[Fact]
		public void MessagesGoUnderTheSpeakerAndWaitForTheClick()
		{
			int log = LogCount();
			GameScriptPlayer p = Start("@NameChange Alice\nHello there.\n@InputWait\nSecond line.\n@InputWait\n");
			RunUntil(p, () => p.IsWait());
			// The wait sits on the third entry, and the count stands at 3 while it holds.
			Assert.Equal(3, p.GetNowLineCount());
			Assert.Equal(new[] { "Alice|Hello there." }, Log(log));
			// Twenty frames with no click show that the wait neither times out nor moves on.
			for (int i = 0; i < 20; i++)
				Frame(p);
			Assert.True(p.IsWait());
			Assert.Equal(3, p.GetNowLineCount());

			Forward(p);
			RunUntil(p, () => p.IsWait());
			Assert.Equal(5, p.GetNowLineCount());
			Assert.Equal(new[] { "Alice|Hello there.", "Alice|Second line." }, Log(log));
			p.Exit();
		}

		[Fact]
		public void LabelJumpGoesOnAfterItsLabel()
		{
			int log = LogCount();
			GameScriptPlayer p = Start("@LabelJump 2\nSkipped.\n@LabelCheck 1\nWrong.\n@LabelCheck 2\nLanded.\n@InputWait\n");
			RunUntil(p, () => p.IsWait());
			// The jump passes over the first LabelCheck as well as the text, so "Wrong." is never
			// shown.
			Assert.Equal(new[] { "|Landed." }, Log(log));
			p.Exit();
		}

		[Fact]
		public void VarCheckBranchesOnTheVariable()
		{
			int log = LogCount();
			GameScriptPlayer p = Start("@Variable var1=3\n@Variable var1+=2\n@Flag flag2\n@VarCheck var1=4,1\n@VarCheck flag2=1,2\n"
				+ "@LabelCheck 1\nWrong.\n@LabelCheck 2\n@VarDisplay var1\n@VarCheck nosuch=0,3\n@InputWait\n");
			RunUntil(p, () => p.IsWait());
			// "|5" alone proves four things. var1 became 3 + 2 = 5, the var1=4 check did not
			// branch, the flag check jumped past "Wrong.", and the unknown-variable check still
			// let the script reach the wait.
			Assert.Equal(new[] { "|5" }, Log(log));
			p.Exit();
		}

		[Fact]
		public void ClickedChoiceJumpsToItsLabel()
		{
			int log = LogCount();
			GameScriptPlayer p = Start("@Select Where?,Go left=1,Go right=2\n@LabelCheck 1\nLeft.\n@InputWait\n@LabelCheck 2\nRight.\n@InputWait\n");
			for (int i = 0; i < 80; i++)		// the window opens in 300 ms
				Frame(p);
			// The choice holds the script on its own line without counting as a click wait.
			Assert.False(p.IsWait());
			Assert.Equal(1, p.GetNowLineCount());

			SelectWindow w = Probe.Window;
			int x = w.GetPosX() + 24, y = w.GetPosY();
			// The scan goes down from the window's top, 24 px in, until it meets choice 1, which
			// is the second choice, "Go right". It stops at 600 so it cannot run on for ever.
			while (w.Collision(x, y) != 1 && y < 600)
				y++;
			// Moving 4 px below the choice's first row puts the click inside it, not on its edge.
			y += 4;
			Assert.Equal(1, w.Collision(x, y));
			void* h = (void*)Harness.Form.Handle;
			// The position is packed as a Windows mouse lParam, with x in the low 16 bits and y in
			// the high 16. For example, x=100 and y=200 give 100 + 200 × 65536.
			int lp = x | (y << 16);
			CMouseInput.Get().SetMessage(h, 0x200, 0, lp);		// WM_MOUSEMOVE
			// A move alone must not pick the choice. The button down and up that follow do that.
			Frame(p);
			Assert.False(p.IsWait());
			CMouseInput.Get().SetMessage(h, 0x201, 1, lp);		// WM_LBUTTONDOWN
			CMouseInput.Get().SetMessage(h, 0x202, 0, lp);		// WM_LBUTTONUP
			RunUntil(p, () => p.IsWait());
			Assert.Equal(new[] { "|Right." }, Log(log));
			p.Exit();
		}

		[Fact]
		public void NextFileInitStartsTheNextFileAtItsFirstLine()
		{
			int log = LogCount();
			string next = Script("First of next.\n@InputWait\n");
			GameScriptPlayer p = Start("@NextFileInit " + next + "\nNot reached.\n@InputWait\n");
			RunUntil(p, () => p.IsWait());
			// The entries now come from the next file, and its wait on the second entry gives the
			// count 2.
			Assert.Equal(2, p.GetNowLineCount());
			Assert.Equal("First of next.", p.GetLineData()[0].m_str);
			Assert.Equal(new[] { "|First of next." }, Log(log));
			p.Exit();
		}

		[Fact]
		public void UnknownCommandIsPassedOverAndTheScriptEnds()
		{
			int log = LogCount();
			GameScriptPlayer p = Start("@Bogus 1,2\nAfter.\n@InputWait\n@WaitStart 300\n");
			RunUntil(p, () => p.IsWait());
			Assert.Equal(new[] { "|After." }, Log(log));
			Forward(p);
			Assert.True(Frame(p));			// still waiting out the 300 ms
			// Frame is called inside the condition, so the loop stops on the first frame whose
			// Exec returns false.
			RunUntil(p, () => !Frame(p));
			p.Exit();
		}

		[Fact]
		public void ClickWaitIconShowsAboveTheWindowOnceTheMessageIsIn()
		{
			GameScriptPlayer p = Start("@WindowChange c\nHi.\n@InputWait\n");
			p.SetWindowState(true);		// as the start does
			int red = 0;
			for (int i = 0; i < 200 && red < 0xF0; i++)
			{
				Frame(p);
				using (Yanesdk.Draw.Surface s = CAb2System.GetScr().GetSurface())
					red = (int)(((uint*)s.Pixels)[568 * 800 + 756] >> 16 & 255);
			}
			Assert.True(red >= 0xF0, "the white icon shows in full");
			p.Exit();
		}

		[Fact]
		public void MissingScriptIsRefusedAndEnds()
		{
			Harness.Init();
			GameScriptPlayer p = new GameScriptPlayer();
			Assert.False(p.Init("dat/scr/no-such-script.txt"));
			Assert.False(p.Exec());
			p.Exit();
		}

		// The drawings carrying flag s (a place, CUT_IN, EFFECT ...).
		static List<ScriptDraw> At(GameScriptPlayer p, SD_STATE s)
		{
			// Places and kinds are bits in m_state, and one drawing can carry several of them.
			return p.l_draw.FindAll(d => d.m_state.Get((int)s));
		}

		static int MoveX(ScriptDraw d)
		{
			int x, y;
			d.GetMovePos(&x, &y);
			return x;
		}

		static bool Shown(GameScriptPlayer p, string file)
		{
			return p.l_draw.Exists(d => d.GetFileName() == file);
		}

		[Fact]
		public void DrawAddDrawDelAndPosChangeChangeTheDrawList()
		{
			GameScriptPlayer p = Start("@DrawAdd girl_a.png,l\n@DrawAdd boy_a.png, r\n@InputWait\n"
				+ "@PosChange l,c,200\n@DrawDel r\n@InputWait\n");
			RunUntil(p, () => p.IsWait());
			// The tests show that l sets flag A, c sets flag B and r sets flag C.
			ScriptDraw girl = At(p, SD_STATE.A)[0], boy = At(p, SD_STATE.C)[0];
			Assert.Equal(2, p.l_draw.Count);
			Assert.Equal("dat/chr/girl_a.png", girl.GetFileName());
			Assert.Equal(200 - 140, girl.GetXPos());		// DRAW_L - w/2
			Assert.Equal(600 - 480, girl.GetYPos());		// on the bottom edge
			Assert.Equal(600 - 140, boy.GetXPos());			// DRAW_R - w/2
			Assert.Equal("boy_a.png, r", p.a_scrpt_cmd[(int)SD_STATE.C]);

			p.InputForward();		// no message: the click releases the wait at once
			// Three things must settle before checking: the move to c has to finish and the
			// deleted drawing has to leave the list.
			RunUntil(p, () => p.IsWait() && !girl.IsMove() && !Shown(p, "dat/chr/boy_a.png"));
			Assert.Empty(At(p, SD_STATE.A));
			Assert.Empty(At(p, SD_STATE.C));
			Assert.Same(girl, At(p, SD_STATE.B)[0]);
			Assert.Equal(400 - 140, girl.GetXPos());
			Assert.Single(p.l_draw);
			Assert.Null(p.a_scrpt_cmd[(int)SD_STATE.A]);
			// The stored command for a place is rewritten with its new place letter.
			Assert.Equal("girl_a.png,c", p.a_scrpt_cmd[(int)SD_STATE.B]);
			p.Exit();
		}

		[Fact]
		public void NewFaceKeepsThePlaceButAnotherCharacterStandsAnew()
		{
			GameScriptPlayer p = Start("@DrawAdd girl_a.png,c\n@SetPos c,250,90\n@SetPriority c,1\n@DrawAdd girl_b.png,c\n@InputWait\n"
				+ "@DrawAdd boy_a.png,c\n@InputWait\n");
			// The new face replaces the old one in the same drawing slot only once girl_a.png has
			// left the list.
			RunUntil(p, () => p.IsWait() && !Shown(p, "dat/chr/girl_a.png"));
			ScriptDraw d = At(p, SD_STATE.B)[0];
			Assert.Equal("dat/chr/girl_b.png", d.GetFileName());
			Assert.Equal(250, d.GetXPos());
			Assert.Equal(90, d.GetYPos());
			// A face change on the same character keeps the SetPos position and the SetPriority
			// value.
			Assert.Equal(Prio.CHAR_01, d.GetPrio());

			p.InputForward();
			RunUntil(p, () => p.IsWait() && p.l_draw.Count == 1);
			d = At(p, SD_STATE.B)[0];
			Assert.Equal("dat/chr/boy_a.png", d.GetFileName());
			// A different character at c starts over, with the default x, y and CHAR_00 priority.
			Assert.Equal(400 - 140, d.GetXPos());
			Assert.Equal(600 - 500, d.GetYPos());
			Assert.Equal(Prio.CHAR_00, d.GetPrio());
			p.Exit();
		}

		[Fact]
		public void WalkInComesFromTheEdgeAndWalkOutLeavesTheList()
		{
			GameScriptPlayer p = Start("@WalkInStart boy_a.png,r,200\n@InputWait\n@WalkOutStart r,200\n@InputWait\n");
			RunUntil(p, () => p.IsWait());
			ScriptDraw d = At(p, SD_STATE.C)[0];
			// 460 is the end position at r (600 - 140), so a larger value means the walk starts
			// past it, nearer the edge.
			Assert.True(MoveX(d) > 460, "starts toward the right edge");
			RunUntil(p, () => !d.IsMove());
			Assert.Equal(600 - 140, d.GetXPos());

			p.InputForward();
			RunUntil(p, () => p.IsWait());
			// The place flag and the stored command are cleared at once, while the drawing stays
			// in the list until it has walked off.
			Assert.Empty(At(p, SD_STATE.C));
			Assert.Null(p.a_scrpt_cmd[(int)SD_STATE.C]);
			RunUntil(p, () => p.l_draw.Count == 0);
			Assert.True(MoveX(d) > 460, "went toward the right edge");
			p.Exit();
		}

		[Fact]
		public void QuakeMovesTheScreenOffsetAndEnds()
		{
			GameScriptPlayer p = Start("@QuakeStart 12,6,2,2,300\n@InputWait\n");
			RunUntil(p, () => p.IsQuake() && DrawTask.m_offset_x != 0);
			// The offsets stay within the first two arguments, 12 and 6.
			Assert.InRange(DrawTask.m_offset_x, -12, 12);
			Assert.InRange(DrawTask.m_offset_y, -6, 6);
			RunUntil(p, () => !p.IsQuake());
			Assert.Equal(0, DrawTask.m_offset_x);
			Assert.Equal(0, DrawTask.m_offset_y);
			p.Exit();

			// A time of zero runs on, for the screen and the message window alike.
			p = Start("@WindowChange c\n@MsgQuakeStart 4,0,6,0,0\n@QuakeStart 8,8,4,4,0\n@InputWait\n");
			RunUntil(p, () => p.IsWait());
			for (int i = 0; i < 5; i++)
				Frame(p);
			Assert.True(p.IsQuake());
			p.Exit();
		}

		[Fact]
		public void TransitionHoldsTheScriptUntilItEnds()
		{
			GameScriptPlayer p = Start("@TransitionStart dat/rule/rule00.png,200,32\n@InputWait\n");
			Frame(p);
			// After one frame the transition is running and the script is held on its first line.
			Assert.True(TransitionTask.IsTrans());
			Assert.Equal(1, p.GetNowLineCount());
			Assert.False(p.IsWait());
			RunUntil(p, () => p.IsWait());
			Assert.False(TransitionTask.IsTrans());
			p.Exit();
		}

		[Fact]
		public void CutInAndEffectComeAndGoByTheirFlags()
		{
			GameScriptPlayer p = Start("@CutIn cutin00.png\n@Effect effect00.png,10,20\n@InputWait\n@CutOut\n@Effect\n@InputWait\n");
			RunUntil(p, () => p.IsWait());
			ScriptDraw c = At(p, SD_STATE.CUT_IN)[0], e = At(p, SD_STATE.EFFECT)[0];
			Assert.Equal(Prio.CUT_IN_00, c.GetPrio());
			// The cut-in is centred on the 800 × 600 screen.
			Assert.Equal(400 - 300, c.GetXPos());			// centred
			Assert.Equal(300 - 100, c.GetYPos());
			Assert.Equal(10, e.GetXPos());
			Assert.Equal("dat/effect/effect00.png", e.GetFileName());

			p.InputForward();
			// CutOut and an Effect with no arguments remove both drawings.
			RunUntil(p, () => p.IsWait() && p.l_draw.Count == 0);
			p.Exit();
		}

		[Fact]
		public void FlashShowsTheWhiteBoardByTurnsThenStops()
		{
			GameScriptPlayer p = Start("@Flash 2\n@InputWait\n");
			Frame(p);
			Assert.Equal(3, p.m_flash_num);					// shown, hidden, shown
			Assert.True(p.b_flash_draw);
			Assert.Equal(800, (int)p.m_board.Width);
			// The count goes down by one per step, and display turns off at 2.
			RunUntil(p, () => p.m_flash_num == 2);
			Assert.False(p.b_flash_draw);
			RunUntil(p, () => p.m_flash_num <= 0);
			p.Exit();
		}
	}
}
