	public delegate void AchievementCompleted(Achievement achievement);

/// <summary>
/// A goal on one statistic; completion is kept in the PreviewLabs store, so it is saved with the next
/// SaveAll and wiped with the rest of the save by DeleteAll.
/// </summary>
[System.Serializable]
public class Achievement
{
	public string achievementID;
	public string achievementDescription;
	public float achievementValue;
	public bool trackAchievement;
	private string statName;

	public void Initialize(string statName)
	{
		this.statName = statName;
	}

	private string GetKey()
	{
		return "ACH_" + achievementID;
	}

	public bool HasBeenAchieved()
	{
		return PreviewLabs.PlayerPrefs.HasKey(GetKey());
	}

	public void Complete()
	{
		PreviewLabs.PlayerPrefs.SetInt(GetKey(), 1);
	}

	/// <summary>
	/// The statistic's current (rounded) value against the goal, for example "3 / 10".
	/// </summary>
	public string GetValueAsString()
	{
		return PlayerStatistics.GetInstance().GetValue(statName) + " / " + achievementValue;
	}

	/// <summary>
	/// Lower goals first; equal goals by ID.
	/// </summary>
	public static int CompareAchievements(Achievement a, Achievement b)
	{
		int order = a.achievementValue.CompareTo(b.achievementValue);
		if(order != 0)
		{
			return order;
		}
		return string.CompareOrdinal(a.achievementID, b.achievementID);
	}
}
