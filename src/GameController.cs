/*
 * Drives the game through a set of phases. SetState is the one switch between them: it runs the
 * old phase's exit work (EndState), then the new phase's entry work (BeginState), while Update
 * does each phase's per-frame work. Awake enters Initializing, whose storage callbacks all move on
 * to Title, and leaving Initializing builds the world. Cinematics switch to a chosen phase and
 * return to Game when they complete. In Game, keyboard, joystick and mouse input become grid moves
 * and lyre notes, and Restarting wipes stored data, clears the static singletons and reloads the
 * scene.
 */
using UnityEngine;

public class GameController : MonoBehaviour 
{
	static GameController instance = null;
	
    public enum GamePhase
    {
        None,
        Initializing,
        Title,
        Introduction,
        Game,
        Cinematic,
        Final_Cinematic,
        GameOver,
        Post_GameOver,
        Restarting,
    }
	
	public GameMap gameMap;
	public WorldMap worldMap;
    public PlayerObject player;
    /// <summary>
    /// Unity serializes this field, and SetState compares against it, so its starting value decides
    /// whether Awake's switch to Initializing runs.
    /// </summary>
    public GamePhase currentGamePhase;
    Cinematic currentCinematic;
    CaS_UILayout uiLayout;
    /// <summary>
    /// While locked, UpdateInput returns before reading any input, but UpdateWorld still calls
    /// BeginMove if moving was already set.
    /// </summary>
    public void LockInput()
    {
        inputLock = true;
    }

    public void UnlockInput()
    {
        inputLock = false;
    }

    bool inputLock;
    public Cinematic openingCinematic;

	string _playerID;
	/// <summary>
	/// Generated on first read from Encryption.GetGUID and cached; an empty value counts as unset,
	/// so EndState(Restarting) emptying it makes the next read produce a new one.
	/// </summary>
	public string playerID
	{	
		get
		{
			if ( string.IsNullOrEmpty(_playerID))
			{
				_playerID = Encryption.GetGUID();				
			}
			
			return _playerID;
		}
	}
	
	/// <summary>
	/// Hosts the cinematic on the player, switches to the Cinematic phase and adds no extra
	/// completion callback.
	/// </summary>
	public void BeginCinematic(Cinematic cinematic)
	{
		BeginCinematic(player, cinematic, GamePhase.Cinematic, null);
	}
	
    /// <summary>
    /// A null cinematic just runs onCinematicCompleted at once with no phase change. Otherwise the
    /// phase switches first, then the cinematic starts with OnCinematicCompleted as its own
    /// callback (which sets Game), and the caller's callback is added on top.
    /// </summary>
    public void BeginCinematic(TileBoundObject cinematicHost, Cinematic cinematic, GamePhase gamePhase, OnEventCompleted onCinematicCompleted)
    {
        if (cinematic == null)
        {
            if (onCinematicCompleted != null)
            {
                onCinematicCompleted();
            }
            return;
        }

        // When gamePhase already equals the current phase, SetState does nothing, which lets
        // BeginState(Introduction) call back into here without re-entering itself.
        SetState(gamePhase);

        currentCinematic = cinematic;
        currentCinematic.BeginCinematic(cinematicHost, this, uiLayout, OnCinematicCompleted);
        currentCinematic.AddCompletionDelegate(onCinematicCompleted);
        uiLayout.BeginCinematic();
    }

    /// <summary>
    /// Hides the cinematic UI even when no cinematic is running.
    /// </summary>
    public void EndCurrentCinematic()
    {
        if (currentCinematic != null)
        {
            currentCinematic.EndCinematic();
        }

        uiLayout.EndCinematic();
    }

    /// <summary>
    /// Every finished cinematic returns to Game, whichever phase it was started in.
    /// </summary>
    void OnCinematicCompleted()
    {
        currentCinematic = null;
        SetState(GamePhase.Game);
    }

    /// <summary>
    /// Requests for the current phase are ignored, so BeginState never runs twice for one phase.
    /// EndState runs before currentGamePhase changes, so the exit work still sees the old phase as
    /// current.
    /// </summary>
    public void SetState(GamePhase newPhase)
    {
        if (newPhase == currentGamePhase)
        {
            return;
        }

        EndState(currentGamePhase);
        currentGamePhase = newPhase;
        BeginState(currentGamePhase);
    }
	
	/// <summary>
	/// True only when the stored FM flag is 1. Update sets it just before a restart reload, and
	/// EndState(Initializing) resets it to 0 after the world is built.
	/// </summary>
	public bool CreateFreshMap()
	{
		if ((PlayerPrefs.HasKey("FM") && PlayerPrefs.GetInt("FM") == 1 ))
		{
			return true;
		}
		return false;
	}

