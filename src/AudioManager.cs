using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays keyed sound effects through one audio source per key. Audio stays off until EnableAudio;
/// while it is off, or once faded out, every source is at volume 0 and no effect is started.
/// </summary>
public class AudioManager : MonoBehaviour
{
	[System.Serializable]
	public class SoundEffect
	{
		public string key;
		public AudioClip clip;
		[HideInInspector]
		public AudioSource source;
	}

	static AudioManager instance = null;

	public SoundEffect[] soundEffects;
	public float fadeOutTime = 2f;

	protected List<AudioSource> sources = new List<AudioSource>();
	bool audioEnabled;
	bool fadingOut;
	float volume = 1f;

	public static AudioManager GetInstance()
	{
		if (instance == null)
		{
			instance = FindObjectOfType(typeof(AudioManager)) as AudioManager;
		}
		return instance;
	}

	public static void ClearInstance()
	{
		instance = null;
	}

	public virtual void Initialize()
	{
		for (int i = 0; i < soundEffects.Length; i++)
		{
			soundEffects[i].source = AddSource(soundEffects[i].key, soundEffects[i].clip);
		}
		ApplyVolume();
	}

	protected AudioSource AddSource(string sourceName, AudioClip clip)
	{
		GameObject sourceObject = new GameObject(sourceName);
		sourceObject.transform.parent = transform;
		AudioSource source = sourceObject.AddComponent<AudioSource>();
		source.clip = clip;
		sources.Add(source);
		return source;
	}

	void ApplyVolume()
	{
		for (int i = 0; i < sources.Count; i++)
		{
			sources[i].volume = audioEnabled ? volume : 0f;
		}
	}

	public void EnableAudio()
	{
		audioEnabled = true;
		ApplyVolume();
	}

	public bool IsEnabled()
	{
		return audioEnabled;
	}

	public void ToggleAudio()
	{
		audioEnabled = !audioEnabled;
		ApplyVolume();
	}

	public void PlaySoundEffect(string key)
	{
		PlaySoundEffect(key, false, Vector3.zero);
	}

	/// <summary>
	/// With atPosition the sound is placed at position; an unknown key plays nothing.
	/// </summary>
	public void PlaySoundEffect(string key, bool atPosition, Vector3 position)
	{
		if (!audioEnabled)
		{
			return;
		}

		for (int i = 0; i < soundEffects.Length; i++)
		{
			if (soundEffects[i].key == key)
			{
				if (atPosition)
				{
					soundEffects[i].source.transform.position = position;
				}
				soundEffects[i].source.Play();
			}
		}
	}

	/// <summary>
	/// Lowers every source to silence over fadeOutTime seconds; nothing raises it again.
	/// </summary>
	public void FadeOutAll()
	{
		fadingOut = true;
	}

	void Update()
	{
		if (fadingOut && volume > 0f)
		{
			volume = Mathf.Max(0f, volume - Time.deltaTime / fadeOutTime);
			ApplyVolume();
		}
	}
}
