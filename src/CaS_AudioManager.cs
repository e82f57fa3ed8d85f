using UnityEngine;

/// <summary>
/// Adds the looping ground ambience: one clip for grey ground and one for coloured ground at each
/// time of day.
/// </summary>
public class CaS_AudioManager : AudioManager
{
	[System.Serializable]
	public class Ambience
	{
		public TimeOfDay timeOfDay;
		public AudioClip greyClip;
		public AudioClip colorClip;
	}

	public Ambience[] ambiences;

	AudioSource ambienceSource;

	public override void Initialize()
	{
		// Added before the base call so the base sets its volume with the others.
		ambienceSource = AddSource("Ambience", null);
		ambienceSource.loop = true;
		base.Initialize();
	}

	public void ProcessGroundColor(Color groundColor)
	{
		ProcessGroundColor(groundColor, TimeSystem.GetInstance().GetTimeOfDay());
	}

	/// <summary>
	/// The ambience restarts only when its clip changes; a time of day without an entry keeps the
	/// current one.
	/// </summary>
	public void ProcessGroundColor(Color groundColor, TimeOfDay timeOfDay)
	{
		for (int i = 0; i < ambiences.Length; i++)
		{
			if (ambiences[i].timeOfDay != timeOfDay)
			{
				continue;
			}

			AudioClip clip = ColorUtilities.IsGreyscale(groundColor) ? ambiences[i].greyClip : ambiences[i].colorClip;
			if (ambienceSource.clip != clip)
			{
				ambienceSource.clip = clip;
				ambienceSource.Play();
			}
		}
	}
}
