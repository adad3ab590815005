/*
 * Runs one rule-image transition at a time, using the shared Transition and static timing state.
 * The Start methods exit any running transition, prepare a new one, and register this task at
 * TRANSITION_PRIO. Start captures the screen first, while StartNoCapture reuses the last capture.
 * Each Task turns the elapsed time into a progress value, renders that frame and queues it. Once
 * the progress passes 1.1, it exits and removes itself.
 */
using System;
using System.Runtime.InteropServices;
using Yanesdk.System;

namespace ab2
{
	public class TransitionTask : TaskBase, IDisposable
	{
		protected static TransitionTask m_pTransition_task = new TransitionTask();
		protected static Transition m_pTransition = new Transition();
		protected static string m_FilePath = "";
		protected static int m_start_time = 0;
		protected static int m_prg_time = 0;
		protected static int m_v_start = 0;
		protected static int m_v_end = 0;
		protected static bool b_erase = false;

		public TransitionTask()
		{
		}

		private void Destroy()
		{
		}

		public static TransitionTask Get()
		{
			return m_pTransition_task;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsTrans()
		{
			return m_prg_time > 0;
		}

		public static void Skip()
		{
			// Progress then equals the elapsed timer units, so once two or more units have passed,
			// the next Task ends the transition.
			m_prg_time = 1;
		}

		public override int Task(object o)
		{
			if (m_prg_time <= 0)
			{
				return 0;
			}
			float per = (CAb2System.GetTimer().Time - m_start_time) / (float)m_prg_time;
			// Past the end, the final frame is held until progress exceeds 1.1. For a time of
			// 1000, progress at 1050 is clamped to 1, and at 1101 the transition finishes.
			if (per > 1.1f)
			{
				m_pTransition.Exit();
				m_prg_time = 0;
				CAb2System.GetExecTask().KillTask((int)TaskPrio.TRANSITION_PRIO);
			}
			else
			{
				if (per > 1f)
				{
					per = 1f;
				}
				// When erasing, the progress is reversed, so the captured screen runs from input
				// 1, shown, to input 0, gone.
				if (b_erase)
				{
					per = (float)(1.0 - per);
				}
				float value = (float)(m_v_end - m_v_start) * per;
				// The vague width is interpolated, so with v_s 0, v_e 100 and progress 0.25 it is
				// 25.
				float vague = (float)(m_v_start + value);
				m_pTransition.CreateTransSurfaceP(per, (int)vague);
				m_pTransition.Draw();
			}
			return 0;
		}

		public static void StartPictureAppear(string file, string rule, int time, int v_s, int v_e)
		{
			if (m_prg_time != 0)
			{
				m_pTransition.Exit();
			}
			m_pTransition.InitP(rule, file);
			m_start_time = CAb2System.GetTimer().Time;
			m_prg_time = time;
			m_v_start = v_s;
			m_v_end = v_e;
			b_erase = false;
			CAb2System.GetExecTask().AddTask(m_pTransition_task, (int)TaskPrio.TRANSITION_PRIO);
		}

		public static void StartPictureAppear(string file, string rule, int time, int vague)
		{
			StartPictureAppear(file, rule, time, vague, vague);
		}

		public static void Start(string file, int time, int v_s, int v_e)
		{
			if (m_prg_time != 0)
			{
				m_pTransition.Exit();
			}
			DrawTask.DrawAndCapture();
			EraseTransition(file, time, v_s, v_e);
		}

		public static void Start(string file, int time, int vague)
		{
			if (m_prg_time != 0)
			{
				m_pTransition.Exit();
			}
			DrawTask.DrawAndCapture();
			EraseTransition(file, time, vague, vague);
		}

		public static void StartNoCapture(string file, int time, int v_s, int v_e)
		{
			if (m_prg_time != 0)
			{
				m_pTransition.Exit();
			}
			EraseTransition(file, time, v_s, v_e);
		}

		public static void StartNoCapture(string file, int time, int vague)
		{
			if (m_prg_time != 0)
			{
				m_pTransition.Exit();
			}
			EraseTransition(file, time, vague, vague);
		}


		protected static void EraseTransition(string file, int time, int v_s, int v_e)
		{
			// Only the erase path prefixes m_FilePath to the rule file; StartPictureAppear uses
			// the rule path as given.
			file = file.Insert(0, m_FilePath);
			m_pTransition.InitS(file, DrawTask.GetCapture());
			m_start_time = CAb2System.GetTimer().Time;
			m_prg_time = time;
			m_v_start = v_s;
			m_v_end = v_e;
			b_erase = true;
			CAb2System.GetExecTask().AddTask(m_pTransition_task, (int)TaskPrio.TRANSITION_PRIO);
			// Queues the frame for input 1 at once, in the same frame the transition starts.
			m_pTransition.CreateTransSurfaceP(1f, v_e);
			m_pTransition.Draw(Prio.FRONT_END);
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool a)
		{
		}

		public sealed override void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
