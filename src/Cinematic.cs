/*
 * Plays a cinematic as a sequence of CinematicPhase steps. BeginCinematic shows the skip hub,
 * saves the game when in the Game phase, activates this object and starts the first phase. Each
 * phase reports completion through PhaseCompleted, which ends it and begins the next. After the
 * last phase, CompleteCinematic may reset the phases' dialogue, hides the skip hub and dialogue,
 * runs the completion delegate once and deactivates the object. UpdateCinematic is not called by
 * Unity and must be driven every frame by its caller.
 */
using UnityEngine;

public class Cinematic : MonoBehaviour
{
    public CinematicPhase[] cinematicPhases;
    private CinematicPhase currentPhase;

    public GameObject       animationTarget;
    private int             currentPhaseIndex;

    private CaS_UILayout    uiLayout;
    private GameController  controller;

    private OnEventCompleted _onCinematicCompleted;

    public bool              showScoreHub;

    private TileBoundObject cinematicHost;

    public bool              resetDialogueOnCompletion;

	/// <summary>
	/// BeginCinematic replaces the delegate by assignment, so anything added here must be added
	/// after it.
	/// </summary>
	public void AddCompletionDelegate(OnEventCompleted onCinematicCompleted)
	{
		_onCinematicCompleted += onCinematicCompleted;
	}

    public void BeginCinematic(TileBoundObject cinematicHost, GameController controller, CaS_UILayout uiLayout, OnEventCompleted onCinematicCompleted)
    {
        CaS_UILayout.GetInstance().ShowCinematicSkipHub();
        if(GameController.GetInstance().currentGamePhase == GameController.GamePhase.Game)
        {
            StorageMap.GetInstance().SaveAll();
        }
        this.cinematicHost = cinematicHost;
        gameObject.SetActive(true);
        currentPhaseIndex       = 0;
        currentPhase            = null;
        _onCinematicCompleted   = onCinematicCompleted;
        this.controller         = controller;
        this.uiLayout           = uiLayout;

        ProgressCinematic();
    }

    public void EndCinematic()
    {
        currentPhase.EndPhase();
        CompleteCinematic();
    }

    public void UpdateCinematic(float deltaTime)
    {
        currentPhase.UpdatePhase(deltaTime);
    }

    /// <summary>
    /// The index moves past the phase before it begins. With three phases, the third completion
    /// finds the index at 3 and finishes; with none, BeginCinematic finishes at once.
    /// </summary>
    private void ProgressCinematic()
    {
        if(currentPhaseIndex >= cinematicPhases.Length)
        {
            CompleteCinematic();
            return;
        }

        if(currentPhase != null)
        {
            currentPhase.EndPhase();
        }

        currentPhase = cinematicPhases[currentPhaseIndex];
        currentPhaseIndex += 1;
        currentPhase.BeginPhase(cinematicHost, animationTarget, uiLayout, showScoreHub, PhaseCompleted);
    }

    private void PhaseCompleted()
    {
        ProgressCinematic();
    }

    /// <summary>
    /// The delegate is cleared after it runs, so each run notifies only once.
    /// </summary>
    private void CompleteCinematic()
    {
        if(resetDialogueOnCompletion == true)
        {
            for(int a = 0; a < cinematicPhases.Length; a++)
            {
                string dialogueKey = cinematicPhases[a].dialogueKey;
                if(string.IsNullOrEmpty(dialogueKey) == false)
                {
                    DialogueManager.GetInstance().ResetDialogue(dialogueKey);
                }
            }
        }
        CaS_UILayout.GetInstance().HideCinematicSkipHub();
        uiLayout.HideDialogue();
        if(_onCinematicCompleted != null)
        {
            _onCinematicCompleted();
        }
        _onCinematicCompleted = null;
        gameObject.SetActive(false);
    }
}
