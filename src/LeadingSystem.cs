/*
 * Listens to PlayerStatistics and turns statistic changes and completed achievements into UI
 * announcements. leadingMappings acts as a queue of hints. A nonzero change to an entry's
 * statistic removes that entry and announces whichever entry is now first. A completed achievement
 * opens the achievement hub. The endGameAchievementID switches the game to GameOver; any other
 * achievement shows its mapped announcement. Update also writes the accumulated Game-phase time
 * into the "GameTime" statistic every checkRate seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeadingSystem : MonoBehaviour {

	[System.Serializable]
	public class StatisticMapping {
		public string statisticID;
		public string notification;
		public Color notificationColor;
	}
	[System.Serializable]
	public class AchievementMapping {
		public string achievementID;
		public string notification;
		public Color notificationColor;
	}
	
	public List<StatisticMapping> leadingMappings;
	public List<AchievementMapping> achievementMappings;
	public string endGameAchievementID;

	private float gameTime;
	private float nextCheck;
	private float checkRate = 3f;

	private string stat_GameTime = "GameTime";
	
	private void Awake()
	{
		PlayerStatistics.GetInstance().AddDelegate(new StatisticChanged(OnStatisticChanged));
		PlayerStatistics.GetInstance().AddAchievementDelegate(new AchievementCompleted(OnAchievementCompleted));
	}
	
	public void OnAchievementCompleted(Achievement achievement)
	{
		Debug.Log(achievement.achievementID + " completed");
		// The list strikes the achievement through when it next opens, scrolled to it.
		CaS_UILayout.GetInstance().ShowAchievementHub(achievement);
		if(achievement.achievementID == endGameAchievementID)
		{
			GameController.GetInstance().SetState(GameController.GamePhase.GameOver);
		}
		else
		{
			for(int i = 0; i < achievementMappings.Count; i++)
			{
				// Only the first matching mapping is announced.
				if(achievementMappings[i].achievementID == achievement.achievementID)
				{
					Debug.LogWarning("***Mapping handled****");
					CaS_UILayout.GetInstance().ShowAnnouncementHub(achievementMappings[i].notification, achievementMappings[i].notificationColor);
					break;
				}
			}
		}
	}
	
	//Callback from a change in a statistic
	public void OnStatisticChanged(PlayerStatistics.StatisticEntry entry, float val)
	{
		bool messageFound = false;
		for(int i = 0; i < leadingMappings.Count; i++)
		{
			// Removes the first entry whose statistic matches, wherever it sits, and ignores zero
			// values. With [A, B, C], a change on B leaves [A, C] and announces A. A change on A
			// leaves [B, C] and announces B.
			if(leadingMappings[i].statisticID == entry.name && val != 0)
			{
				leadingMappings.RemoveAt(i);
				messageFound = true;
				break;
			}
		}
		// Nothing is announced once the list has emptied.
		if(messageFound && leadingMappings.Count > 0)
		{
			Debug.Log("Showing: " + leadingMappings[0].notificationColor.ToString());
			CaS_UILayout.GetInstance().ShowAnnouncementHub(leadingMappings[0].notification, leadingMappings[0].notificationColor);
		}
	}
	
	void Update()
	{
		UpdateDoomsdayTimer(Time.deltaTime);
	}
	
	public void UpdateDoomsdayTimer(float deltaTime)
	{
		if(GameController.GetInstance().currentGamePhase == GameController.GamePhase.Game)
		{
			// Time accumulates only during the Game phase.
			gameTime += deltaTime;
			// nextCheck starts at 0, so the first Game-phase frame writes the statistic at once.
			// After that it writes every 3 seconds, at 3, 6 and so on.
			if(gameTime >= nextCheck)
			{
				PlayerStatistics.GetInstance().SetValue(stat_GameTime, gameTime);
				nextCheck = gameTime + checkRate;
			}
		}
	}
	
}