	static public void ClearInstance()
	{
		instance = null;
	}
	
    /// <summary>
    /// The parameter shadows the field of the same name; it holds the phase being entered.
    /// </summary>
    public void BeginState(GamePhase currentGamePhase)
    {
        switch (currentGamePhase)
        {
            case GamePhase.None:
                break;
            case GamePhase.Initializing:
                uiLayout.ShowInitializationScreen(true);
                // All three storage outcomes lead to Title, so a timeout or failure proceeds like
                // success apart from the log; the world is then built as Initializing ends.
                PreviewLabs.PlayerPrefs.Initialize(OnStorageInitialized, OnStorageTimeout, OnStorageFailedToInitialize);
                break;
            case GamePhase.Title:
                uiLayout.ShowTitle();
                gameMap.ProcessTimeChange();
                AudioManager.GetInstance().EnableAudio();
                break;
            case GamePhase.Introduction:
                // The nested SetState(Introduction) inside does nothing because the phase is
                // already Introduction; the cinematic's completion later moves to Game.
                BeginCinematic(player, openingCinematic, GamePhase.Introduction, null);
                break;

            case GamePhase.Game:
				Debug.Log("Began game:\nWorld Dimensions: " + worldMap.worldWidth + ", " + worldMap.worldHeight);
                break;
            case GamePhase.Cinematic:
                break;

            case GamePhase.Final_Cinematic:
                break;

            case GamePhase.GameOver:
                Debug.LogWarning("Beginning: Gameover phase");
                uiLayout.ShowGameOverHub();
                break;

            case GamePhase.Post_GameOver:
                break;

            case GamePhase.Restarting:
                Debug.Log("Setting restart state");
                // Shows the initialization screen only if it is not already active; Update then
                // waits for it to become Active before reloading.
                if (uiLayout.initializationHub.currentState != UIElement.LayoutState.Active)
                {
                    uiLayout.HideAll(false);
                    uiLayout.ShowInitializationScreen(false);
                }
                break;
        }
    }

    /// <summary>
    /// Static fields outlive a scene load, so every cached singleton, this class included, is
    /// nulled; each GetInstance then finds the reloaded scene's objects.
    /// </summary>
    public void ClearStaticReferences()
    {
        AudioManager.ClearInstance();
        DialogueManager.ClearInstance();
        WorldDictionary.ClearInstance();
        GameController.ClearInstance();
        StorageMap.ClearInstance();
        GameMap.ClearInstance();
        WorldMap.ClearInstance();
        PlayerStatistics.ClearInstance();
        TimeSystem.ClearInstance();
        CaS_UILayout.ClearInstance();
        MapTextureHub.ClearInstance();
        PlatformOptimizer.ClearInstance();
        WWWRequestHandler.ClearInstance();
		ColorTracker.Reset();
    }

    public void EndState(GamePhase currentGamePhase)
    {
        switch (currentGamePhase)
        {
            case GamePhase.None:
                break;
            case GamePhase.Initializing:
                // Time is initialized before CreateWorld, and the fresh-map flag is reset only
                // after it, so a forced fresh world applies to a single start-up.
                TimeSystem.GetInstance().Initialize();
                CreateWorld();
                PlayerPrefs.SetInt("FM", 0);
                uiLayout.HideInitializationScreen();
                uiLayout.InitializeAchievements();
                break;
            case GamePhase.Title:
                uiLayout.HideTitle();

                break;
            case GamePhase.Introduction:
                // Leaving the opening cinematic shows the control help and the welcome message.
                uiLayout.ShowInputHelpHub();
                uiLayout.ShowWelcomeMessage();
                break;

            case GamePhase.Game:
                break;
            case GamePhase.Cinematic:
                break;

            case GamePhase.Final_Cinematic:
                break;

            case GamePhase.GameOver:
                break;

            case GamePhase.Post_GameOver:
                break;

            case GamePhase.Restarting:
				_playerID = string.Empty;
                // Title begins as a nested step, as the phase is still Restarting here; the outer
                // SetState then still writes its own target phase afterwards.
                BeginState(GamePhase.Title);
                break;
        }
    }
    /// <summary>
    /// Fields left unassigned fall back to components on this GameObject. A saved world is loaded
    /// unless the fresh-map flag is set. worldMap is initialized first because gameMap.Initialize
    /// takes it, and the player is read from gameMap only after that.
    /// </summary>
    void CreateWorld()
    {
        if (gameMap == null)
        {
            gameMap = GetComponent<GameMap>();
        }
        if (worldMap == null)
        {
            worldMap = GetComponent<WorldMap>();
        }
        bool loadExistingWorld = gameMap.HasExistingWorld();	
		if (CreateFreshMap())
		{
			loadExistingWorld = false;
		}

        worldMap.Initialize(!loadExistingWorld);
        gameMap.Initialize(worldMap);
        player = gameMap.GetPlayer();
    }

