/*
 * Plays background music, sound effects and voices through one shared static instance, using three
 * sound lists that Init loads. Background-music state is static: the current track, a queued next
 * track, fade-out timing and loop points. Update must run each frame to act on it. It rewinds to
 * the loop point once the position passes the loop end, starts a queued track when the current one
 * stops, or clears the current track. Init must run before any play, stop or Update call that
 * touches the lists.
 */
using System;
using Yanesdk.Sound;
using Yanesdk.System;

namespace ab2
{
	public class CPlaySound : TaskBase, IDisposable
	{
		/// <summary>
		/// The single instance that Get returns, created by the static constructor.
		/// </summary>
		protected static CPlaySound m_ps;

		protected SoundLoader m_bgm;

		protected SoundLoader m_se;

		protected SoundLoader m_voice;

		protected SmartSoundLoader ssl;

		protected static float m_bgmvol;

		protected static float m_sevol;

		protected static float m_voicevol;

		/// <summary>
		/// Index of the current BGM track, or -1 when there is none.
		/// </summary>
		protected static int m_bgm_no;

		/// <summary>
		/// Track queued by PlayBgmWait; Update starts it once the current track stops. -1 means
		/// nothing is queued.
		/// </summary>
		protected static int m_bgm_reserve;

		/// <summary>
		/// Fade-out length, paired with m_bgm_fade_start (a game-timer value); both are -1 when no
		/// fade-out is tracked.
		/// </summary>
		protected static int m_bgm_fade_count;

		protected static int m_bgm_fade_start;

		/// <summary>
		/// Decides whether PlayBgm and FadeinBgm start a track with Loop -1 or 0; BgmLoopOn and
		/// BgmLoopOff set it.
		/// </summary>
		protected static bool m_bgm_loop;

		/// <summary>
		/// Position Update rewinds to; -1 turns rewinding off.
		/// </summary>
		protected static double m_bgm_loop_rewind;

		/// <summary>
		/// Loop end as stored by PlayBgmLoop (input × 1000); -1 turns the position check off.
		/// </summary>
		protected static float m_bgm_loop_end;

		protected static int m_bgm_play_start;

		public sealed override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			ReleaseSound();
		}

		static CPlaySound()
		{
			m_ps = new CPlaySound();
			m_bgm_loop = true;
			m_bgm_loop_rewind = -1.0;
			m_bgm_loop_end = -1f;
			m_bgmvol = 0.8f;
			m_sevol = 0.8f;
			m_voicevol = 0.8f;
		}

		public CPlaySound()
		{
		}

		/// <summary>
		/// Loads the BGM, SE and voice lists; every track index starts at -1, meaning none.
		/// </summary>
		public void Init()
		{
			m_bgm = new SoundLoader();
			m_bgm.LoadDefFile("dat/sound/bgm.txt");
			m_se = new SoundLoader();
			m_se.LoadDefFile("dat/sound/se.txt");
			m_voice = new SoundLoader();
			m_voice.LoadDefFile("dat/sound/voice.txt");
			m_bgm_no = -1;
			m_bgm_reserve = -1;
			m_bgm_fade_count = -1;
			m_bgm_fade_start = -1;
		}

		private void ReleaseSound()
		{
			StopBgm();
		}

		public void PlayBgm(int no)
		{
			Sound sound = m_bgm.GetSound(no);
			sound.Volume = m_bgmvol;
			// Loop is -1 while the loop flag is on; otherwise ~(-1) gives 0.
			int loop = -1;
			if (!m_bgm_loop)
			{
				loop = ~loop;
			}
			sound.Loop = loop;
			m_bgm.PlayBGM(no);
			m_bgm_no = no;
			// Clears the loop points; the PlayBgmLoop overloads set them again after this call
			// returns.
			m_bgm_loop_rewind = -1.0;
			m_bgm_loop_end = -1f;
			m_bgm_play_start = CAb2System.GetTimer().Time;
		}

