/*
 * Runs the game's on-screen UI from one scene object, which GetInstance finds and caches.
 * Initialize collects every UIElement under this object and initializes each one with this layout.
 * It also subscribes to statistic changes and sizes the two corner hit boxes. After that, Update
 * ticks every element, HandleInput and HandleSpecialInput pass input to all of them, and
 * ProcessInput routes clicks through the hubs in a fixed priority. Most show and hide methods keep
 * a hub and its small indicator in step, and several end a running cinematic before changing the
 * screen.
 */
using UnityEngine;

public class CaS_UILayout : MonoBehaviour
{
    public Camera           UICamera;

    public DialogueHub      dialogueHub;
    public UIElement        title;
    public SkipIntroHub     skipHub;
    public ScoreHub         scoreHub;
    public InitializationHub initializationHub;
    public TextHub          savedHub;
    public AchievementHub   achievementHub;
    public AnnouncementHub  announcementHub;
    public GameOverHub      gameOverHub;
    public BrainHub         brainHub;
    public UIElement        inputHelpHub;
    
    public UIElement        scoreIndicator;
    public UIElement        achievementIndicator;
    
    public float            scoreAppearTime;
    public float            savedAppearTime;
    public float            announcementAppearTime;
    public float            helpShowTime;

    /// <summary>
    /// Stays null until Initialize fills it, so Update, HideAll and the input loops need Initialize
    /// to have run first.
    /// </summary>
    private UIElement[]     uiElements;
    public Rect             menuHitBox;
    public Rect             scoreHitBox;
    public float            n_hitBoxWidth       = 0.1f;
    public float            n_hitBoxHeight      = 0.1f;
    
    public string           dKey_Saved;
    public string           dKey_Message;

    private static CaS_UILayout instance = null;

    public enum ElementAnchor {Left, Right}

    public enum SpecialInput {None, BackButton, StartButton}

    /// <summary>
    /// Unbinds first so the hub is detached from whatever it showed before the tile binds it again.
    /// </summary>
    public void BindBrainHubTo(GameTile tile, bool includeIntelligentEntities)
    {
        brainHub.Unbind();
        tile.BindBrainHub(brainHub, includeIntelligentEntities);
    }

    public void HideBrainHub()
    {
        brainHub.Hide();
    }
    
    public void PositionElements()
    {
        PositionElement(skipHub, ElementAnchor.Left);
        PositionElement(achievementIndicator, ElementAnchor.Left);
        PositionElement(scoreHub, ElementAnchor.Right);
        PositionElement(scoreIndicator, ElementAnchor.Right);
    }

    private void Start()
    {
        PositionElements();
    }

    /// <summary>
    /// Turns the screen's left edge (x = 0) or right edge (x = Screen.width), one unit in front of
    /// the UI camera, into a world x. It then moves only the x of the element's parent, so the
    /// element keeps its local offset and must have a parent. For example, an orthographic camera
    /// of size 5 at 16:9 gives about 8.9 units either side of the camera.
    /// </summary>
    private void PositionElement(UIElement element, ElementAnchor anchor)
    {
        float newPosition = 0;
        if(anchor == ElementAnchor.Left)
        {
            Vector3 worldPoint = UICamera.ScreenToWorldPoint(new Vector3(0, 0, 1));
            newPosition = worldPoint.x;
        }
        else if(anchor == ElementAnchor.Right)
        {
             Vector3 worldPoint = UICamera.ScreenToWorldPoint(new Vector3(Screen.width, 0, 1));
            newPosition = worldPoint.x;
        }

        Vector3 elementPosition = element.transform.parent.position;
        elementPosition.x = newPosition;
        element.transform.parent.position = elementPosition;

        Debug.Log("Placed: " + element.name + " at " + elementPosition);
    }

    /// <summary>
    /// The initialization hub may always show; every other element waits while that hub is still in
    /// its Appearing state.
    /// </summary>
    public bool CanShowElement(UIElement element)
    {
        if(element is InitializationHub)
        {
            return true;
        }

        if(initializationHub.currentState == UIElement.LayoutState.Appearing)
        {
            return false;
        }

        return true;
    }