    /// <summary>
    /// UI is found, initialized and hidden before SetState(Initializing), because
    /// BeginState(Initializing) uses uiLayout.
    /// </summary>
    void Awake()
    {
        Application.targetFrameRate = 50;
        SoldaVo.TidyTileMapper.Utilities.AssetPool.EnablePooling();
        SoldaVo.TidyTileMapper.Utilities.AssetPool.DisableAssetExpiry();
        PlatformOptimizer.GetInstance().InitializeQualityLevel();
        AudioManager.GetInstance().Initialize();
        uiLayout = FindObjectOfType(typeof(CaS_UILayout)) as CaS_UILayout;
        uiLayout.Initialize();
        uiLayout.HideAll();
        PlayerStatistics.GetInstance().Initialize();
        WorldDictionary.GetInstance().Initialize();

        SetState(GamePhase.Initializing);
    }
	
	public void OnStorageInitialized()
	{
		Debug.Log("Storage initialized");
        SetState(GamePhase.Title);
    }

    public void OnStorageTimeout()
    {
        Debug.Log("Storage timed out");
        SetState(GamePhase.Title);
    }

    public void OnStorageFailedToInitialize(string failMessage)
    {
        Debug.Log("Storage failed to initialize: " + failMessage);
        SetState(GamePhase.Title);
    }

	// Update is called once per frame
	void Update () 
	{
        // Reset each frame. If UpdateCinematic leaves the phase as Game this frame, UpdateWorld's
        // UpdateInput calls ProcessSpecialInput again, and this flag makes that second call return
        // without handling back or start.
        hasCapturedSpecialInput = false;
        switch (currentGamePhase)
        {
            case GamePhase.None:
                break;
            case GamePhase.Initializing:

                // Returns before the asset pool and world updates, which wait until leaving
                // Initializing has built the world.
                return;

            case GamePhase.Title:
                UpdateTitle();

                break;

            case GamePhase.Introduction:
                UpdateCinematic(Time.deltaTime);
                break;

            case GamePhase.Game:
                break;

            case GamePhase.Cinematic:

                UpdateCinematic(Time.deltaTime);
                break;

            case GamePhase.Final_Cinematic:

                UpdateCinematic(Time.deltaTime);
                break;

            case GamePhase.GameOver:
                UpdateGameOverHub(Time.deltaTime);
                break;
            case GamePhase.Post_GameOver:
                break;

            case GamePhase.Restarting:
                // Once the initialization screen is Active, the stored data is wiped and the
                // fresh-map flag is set so the next CreateWorld ignores any existing world.
                // Singletons are cleared and the current scene reloaded, and the return skips this
                // frame's world updates.
                if (uiLayout.initializationHub.currentState == UIElement.LayoutState.Active)
                {
                    Debug.LogWarning("Restarting!");
                    SoldaVo.TidyTileMapper.Utilities.AssetPool.ClearPools();
                    PreviewLabs.PlayerPrefs.DeleteAll();

                    PlayerPrefs.SetInt("FM", 1);

                    ClearStaticReferences();

                    Application.LoadLevel(Application.loadedLevel);
                    return;
                }
                break;
        }

        // Runs in every phase that gets past the switch, so map and player movement keep updating
        // during title, cinematics and game over; only Game reads movement input.
        SoldaVo.TidyTileMapper.Utilities.AssetPool.UpdatePool(Time.deltaTime);

        UpdateWorld(Time.deltaTime);
	}