		public void PlayBgmWait(int no)
		{
			// While a track is current, the new one is only queued; Update plays it once the
			// current track stops and no fade-out is running.
			if (m_bgm_no != -1)
			{
				m_bgm_reserve = no;
				return;
			}
			PlayBgm(no);
			m_bgm_reserve = -1;
		}

		public void PlayBgmLoop(int no, int ms, double rew, float end)
		{
			// Clears the flag for the call so the track starts with Loop 0, leaving repetition to
			// Update's rewind logic, then restores the flag.
			bool bgm_loop = m_bgm_loop;
			m_bgm_loop = false;
			FadeinBgm(no, ms);
			m_bgm_loop = bgm_loop;
			// An end of 2.5 gives m_bgm_loop_end 2500, which Update compares with GetBgmPos; an
			// end of 0 or less turns off both loop points.
			if (end > 0f)
			{
				m_bgm_loop_rewind = rew;
				m_bgm_loop_end = (float)(end * 1000.0);
			}
			else
			{
				m_bgm_loop_rewind = -1.0;
				m_bgm_loop_end = -1f;
			}
		}

		public void PlayBgmLoop(int no, double rew, float end)
		{
			bool bgm_loop = m_bgm_loop;
			m_bgm_loop = false;
			PlayBgm(no);
			m_bgm_loop = bgm_loop;
			if (end > 0f)
			{
				m_bgm_loop_rewind = rew;
				m_bgm_loop_end = (float)(end * 1000.0);
			}
			else
			{
				m_bgm_loop_rewind = -1.0;
				m_bgm_loop_end = -1f;
			}
		}

		public void PlayBgmLoop(int no, double rew)
		{
			bool bgm_loop = m_bgm_loop;
			m_bgm_loop = false;
			PlayBgm(no);
			m_bgm_loop = bgm_loop;
			m_bgm_loop_rewind = rew;
			// With no loop end, Update skips the position check and rewinds only when the track
			// stops by itself.
			m_bgm_loop_end = -1f;
		}

		public void FadeinBgm(int no, int ms)
		{
			Sound sound = m_bgm.GetSound(no);
			sound.Volume = m_bgmvol;
			int loop = -1;
			if (!m_bgm_loop)
			{
				loop = ~loop;
			}
			sound.Loop = loop;
			m_bgm.PlayBGMFade(no, ms);
			m_bgm_no = no;
		}

		public void FadeoutBgm(int ms)
		{
			m_bgm.StopBGMFade(ms);
			m_bgm_fade_count = -1;
			// Start time and length let IsFadeOutBgm report the fade. Clearing the rewind point
			// stops Update from restarting the fading track.
			m_bgm_fade_start = CAb2System.GetTimer().Time;
			m_bgm_fade_count = ms;
			m_bgm_loop_rewind = -1.0;
		}

		public void CrossfadeBgm(int no, int ms)
		{
			Sound sound = m_bgm.GetSound(no);
			sound.Volume = m_bgmvol;
			// Crossfaded tracks always loop, ignoring m_bgm_loop; the new track becomes the current
			// one, so the old one's end is not taken for its own.
			sound.Loop = -1;
			m_bgm.PlayBGMCrossFade(no, ms);
			m_bgm_no = no;
		}

		public void StopBgm()
		{
			m_bgm.StopBGM();
		}

		public void PlaySe(int no, int loop)
		{
			Sound sound = m_se.GetSound(no);
			sound.Volume = m_sevol;
			sound.Loop = loop;
			m_se.PlaySE(no);
		}

		public void PlaySe(int no)
		{
			Sound sound = m_se.GetSound(no);
			sound.Volume = m_sevol;
			m_se.PlaySE(no);
		}

		public void FadeinSe(int no, int ms)
		{
			Sound sound = m_se.GetSound(no);
			sound.Volume = m_sevol;
			m_se.PlaySEFade(no, ms);
		}

