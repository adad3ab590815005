// Stand-in for the Yanesdk game SDK: Yanesdk.Sound. No audio device is used and nothing is heard.
// A sound reads its file through FileSys.Read, takes its length from the WAV header, and counts as
// playing from Play until that length has passed (for ever while looping) or it is stopped.
// Positions are in milliseconds; the music position is that of the music channel (the BGM started
// last), as the SDK keeps it. Volumes are stored.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Yanesdk.System;

namespace Yanesdk.Sound
{
	/// <summary>Volumes of the mixer channels and the master volume (stored only).</summary>
	public class SoundChunkManager
	{
		private readonly Dictionary<int, float> volumes = new Dictionary<int, float>();

		public float MasterVolume { get; set; } = 1f;

		public void SetVolume(int channel, float volume)
		{
			volumes[channel] = volume;
		}
	}

	public class Sound : IDisposable
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static readonly SoundChunkManager chunkManager = new SoundChunkManager();

		public static SoundChunkManager ChunkManager { get { return chunkManager; } }

		/// <summary>The sound on the music channel: the BGM a SoundLoader started last. The music
		/// position is its, whichever sound it is asked of.</summary>
		internal static Sound Music;

		private double length;      // ms; 0 when not loaded or unknown
		private bool loaded;
		private bool playing;
		private double playStart;   // clock time at which position 0 was
		private double stopAt = double.MaxValue; // clock time a fade-out ends
		private int loopsAtPlay;

		/// <summary>Times to repeat after the first play; -1 repeats for ever.</summary>
		public int Loop { get; set; }
		public float Volume { get; set; } = 1f;

		private static double Now { get { return clock.Elapsed.TotalMilliseconds; } }

		/// <summary>Reads the file through FileSys.Read. A missing file is an error: the result is
		/// non-zero and the sound stays unloaded (Play then does nothing).</summary>
		public int Load(string file)
		{
			return Load(file, -1);
		}

		public int Load(string file, int channel)
		{
			Release();
			byte[] data = FileSys.Read(file);
			if (data == null)
				return 1;
			loaded = true;
			length = WavLength(data);
			return 0;
		}

		/// <summary>Milliseconds of sound in a RIFF/WAVE file: data size / byte rate; 0 otherwise.</summary>
		private static double WavLength(byte[] d)
		{
			if (d.Length < 12 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || Encoding.ASCII.GetString(d, 8, 4) != "WAVE")
				return 0;
			int byteRate = 0;
			int pos = 12;
			while (pos + 8 <= d.Length)
			{
				string id = Encoding.ASCII.GetString(d, pos, 4);
				int size = BitConverter.ToInt32(d, pos + 4);
				if (id == "fmt " && pos + 16 <= d.Length)
					byteRate = BitConverter.ToInt32(d, pos + 16);
				else if (id == "data")
				{
					long bytes = global::System.Math.Min((uint)size, (long)d.Length - pos - 8);
					return byteRate > 0 ? bytes * 1000.0 / byteRate : 0;
				}
				if (size < 0)
					break;
				pos += 8 + size + (size & 1);
			}
			return 0;
		}

		public int Play()
		{
			if (!loaded)
				return 1;
			playing = true;
			playStart = Now;
			stopAt = double.MaxValue;
			loopsAtPlay = Loop;
			return 0;
		}

		public int Stop()
		{
			playing = false;
			return 0;
		}

		/// <summary>Keeps playing for ms more, then stops.</summary>
		internal void FadeOut(int ms)
		{
			if (IsPlaying)
				stopAt = Now + global::System.Math.Max(0, ms);
		}

		public bool IsPlaying
		{
			get
			{
				if (!playing)
					return false;
				double now = Now;
				bool ended = now >= stopAt
					|| (loopsAtPlay >= 0 && now - playStart >= length * (loopsAtPlay + 1.0));
				if (ended)
					playing = false;
				return playing;
			}
		}

		/// <summary>Position in ms within the music (wrapping while it loops); 0 when none plays.</summary>
		public float GetMusicPosition()
		{
			Sound m = Music;
			if (m == null || !m.IsPlaying)
				return 0f;
			double pos = Now - m.playStart;
			if (m.length > 0 && pos >= m.length)
				pos %= m.length;
			return (float)pos;
		}