    void UpdateGameOverHub(float deltaTime)
    {
        ProcessSpecialInput();
        if (ProcessUI(Input.mousePosition))
        {
            return;
        }

        // Reacts to a mouse press, a space release or any joystick release, unless ProcessUI has
        // claimed the frame.
        if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Space) || AnyJoystickButtonUp())
        {

            uiLayout.HandleInput(Input.mousePosition);
        }
    }

    void UpdateCinematic(float deltaTime)
    {
        ProcessSpecialInput();
        if (ProcessUI(Input.mousePosition))
        {
            return;
        }

        if (currentCinematic != null)
        {
            currentCinematic.UpdateCinematic(Time.deltaTime);
        }

        if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Space) || AnyJoystickButtonUp())
        {

            uiLayout.HandleInput(Input.mousePosition);
        }

    }

	bool JoystickStartButtonUp()
	{
		return Input.GetKeyUp(KeyCode.Joystick1Button17);
	}
	
    bool JoystickBackButtonUp()
    {
        return Input.GetKeyUp(KeyCode.Joystick1Button16);
    }
    /// <summary>
    /// Buttons 6 and 7 are not checked. Buttons 16 and 17, the back and start buttons above, are
    /// checked, so they also count as an advance press.
    /// </summary>
    bool AnyJoystickButtonUp()
    {
        return Input.GetKeyUp(KeyCode.Joystick1Button0) ||
        Input.GetKeyUp(KeyCode.Joystick1Button1) ||
        Input.GetKeyUp(KeyCode.Joystick1Button2) ||
        Input.GetKeyUp(KeyCode.Joystick1Button3) ||
        Input.GetKeyUp(KeyCode.Joystick1Button4) ||
        Input.GetKeyUp(KeyCode.Joystick1Button5) ||
        Input.GetKeyUp(KeyCode.Joystick1Button8) ||
        Input.GetKeyUp(KeyCode.Joystick1Button9) ||
        Input.GetKeyUp(KeyCode.Joystick1Button10) ||
        Input.GetKeyUp(KeyCode.Joystick1Button11) ||
        Input.GetKeyUp(KeyCode.Joystick1Button12) ||
        Input.GetKeyUp(KeyCode.Joystick1Button13) ||
        Input.GetKeyUp(KeyCode.Joystick1Button14) ||
        Input.GetKeyUp(KeyCode.Joystick1Button15) ||
        Input.GetKeyUp(KeyCode.Joystick1Button16) ||
        Input.GetKeyUp(KeyCode.Joystick1Button17) ||
        Input.GetKeyUp(KeyCode.Joystick1Button18) ||
        Input.GetKeyUp(KeyCode.Joystick1Button19);
    }

    /// <summary>
    /// Title reacts on mouse release rather than press. A new map moves to Introduction and its
    /// opening cinematic; any other map goes straight to Game.
    /// </summary>
    private void UpdateTitle()
    {
        if (ProcessUI(Input.mousePosition))
        {
            return;
        }

        if (Input.GetMouseButtonUp(0) || Input.GetKeyUp(KeyCode.Space) || AnyJoystickButtonUp() )
        {
            uiLayout.HandleInput(Input.mousePosition);

            if (gameMap.IsNewMap())
            {
                SetState(GamePhase.Introduction);
            }
            else
            {
                SetState(GamePhase.Game);
            }
        }
    }

	/// <summary>
	/// UpdateGround runs before UpdateInput, so a move begun this frame gets its first
	/// UpdateMovement on the next frame; BeginMove is called on every Game frame while moving stays
	/// true.
	/// </summary>
	private void UpdateWorld (float deltaTime)
	{
		gameMap.UpdateMap(deltaTime);
        UpdateGround(deltaTime);

        if (currentGamePhase == GamePhase.Game)
        {
            UpdateInput();

            if (moving)
            {
                player.BeginMove(moveDirection);
            }
        }
	}

    bool requiresMouseUp;
    public bool RequiresMouseUp()
    {
        return requiresMouseUp;
    }
    /// <summary>
    /// While the button is held and the UI accepts the position, the frame is claimed and
    /// requiresMouseUp is set. It then stays set, claiming every frame until the one where the
    /// button is released; that frame clears it and returns false.
    /// </summary>
    bool ProcessUI(Vector2 mousePosition)
    {
        if (Input.GetMouseButton(0) && uiLayout.ProcessInput(Input.mousePosition))
        {
            requiresMouseUp = true;
            return true;
        }
        else
        {
            if (Input.GetMouseButtonUp(0))
            {
                requiresMouseUp = false;
            }

            if (requiresMouseUp)
            {
                return true;
            }
        }

        return false;
    }

    bool hasCapturedSpecialInput;

    /// <summary>
    /// Called from UpdateCinematic, UpdateInput and UpdateGameOverHub; the per-frame flag stops double handling.
    /// </summary>
    void ProcessSpecialInput()
    {
        if (hasCapturedSpecialInput)
        {
            return;
        }

        hasCapturedSpecialInput = true;
        if (JoystickBackButtonUp())
        {
            uiLayout.HandleSpecialInput(CaS_UILayout.SpecialInput.BackButton);
        }

        if (JoystickStartButtonUp())
        {
            uiLayout.HandleSpecialInput(CaS_UILayout.SpecialInput.StartButton);
        }
    }

    /// <summary>
    /// Returns early when input is locked, when the UI took the frame or when the player cannot
    /// move; moving and moveDirection keep their values in those cases.
    /// </summary>
    private void UpdateInput()
    {
        if (inputLock)
        {
            return;
        }
		
        
        if (Input.GetKeyUp(KeyCode.Escape) && uiLayout.achievementHub.IsVisible())
        {
            uiLayout.achievementHub.Hide();
        }
        
        

        ProcessSpecialInput();

        if (ProcessUI(Input.mousePosition))
        {
            return;

        }

        if (!player.CanMove())
        {
            return;
        }

        // The number keys 1, 2, 3, ... tap notes 0, 1, 2, ... of the lyre the player carries.
        for (int i = 0; i < player.lyreInput.colorBinds.Length; i++)
        {
            if (Input.GetKeyUp(KeyCode.Alpha1 + i))
            {
                player.lyreInput.AddInput(i);
            }
        }
        	
        // The larger axis wins and ties go to the vertical branch: horizontal 0.5 with vertical
        // -0.5 gives (0, -1). When both are zero, nothing changes.
        float horizontal = Input.GetAxis("Horizontal");
        float vertical = Input.GetAxis("Vertical");

		bool hIsGreater = Mathf.Abs(horizontal) > Mathf.Abs(vertical);
		if ( horizontal > 0 && hIsGreater)
		{
			moving = true;
			moveDirection = new Vector2(1, 0);
		}
		else if (horizontal < 0 && hIsGreater)
		{
			moving = true;
			moveDirection = new Vector2(-1, 0);
		}
		
		if ( vertical < 0 && !hIsGreater)
		{
			moving = true;
			moveDirection = new Vector2(0, -1);
		}
		else if (vertical > 0 && !hIsGreater)
		{
			moving = true;
			moveDirection = new Vector2(0, 1);
		}
		
		// The mouse steers only when no key set moving, and the cursor's offset from the screen
		// centre picks the dominant axis, with a zero horizontal offset counting as left. On a
		// 1280 by 720 screen, a cursor at (1200, 400) gives offsets 560 and 40, so (1, 0).
		if (!moving && Input.GetMouseButton(0))
		{
			moving = true;
			
			float normY = Input.mousePosition.y - Screen.height * 0.5f;
			float normX = Input.mousePosition.x - Screen.width * 0.5f;
			
			float absY = Mathf.Abs(normY);
			float absX = Mathf.Abs(normX);
			if (normY > 0)
			{
				if (absY > absX)
				{
					moveDirection = new Vector2(0, 1);
				}
				else if (normX > 0)
				{
					moveDirection = new Vector2(1, 0);
				}
				else
				{
					moveDirection = new Vector2(-1, 0);
				}
			}
			else
			{
				if (absY > absX)
				{
					moveDirection = new Vector2(0, -1);
				}
				else if  (normX > 0)
				{
					moveDirection = new Vector2(1, 0);
				}
				else
				{
					moveDirection = new Vector2(-1, 0);
				}
			}
			
		}
    }

    /// <summary>
    /// Set by UpdateInput and cleared only by UpdateGround when the player stops, so it persists
    /// across frames while the player moves.
    /// </summary>
    bool moving;

    Vector2 moveDirection = Vector2.zero;

    /// <summary>
    /// Clears moving both when the player is already idle and when this frame's UpdateMovement ends
    /// the move.
    /// </summary>
    void UpdateGround(float deltaTime)
    {
        if (!player.IsMoving())
        {
            moving = false;
            return;
        }

        player.UpdateMovement(deltaTime);

        if (!player.IsMoving())
        {
            moving = false;
        }
    }

	/// <summary>
	/// Reads the map through GameMap's singleton rather than the gameMap field.
	/// </summary>
	public bool IsFirstPlay()
	{		
		return GameMap.GetInstance().IsNewMap();
	}
	
	/// <summary>
	/// True for the three phases that Update drives through UpdateCinematic.
	/// </summary>
	public bool CinematicInProgress()
	{
		Debug.LogWarning( currentGamePhase.ToString());
		return (currentGamePhase == GamePhase.Introduction ||
            currentGamePhase == GamePhase.Cinematic ||
            currentGamePhase == GamePhase.Final_Cinematic);
	}
	
    /// <summary>
    /// Found in the scene on first call and cached; ClearInstance resets it so the next call
    /// searches again after a reload.
    /// </summary>
    static public GameController GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType(typeof(GameController)) as GameController;
        }
        
        return instance;
    }
}