    public void ShowInputHelpHub()
    {
        inputHelpHub.Show(helpShowTime);
    }
    
    /// <summary>
    /// Serves two purposes: announcing a completed achievement, and, when passed null, opening the
    /// achievement list. HideAll(false) ends any cinematic and hides every element except the
    /// initialization hub, with animation. Only a null achievement calls achievementHub.Show.
    /// </summary>
    public void ShowAchievementHub(Achievement achievement)
    {
        if(GameController.GetInstance().currentGamePhase == GameController.GamePhase.Cinematic)
        {
            GameController.GetInstance().EndCurrentCinematic();
        }

	    HideAll(false);
        achievementIndicator.Show(-2, true);
        
        if(achievement != null)
        {
            achievementHub.CompleteAchievement(achievement);
        }

        if(achievement == null)
        {
            achievementHub.Show(); 
        }

    }

    public void ShowScoreIndicator()
    {
        scoreIndicator.Show();

    }

    /// <summary>
    /// Adds 1 to the "CheckAchievement" statistic, which SetValue stores only if an entry of that
    /// name exists, then brings back both corner indicators.
    /// </summary>
    public void HideAchievementHub()
    {
        PlayerStatistics.GetInstance().IncrementValue("CheckAchievement", 1);
        achievementHub.Hide();
        achievementIndicator.Show();
        scoreIndicator.Show();
    }

    public void ShowAnnouncementHub(string text)
    {
        ShowAnnouncementHub(text, Color.white);
    }

    /// <summary>
    /// Clears the saved text and the achievement hub first, so the announcement is not drawn over
    /// them.
    /// </summary>
    public void ShowAnnouncementHub(string text, Color color)
    {
        Debug.Log("Showing: " + color);
        if(savedHub.IsVisible() == true)
        {
            savedHub.Hide();
        }

        if(achievementHub.IsVisible() == true)
        {
            achievementHub.Hide();
        }
        announcementHub.SetDisplay(text, color);
        announcementHub.Show(announcementAppearTime);
    }

    public void HideAnnouncementHub()
    {
        announcementHub.Hide();
    }

    public void BeginCinematic()
    {
        ShowCinematicSkipHub();
        scoreIndicator.Hide();
        achievementIndicator.Hide();
    }

    public void EndCinematic()
    {
        HideCinematicSkipHub();
        scoreIndicator.Show();
        achievementIndicator.Show();
    }

    /// <summary>
    /// Clears the achievement indicator and the score hub out of the way of the skip hub.
    /// </summary>
    public void ShowCinematicSkipHub()
    {
        achievementIndicator.Hide();
        scoreHub.Hide();
        skipHub.Show(-2.0f);
    }

    public void HideCinematicSkipHub()
    {
        achievementIndicator.Show();
        scoreIndicator.Show();
        skipHub.Hide();
    }

    /// <summary>
    /// OnStatisticChanged is added to the statistics delegate, so calling this twice registers it
    /// twice.
    /// </summary>
    public void Initialize()
    {
        uiElements = GetComponentsInChildren<UIElement>();
        PlayerStatistics.GetInstance().AddDelegate(OnStatisticChanged);
        for(int a = 0; a < uiElements.Length; a++)
        {
            uiElements[a].Initialize(this);
        }

        // With both fractions at 0.1, at 1920x1080 each box is 192x108 pixels, placed in the left
        // and right corners at the top of the y range.
        menuHitBox = new Rect(0, Screen.height - (n_hitBoxHeight * Screen.height), (n_hitBoxWidth * Screen.width), (n_hitBoxHeight * Screen.height));
        scoreHitBox = new Rect(Screen.width - (n_hitBoxWidth * Screen.width), (Screen.height - (n_hitBoxHeight * Screen.height)), (n_hitBoxWidth * Screen.width), (n_hitBoxHeight * Screen.height));
    }