		/// <summary>Moves the music's playing position to ms.</summary>
		public int SetMusicPosition(double ms)
		{
			if (Music != null)
				Music.playStart = Now - global::System.Math.Max(0, ms);
			return 0;
		}

		public void Release()
		{
			playing = false;
			loaded = false;
			length = 0;
		}

		public void Dispose()
		{
			Release();
		}
	}

	/// <summary>Numbered sounds from a definition file: one sound file a line, numbered from 0.
	/// One BGM plays at a time; an SE asked for twice before UpdateSE starts only once.</summary>
	public class SoundLoader : IDisposable
	{
		private readonly List<string> files = new List<string>();
		private readonly Dictionary<int, Sound> sounds = new Dictionary<int, Sound>();
		private readonly HashSet<int> playedThisFrame = new HashSet<int>();
		private int bgm = -1;

		/// <summary>Reads the definition file through FileSys.Read. Blank lines and lines starting
		/// with "//" or "#" are skipped. Returns non-zero when the file is missing.</summary>
		public int LoadDefFile(string file)
		{
			ReleaseAll();
			files.Clear();
			byte[] data = FileSys.Read(file);
			if (data == null)
				return 1;
			using (var r = new StreamReader(new MemoryStream(data), true))
			{
				string line;
				while ((line = r.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0 || line.StartsWith("//") || line.StartsWith("#"))
						continue;
					files.Add(line);
				}
			}
			return 0;
		}

		/// <summary>The sound numbered no, loaded on first use; an unloaded Sound when the number
		/// or its file is missing.</summary>
		public Sound GetSound(int no)
		{
			Sound s;
			if (!sounds.TryGetValue(no, out s))
			{
				s = new Sound();
				if (no >= 0 && no < files.Count)
					s.Load(files[no]);
				sounds[no] = s;
			}
			return s;
		}

		public int PlayBGM(int no)
		{
			if (bgm != -1 && bgm != no)
				GetSound(bgm).Stop();
			return PlayMusic(no);
		}

		public int PlayBGMFade(int no, int ms)
		{
			return PlayBGM(no);
		}

		public int PlayBGMCrossFade(int no, int ms)
		{
			if (bgm != -1 && bgm != no)
				GetSound(bgm).FadeOut(ms);
			return PlayMusic(no);
		}

		/// <summary>Plays BGM no on the music channel.</summary>
		private int PlayMusic(int no)
		{
			bgm = no;
			Sound.Music = GetSound(no);
			return Sound.Music.Play();
		}

		public void StopBGM()
		{
			if (bgm != -1)
				GetSound(bgm).Stop();
			bgm = -1;
		}

		public void StopBGMFade(int ms)
		{
			if (bgm != -1)
				GetSound(bgm).FadeOut(ms);
			bgm = -1;
		}

		public int PlaySE(int no)
		{
			if (!playedThisFrame.Add(no))
				return 0;
			return GetSound(no).Play();
		}

		public int PlaySEFade(int no, int ms)
		{
			return PlaySE(no);
		}

		public void Stop(int no)
		{
			GetSound(no).Stop();
			if (no == bgm)
				bgm = -1;
		}

		public void StopFade(int no, int ms)
		{
			GetSound(no).FadeOut(ms);
		}

		/// <summary>Called once a frame: SEs may be started again.</summary>
		public void UpdateSE()
		{
			playedThisFrame.Clear();
		}

		public bool IsPlaying(int no)
		{
			return GetSound(no).IsPlaying;
		}

		private void ReleaseAll()
		{
			foreach (Sound s in sounds.Values)
				s.Dispose();
			sounds.Clear();
			bgm = -1;
		}

		public void Dispose()
		{
			ReleaseAll();
		}
	}

	/// <summary>A SoundLoader; in the SDK it also frees sounds left unused, which this stand-in,
	/// holding no audio memory, does not need.</summary>
	public class SmartSoundLoader : SoundLoader { }
}
