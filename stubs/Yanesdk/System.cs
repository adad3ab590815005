// Stand-in for the Yanesdk game SDK: Yanesdk.System. File reading (disk first, then the archivers
// added with FileSys.AddArchiver) and the task scheduler (tasks run in ascending priority).
using System;
using System.Collections.Generic;
using System.IO;

namespace Yanesdk.System
{
	public static class FileSys
	{
		private static readonly List<FileArchiverBase> archivers = new List<FileArchiverBase>();

		public static void AddArchiver(FileArchiverBase archiver)
		{
			archivers.Add(archiver);
		}

		/// <summary>Whether the file is on disk.</summary>
		public static bool IsExist(string file)
		{
			return !string.IsNullOrEmpty(file) && File.Exists(file);
		}

		/// <summary>The file's bytes: from disk if it is there, else from the first archiver that has
		/// it; null when none has.</summary>
		public static byte[] Read(string file)
		{
			if (IsExist(file))
				return File.ReadAllBytes(file);
			if (string.IsNullOrEmpty(file))
				return null;
			foreach (FileArchiverBase a in archivers.ToArray())
			{
				byte[] data = a.Read(file);
				if (data != null)
					return data;
			}
			Console.Error.WriteLine("FileSys.Read: " + file + " not found");
			return null;
		}

		/// <summary>The folder part with its trailing separator ("dat/d00/a.png" gives "dat/d00/"),
		/// or "" when the name has no folder.</summary>
		public static string GetDirName(string file)
		{
			int i = file.LastIndexOfAny(new[] { '/', '\\' });
			return i < 0 ? "" : file.Substring(0, i + 1);
		}

		/// <summary>The name after the last separator ("dat/d00/a.png" gives "a.png").</summary>
		public static string GetPureFileName(string file)
		{
			if (file == null)
				return null;
			int i = file.LastIndexOfAny(new[] { '/', '\\' });
			return file.Substring(i + 1);
		}
	}

	/// <summary>Reads files out of an archive for FileSys.</summary>
	public abstract class FileArchiverBase : IDisposable
	{
		public abstract bool IsExist(string file);
		public abstract DirEnumerator GetEnumerator(string file);
		/// <summary>The bytes of the file, or null when this archiver does not have it.</summary>
		public abstract byte[] Read(string file);
		public virtual void Dispose() { }
	}

	/// <summary>Reader of an archive's bytes (held by archivers; no member is called).</summary>
	public interface IFileReader { }

	/// <summary>The entry list of an archive (held by archivers; no member is called).</summary>
	public class ArchiveFileList { }

	/// <summary>Names found in a folder of an archive.</summary>
	public class DirEnumerator : List<string> { }

	public abstract class TaskBase : IDisposable
	{
		public abstract int Task(object o);
		public virtual void Dispose() { }
	}

	public class TaskController : IDisposable
	{
		private readonly List<KeyValuePair<int, TaskBase>> tasks = new List<KeyValuePair<int, TaskBase>>();

		/// <summary>Adds the task after those of the same or lower priority.</summary>
		public void AddTask(TaskBase task, int priority)
		{
			int i = 0;
			while (i < tasks.Count && tasks[i].Key <= priority)
				i++;
			tasks.Insert(i, new KeyValuePair<int, TaskBase>(priority, task));
		}

		/// <summary>Runs every task in ascending priority. Tasks may add or kill tasks meanwhile;
		/// a task killed before its turn does not run.</summary>
		public void CallTask(object o)
		{
			foreach (KeyValuePair<int, TaskBase> t in tasks.ToArray())
			{
				if (tasks.Contains(t))
					t.Value.Task(o);
			}
		}

		/// <summary>Removes the tasks of that priority (they are not disposed).</summary>
		public void KillTask(int priority)
		{
			tasks.RemoveAll(t => t.Key == priority);
		}

		/// <summary>Disposes every task held, once each, and empties the list.</summary>
		public void Dispose()
		{
			var done = new HashSet<TaskBase>();
			foreach (KeyValuePair<int, TaskBase> t in tasks.ToArray())
			{
				if (t.Value != null && done.Add(t.Value))
					t.Value.Dispose();
			}
			tasks.Clear();
		}
	}
}
