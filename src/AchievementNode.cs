/*
 * One row of the achievement list. It keeps its achievement, shows "index: description" plus the
 * current value, and drives a strikethrough animation for achieved entries.
 */
using UnityEngine;

public class AchievementNode : MonoBehaviour {
	public TextMesh achievementText;
	public GameObject strikethrough;
	public Transform strikeScale;
	public string anim_Completed;
	public TextMesh scoreText;
	
	
	[HideInInspector]
	public Achievement achievement;
	[HideInInspector]
	public Transform boundTransform;
	
	void Awake()
	{
		boundTransform = transform;
	}
	
	public void Initialize(int index, Achievement achievement, bool drawStrikethrough)
	{
		this.achievement = achievement;
		InitializeText(index, drawStrikethrough);
	}
	
	public void RefreshAchievementText()
	{
		scoreText.text = achievement.GetValueAsString();
	}
	
	private void InitializeText(int index, bool drawStrikethrough)
	{
		achievementText.text = index + ": " + achievement.achievementDescription;
		
		// The strike is hidden first, so a node reinitialized for an unachieved entry does not
		// keep an old strike.
		if(strikethrough != null)
		{
			strikethrough.SetActive(false);
		}
		// An entry that is already achieved jumps to the last frame of the completion animation
		// (normalizedTime 1 plus Sample), so it shows struck through without playing.
		if(strikethrough != null && achievement.HasBeenAchieved() && drawStrikethrough)
		{
			strikethrough.SetActive(true);
			strikethrough.animation.Play(anim_Completed);
			strikethrough.animation[anim_Completed].normalizedTime = 1;
			strikethrough.animation.Sample();
		}
		RefreshAchievementText();
	}
	
	public void CompleteAchievement()
	{
		if(strikethrough != null)
		{
			strikethrough.SetActive(true);
			// Unlike initialization, completion plays the animation from its start.
			strikethrough.animation.Play(anim_Completed);
		}
	}
	
	public bool Represents(Achievement achievement)
	{
		return (achievement == this.achievement);
	}
}