    /// <summary>
    /// Needs PlayerStatistics.Initialize to have run first; before that, the achievement array is
    /// empty.
    /// </summary>
    public void InitializeAchievements()
    {
        achievementHub.InitializeAchievements(PlayerStatistics.GetInstance().GetAchievements()); 
    }

    public void HideAll()
    {
        HideAll(true);
        brainHub.Hide();
        scoreIndicator.Hide();
    }

    /// <summary>
    /// The initialization hub is skipped, so a loading screen that is already up stays up.
    /// </summary>
    public void HideAll(bool instant)
    {
        if(GameController.GetInstance().currentGamePhase == GameController.GamePhase.Cinematic)
        {
            GameController.GetInstance().EndCurrentCinematic();
        }

        for(int a = 0; a < uiElements.Length; a++)
        {
            if(uiElements[a] == initializationHub)
            {
                continue;
            }
            uiElements[a].Hide(instant);
        }

        HideBrainHub();
    }

    public void ShowSavedHub()
    {
    }

    public void ShowWelcomeMessage()
    {
        //Don't show if overwritten by other text
        if(achievementHub.IsVisible() || announcementHub.IsVisible())
        {
            return;
        }

        // Reuses the saved hub to show the dialogue stored under dKey_Message.
        savedHub.SetText(DialogueManager.GetInstance().GetDialogue(dKey_Message).dialogueEntry);
        savedHub.Show(savedAppearTime);
    }

