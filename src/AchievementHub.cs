/*
 * Shows a scrollable list of tracked achievements: one node per achievement, parented under
 * nodeBind and stacked downward at a fixed interval. InitializeAchievements builds the nodes and
 * computes the scroll limit upper_bound_y. Scrolling moves nodeBind's y between 0 and that limit
 * and hides the nodes scrolled past. CompleteAchievement records an achievement and scrolls toward
 * it; the strike animation on its node waits until the hub's Appearing state ends. Clicks are
 * hit-tested through the hub's own camera, and the audio strikethrough is resynced on every show
 * and every input.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementHub : UIElement {
	public Camera achievementCamera;
	public AchievementNode prefab_AchievementNode;
	private AchievementNode[] achievementNodes;
	private Achievement completedAchievement;
	public float scrollSpeed;
	public Transform nodeBind;
	public float achievementNodeInterval;
	public float upper_bound_y;
	public GameObject button_scrollUp;
	public GameObject button_scrollDown;
	public GameObject button_restart;
	public GameObject button_exit;
	public GameObject button_close;
	public GameObject audioToggle;
	public GameObject strikethrough;
	public GameObject title;
	public float lower_ScrollBuffer;
	
	public void EnableStrikeThrough()
	{
		strikethrough.SetActive(true);
	}
	
	public void DisableStrikeThrough()
	{
		strikethrough.SetActive(false);
	}
	
	public override void OnShow(float lifeTime)
	{
		InitializeAudio();
		for(int i = 0; i < achievementNodes.Length; i++)
		{
			achievementNodes[i].RefreshAchievementText();
		}
		base.OnShow(lifeTime);
		
	}
	
	private void InitializeAudio()
	{
		if(AudioManager.GetInstance().IsEnabled())
		{
			DisableStrikeThrough();
		}
		else
		{
			EnableStrikeThrough();
		}
	}
	
	public override bool OnProcessInput(Vector2 inputPosition, GameObject clickObject)
	{
		InitializeAudio();
		// The clickObject passed in is replaced by a fresh hit test against achievementCamera.
		clickObject = GetClickObject(achievementCamera, inputPosition);
		if(clickObject == button_close)
		{
			uiLayout.HideAchievementHub();
		}
		else if(clickObject == button_scrollDown)
		{
			// Nodes sit at negative y under nodeBind, so raising nodeBind's y (direction 1) brings
			// later nodes into view. Each call moves by scrollSpeed * Time.deltaTime.
			ScrollAchievements(1, Time.deltaTime);
		}
		else if(clickObject == button_scrollUp)
		{
			ScrollAchievements(-1, Time.deltaTime);
		}
		else if(clickObject == button_restart)
		{
			GameController.GetInstance().SetState(GameController.GamePhase.Restarting);
			return true;
		}
		else if(clickObject == button_exit)
		{
			Application.Quit();
		}
		else if(clickObject == audioToggle)
		{
			if(!GameController.GetInstance().RequiresMouseUp())
			{
				AudioManager.GetInstance().ToggleAudio();
			}
		}
		// Every path returns true, so this hub always reports input as consumed.
		return true;
	}
	
	private void SetScroll(float n)
	{
		// Mathf.Lerp clamps n to 0..1. For example, with upper_bound_y 20 and n 0.25, y becomes 5.
		float val = Mathf.Lerp(0, upper_bound_y, n);
		Vector3 localPos = new Vector3(0, val, 0);
		nodeBind.localPosition = localPos;
		HandleNodeVisibility();
	}
	
	private void ScrollAchievements(int direction, float deltaTime)
	{
		float val = direction * (scrollSpeed * deltaTime);
		float newY = nodeBind.localPosition.y + val;
		// A step that would leave 0..upper_bound_y is dropped entirely rather than clamped. With y
		// 19.5, bound 20 and step 1, newY is 20.5, so y stays at 19.5.
		if(newY < 0f)
		{
			val = 0f;
		}
		else if(newY > upper_bound_y)
		{
			val = 0f;
		}
		Vector3 localPos = new Vector3(0, nodeBind.localPosition.y + val, 0);
		nodeBind.localPosition = localPos;
		HandleNodeVisibility();
	}
	
	private void HandleNodeVisibility()
	{
		float y = nodeBind.localPosition.y;
		// Counts whole intervals scrolled, minus one, so one node above the top stays active. With
		// interval 2 and y 7, skipNodes is 2: nodes 0 and 1 are hidden and so is the title. With y
		// 1.5, skipNodes is -1 and the title shows.
		int skipNodes = (int)(y / achievementNodeInterval) - 1;
		
		if(skipNodes >= 0)
		{
			title.SetActive(false);
		}
		else
		{
			title.SetActive(true);
		}
		
		for(int i = 0; i < achievementNodes.Length; i++)
		{
			if(i < skipNodes)
			{
				achievementNodes[i].gameObject.SetActive(false);
			}
			else
			{
				achievementNodes[i].gameObject.SetActive(true);
			}
		}
	}
	
	public void InitializeAchievements(Achievement[] achievements)
	{
		// Only achievements with trackAchievement set get nodes. The index each node displays is
		// its position in this filtered list.
		List<Achievement> trackableAchievements = new List<Achievement>();
		for(int i = 0; i < achievements.Length; i++)
		{
			if(achievements[i].trackAchievement)
			{
				trackableAchievements.Add(achievements[i]);
			}
		}
		Debug.Log("Initializing achievement hub with: " + trackableAchievements.Count + " achievements");
		
		InitializeNodes(trackableAchievements.ToArray());
	}
	
	private void InitializeNodes(Achievement[] achievements)
	{
		achievementNodes = new AchievementNode[achievements.Length];
		float screenHeight = 0;
		// screenHeight is the world-space height achievementCamera sees at depth 1, taken from the
		// top and bottom screen edges.
		Vector3 upper = achievementCamera.ScreenToWorldPoint(new Vector3(0, Screen.height, 1));
		Vector3 lower = achievementCamera.ScreenToWorldPoint(new Vector3(0, 0, 1));
		screenHeight = Mathf.Abs(upper.y - lower.y);
		for(int i = 0; i < achievements.Length; i++)
		{
			AchievementNode node = Instantiate(prefab_AchievementNode) as AchievementNode;
			Transform t = node.transform;
			t.parent = nodeBind;
			// Each node sits one interval below the previous one and is turned 180 degrees about
			// y.
			t.localPosition = new Vector3(0, -i * achievementNodeInterval, 0);
			t.localRotation = Quaternion.Euler(new Vector3(0, 180f, 0));
			achievementNodes[i] = node;
			achievementNodes[i].Initialize(i, achievements[i], true);
		}
		// The limit is the list length plus the buffer, minus one screen, and never less than one
		// screen. With interval 2, 10 nodes, buffer 1 and screen 8, it is 13. With 3 nodes it
		// would be -1, which is raised to 8.
		upper_bound_y = achievementNodeInterval * achievements.Length + lower_ScrollBuffer - screenHeight;
		if(upper_bound_y < screenHeight)
		{
			upper_bound_y = screenHeight;
		}
	}
	
	public void CompleteAchievement(Achievement achievement)
	{
		completedAchievement = achievement;
		// If no node matches, index stays 0 and the list scrolls to the top.
		int index = 0;
		for(int i = 0; i < achievementNodes.Length; i++)
		{
			if(achievementNodes[i].achievement == achievement)
			{
				index = i;
				break;
			}
		}
		// The index is turned into a fraction of the list. Index 5 of 10 gives 0.5, which is half
		// of upper_bound_y.
		float n = (float)index / achievementNodes.Length;
		SetScroll(n);
	}
	
	private AchievementNode GetNodeForAchievement(Achievement achievement)
	{
		for(int i = 0; i < achievementNodes.Length; i++)
		{
			if(achievementNodes[i].Represents(achievement))
			{
				return achievementNodes[i];
			}
		}
		return null;
	}
	
	public override void OnBeginState(UIElement.LayoutState state)
	{
		// Only the Inactive and Appearing states change the camera; other states leave it as it
		// is.
		if(state == UIElement.LayoutState.Inactive)
		{
			achievementCamera.enabled = false;
		}
		else if(state == UIElement.LayoutState.Appearing)
		{
			achievementCamera.enabled = true;
		}
	}
	
	public override void OnEndState(LayoutState state)
	{
		base.OnEndState(state);
		// The strike animation waits for the appear transition to end. completedAchievement is
		// cleared either way, so the animation plays at most once per completion.
		if(state == LayoutState.Appearing)
		{
			AchievementNode n = null;
			if(completedAchievement != null)
			{
				n = GetNodeForAchievement(completedAchievement);
				if(n != null)
				{
					n.CompleteAchievement();
				}
				else
				{
					Debug.LogWarning("Node for achievement is null: " + completedAchievement.achievementID);
				}
				
			}
			completedAchievement = null;
		}
	}
	
	public override void OnHandleSpecialInput (CaS_UILayout.SpecialInput input)
	{
		switch(input)
		{
		// Back does nothing on this hub; Start restarts the game.
		case CaS_UILayout.SpecialInput.BackButton:
			break;
		case CaS_UILayout.SpecialInput.StartButton:
			GameController.GetInstance().SetState(GameController.GamePhase.Restarting);
			break;
		}
	}
}
