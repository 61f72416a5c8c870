using System.Collections.Generic;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// Plays the background music on one source and the effects on another, each of which can be
/// switched off. The clips are loaded by SoundType name from Resources "Sounds/". The on/off state
/// is saved by ClientDataManager.SaveSettingValue and set again from it at start.
/// </summary>
public class SoundManager : TMonoSingleton<SoundManager>
{
	private const string m_kSoundPath = "Sounds/{0}";

	private AudioSource m_bgmSource;

	private AudioSource m_fxSource;

	private Dictionary<SoundType, AudioClip> m_clipDict;

	private bool m_isBGMOn;

	private bool m_isFXOn;

	public override void Initialize()
	{
		m_clipDict = new Dictionary<SoundType, AudioClip>();
		m_bgmSource = gameObject.AddComponent<AudioSource>();
		m_bgmSource.playOnAwake = false;
		m_fxSource = gameObject.AddComponent<AudioSource>();
		m_fxSource.playOnAwake = false;
		m_isBGMOn = true;
		m_isFXOn = true;
		ChangeBGMVolume(SoundVolumeStandard.Normal);
	}

	public override void Destroy()
	{
		m_clipDict.Clear();
	}

	/// <summary>
	/// Starts the music from its beginning. With the BGM off it plays muted, so it is heard as
	/// soon as BGM is switched on.
	/// </summary>
	public void PlayBGM(SoundType type, bool isLoop)
	{
		m_bgmSource.clip = getClip(type);
		m_bgmSource.loop = isLoop;
		m_bgmSource.mute = !m_isBGMOn;
		m_bgmSource.Play();
	}

	/// <summary>
	/// Plays an effect sound unless FX is off. A looping effect replaces the one looping before.
	/// </summary>
	public void PlayFX(SoundType type, bool isLoop = false)
	{
		if (m_isFXOn == false)
		{
			return;
		}

		AudioClip clip = getClip(type);
		if (isLoop)
		{
			m_fxSource.clip = clip;
			m_fxSource.loop = true;
			m_fxSource.Play();
		}
		else
		{
			m_fxSource.PlayOneShot(clip);
		}
	}

	public void ChangeBGMVolume(SoundVolumeStandard standard)
	{
		m_bgmSource.volume = standard == SoundVolumeStandard.Half ? 0.5f : 1f;
	}

	public void SetBGM(bool isOn)
	{
		m_isBGMOn = isOn;
		m_bgmSource.mute = !isOn;
	}

	/// <summary>
	/// Switching FX off also stops the effect sounds playing now.
	/// </summary>
	public void SetFX(bool isOn)
	{
		m_isFXOn = isOn;
		if (isOn == false)
		{
			m_fxSource.Stop();
		}
	}

	public bool IsBGMOn()
	{
		return m_isBGMOn;
	}

	public bool IsFXOn()
	{
		return m_isFXOn;
	}

	private AudioClip getClip(SoundType type)
	{
		AudioClip clip;
		if (m_clipDict.TryGetValue(type, out clip) == false)
		{
			clip = Resources.Load<AudioClip>(string.Format(m_kSoundPath, type.ToString()));
			m_clipDict.Add(type, clip);
		}
		return clip;
	}
}