    /// <summary>
    /// Returns true when the input is consumed. During a cinematic, any special input cancels it.
    /// In the Game phase, only StartButton is handled, toggling the achievement hub. Anything else
    /// returns false, so HandleSpecialInput passes it on to the elements.
    /// </summary>
    public bool ProcessSpecialInput(SpecialInput specialInput)
    {
        Debug.LogWarning("Special input");
        if(GameController.GetInstance().CinematicInProgress())
        {
            Debug.LogWarning("Cancel cinematic");
            GameController.GetInstance().EndCurrentCinematic();
            return true;
        }

        if(GameController.GetInstance().currentGamePhase == GameController.GamePhase.Game)
        {
            Debug.LogWarning("Show achievements");
            switch(specialInput)
            {
                case SpecialInput.StartButton:
                {
                    if(achievementHub.IsVisible() == true)
                    {
                        Debug.LogWarning("Hide");
                        HideAchievementHub();
                    }
                    else
                    {
                        Debug.LogWarning("Show");
                        ShowAchievementHub(null);
                    }
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Checks, in priority order, the game-over hub, the achievement hub, the skip hub and then the
    /// two indicators, and returns at the first one that consumes the click. Indicator clicks count
    /// only while RequiresMouseUp is false.
    /// </summary>
    public bool ProcessInput(Vector2 mousePosition)
    {
        GameObject clickObject = UIElement.GetClickObject(UICamera, mousePosition);

        if(gameOverHub.ProcessInput(mousePosition, null) == true)
        {
            return true;
        }

        // Once the achievement hub takes the input, the click is consumed either way; a click on
        // its indicator also closes the hub.
        if(achievementHub.ProcessInput(mousePosition, null) == true)
        {
            if((clickObject == achievementIndicator.gameObject) && GameController.GetInstance().RequiresMouseUp() == false)
            {
                HideAchievementHub();
                return true;
            }
            return true;
        }

        // A skip-hub hit is consumed only when no mouse-up is pending. Otherwise it falls through,
        // and the indicator checks below reject it under the same condition.
        if(skipHub.ProcessInput(mousePosition, clickObject) == true)
        {
            if(GameController.GetInstance().RequiresMouseUp() == false)
            {
                return true;
            }
        }

        if((clickObject == achievementIndicator.gameObject) && GameController.GetInstance().RequiresMouseUp() == false)
        {
            ShowAchievementHub(null);
            return true;
        }

        if((clickObject == scoreIndicator.gameObject) && GameController.GetInstance().RequiresMouseUp() == false)
        {
            if(scoreHub.IsVisible() == true)
            {
                HideScoreHub();
            }
            else
            {
	            ShowScoreHub();
            }
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Runs after every SetValue that reaches the listeners, but acts only in the Game phase. A
    /// tracked statistic refreshes the score list if it is open, and an alertOnChange statistic
    /// opens the score hub.
    /// </summary>
    public void OnStatisticChanged(PlayerStatistics.StatisticEntry entry, float val)
    {
		if(GameController.GetInstance().currentGamePhase == GameController.GamePhase.Game)
		{
     	   if(entry.trackStatistic == true)
     	   {
     	       if(scoreHub.IsVisible() == true)
     	       {
     	           
     	           scoreHub.InitializeScores();
     	       }
		   	}

        	if(entry.alertOnChange == true)
    	   {
	   	       ShowScoreHub(scoreAppearTime);
    	   }
		}
    }

    public void ShowGameOverHub()
    {
        HideAll();
        gameOverHub.Show(-2.0f);
        initializationHub.Show(-2f);
    }

    public void ShowInitializationScreen(bool immediately)
    {
        HideAll();
        initializationHub.Show(-1, immediately);
    }

    public void HideInitializationScreen()
    {
        initializationHub.Hide();
    }

    /// <summary>
    /// Returning players also see the score hub with the title.
    /// </summary>
    public void ShowTitle()
    {
        title.Show(-1, true);
        if(GameController.GetInstance().IsFirstPlay() == false)
        {
            ShowScoreHub(-1.0f);
        }
    }

    public void ShowScoreHub()
    {
        ShowScoreHub(scoreAppearTime);
    }

    /// <summary>
    /// Opening the hub hides its indicator, and nothing opens while the achievement hub is visible.
    /// </summary>
    public void ShowScoreHub(float appearTime)
    {
        if(achievementHub.IsVisible() == true)
        {
            return;
        }
        scoreHub.Show(appearTime);
        scoreIndicator.Hide();
    }

    /// <summary>
    /// The early return keeps callers such as CinematicPhase.EndPhase, which runs for every phase,
    /// from showing the indicator when the hub was never open.
    /// </summary>
    public void HideScoreHub()
    {
        if(scoreHub.IsVisible() == false)
        {
            return;
        }
        scoreHub.Hide();
        scoreIndicator.Show();
    }

    public void HideTitle()
    {
        title.Hide(false);
        scoreIndicator.Show();
        achievementIndicator.Show();

    }

    public void HideDialogue()
    {
        dialogueHub.Hide(false);
    }

    /// <summary>
    /// Unlike ProcessInput, every element gets the position, with no priority order and no early
    /// exit.
    /// </summary>
    public void HandleInput(Vector2 inputPosition)
    {
        for(int a = 0; a < uiElements.Length; a++)
        {
            uiElements[a].HandleInput(inputPosition);
        }
    }

    /// <summary>
    /// Elements see the input only if ProcessSpecialInput did not consume it.
    /// </summary>
    public void HandleSpecialInput(SpecialInput input)
    {
        if(ProcessSpecialInput(input) == true)
        {
            return;
        }

        for(int a = 0; a < uiElements.Length; a++)
        {
            uiElements[a].HandleSpecialInput(input);
        }
    }

    public void PrintDialogue(string dialogue, Color dialogueColor, OnEventCompleted onTextCompleted)
    {
        dialogueHub.PrintDialogue(dialogue, dialogueColor, onTextCompleted);
    }

    private void Update()
    {
        UpdateUI(Time.deltaTime);
    }

	public void UpdateUI(float deltaTime)
    {
        for(int a = 0; a < uiElements.Length; a++)
        {
            uiElements[a].UpdateElement(deltaTime);
        }
    }

  public static void ClearInstance()
    {
        instance = null;
    }

    /// <summary>
    /// Caches the first layout found in the scene; ClearInstance drops the cache so the next call
    /// searches again, and the result may be null.
    /// </summary>
    public static CaS_UILayout GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType(typeof(CaS_UILayout)) as CaS_UILayout;
        }
        return instance;
    }
}