		public void FadeoutSe(int no, int ms)
		{
			m_se.StopFade(no, ms);
		}

		public void StopSe(int no)
		{
			m_se.Stop(no);
		}

		public void PlayVoice(Sound s, string file, int no)
		{
			s.Load(file, no);
			s.Volume = m_voicevol;
			s.Play();
		}

		public void PlayVoice(string file)
		{
			Sound obj = new Sound();
			obj.Load(file);
			obj.Volume = m_voicevol;
			obj.Play();
		}

		public void PlayVoice(int no)
		{
			Sound sound = m_voice.GetSound(no);
			sound.Volume = m_voicevol;
			m_voice.PlaySE(no);
		}

		public void SetMasterVolume(float vol)
		{
			Sound.ChunkManager.MasterVolume = vol;
		}

		public void SetSeVolume(float vol)
		{
			m_sevol = vol;
			// Sets chunk volumes 1 through 7; SetBgmVolume uses index 0.
			for (int i = 1; i < 8; i++)
			{
				Sound.ChunkManager.SetVolume(i, vol);
			}
		}

		public void SetBgmVolume(float vol)
		{
			m_bgmvol = vol;
			Sound.ChunkManager.SetVolume(0, vol);
		}

		public void SetVoiceVolume(float vol)
		{
			m_voicevol = vol;
		}

		public void Update()
		{
			SoundLoader se = m_se;
			se?.UpdateSE();
			// Both loop points must be set; passing the end rewinds and skips the stop handling
			// for this frame.
			if (m_bgm_loop_rewind != -1.0 && m_bgm_loop_end != -1f)
			{
				double bgmPos = Get().GetBgmPos();
				if (bgmPos >= (double)m_bgm_loop_end)
				{
					SetMusicPosition(m_bgm_loop_rewind);
					return;
				}
			}
			// Runs when the current track has stopped and no fade-out is counting. A queued track
			// wins, then a rewind point, otherwise the track is cleared.
			if (m_bgm_no != -1 && !m_bgm.IsPlaying(m_bgm_no) && !IsFadeOutBgm())
			{
				if (m_bgm_reserve != -1)
				{
					PlayBgm(m_bgm_reserve);
					m_bgm_reserve = -1;
				}
				else if (m_bgm_loop_rewind != -1.0)
				{
					m_bgm.PlayBGM(m_bgm_no);
					SetMusicPosition(m_bgm_loop_rewind);
				}
				else
				{
					StopBgm();
					m_bgm_no = -1;
				}
			}
		}

		/// <summary>
		/// Example: start 1000, count 500. At time 1300, 300 &lt; 500 returns true. At 1500 both
		/// fields reset to -1 and it returns false, so this call also ends the fade-out.
		/// </summary>
		public bool IsFadeOutBgm()
		{
			if (m_bgm_fade_count == -1 && m_bgm_fade_start == -1)
			{
				return false;
			}
			if (CAb2System.GetTimer().Time - m_bgm_fade_start < m_bgm_fade_count)
			{
				return true;
			}
			m_bgm_fade_count = -1;
			m_bgm_fade_start = -1;
			return false;
		}

		public override int Task(object o)
		{
			return 0;
		}

		public void SetMusicPosition(double position)
		{
			// Always acts on sound 0 of the BGM list, whatever track is current.
			m_bgm.GetSound(0).SetMusicPosition(position);
		}

		public float GetBgmPos()
		{
			return m_bgm.GetSound(0).GetMusicPosition();
		}

		public bool IsPlayBgm()
		{
			return m_bgm_no != -1;
		}

		public bool IsPermission()
		{
			// True when no BGM is current or a fade-out is still running.
			return !(IsPlayBgm() && !IsFadeOutBgm());
		}

		public static CPlaySound Get()
		{
			return m_ps;
		}

		public static void BgmLoopOn()
		{
			m_bgm_loop = true;
		}

		public static void BgmLoopOff()
		{
			m_bgm_loop = false;
		}
	}
}
