using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ab2.Tests
{
	/// <summary>
	/// Joins the engine as the start does: an 800x600 form whose handle goes to CAb2System.Init,
	/// run from the repo root where dat/ lies. Done once for the whole test run.
	/// </summary>
	public static unsafe class Harness
	{
		public static Form Form;
		public static string Root;

		public static void Init()
		{
			if (Form != null)
				return;
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "ab2.sln")))
				dir = Path.GetDirectoryName(dir);
			Environment.CurrentDirectory = Root = dir;
			Form form = new Form { ClientSize = new System.Drawing.Size(800, 600) };
			form.Show();
			CAb2System.Init((void*)form.Handle);
			Form = form;
		}

		/// <summary>Draws what is queued, as a frame does, then what `draw` draws straight onto the
		/// screen, and gives a copy of the screen.</summary>
		public static Yanesdk.Draw.Surface Frame(Action draw = null)
		{
			CAb2System.ScreenOpen();
			CAb2System.CallDrawTask(null);
			draw?.Invoke();
			Yanesdk.Draw.Surface s = CAb2System.GetScr().GetSurface();
			CAb2System.ScreenClose();
			return s;
		}
	}
}
