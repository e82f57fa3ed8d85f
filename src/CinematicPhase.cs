/*
 * Describes one step of a cinematic; its dialogue key, audio key and animation names are set in
 * the inspector. BeginPhase picks and prints the dialogue with TextCompleted as its callback,
 * plays the sound and starts the first clip. UpdatePhase starts each next clip when the current
 * one stops. Once the text has finished, and the current clip too if waitForAnimationToComplete is
 * set, it ends the phase and calls the completion callback.
 */
using UnityEngine;

[System.Serializable]
public class CinematicPhase
{
    public string                   dialogueKey;
    public string                   audioKey;
    public string[]                 cinematicAnimation;

    private CaS_UILayout            uiLayout;
    private GameObject              animationTarget;
    private string                  currentAnimation;
    private int                     animationIndex;
    public bool                     waitForAnimationToComplete = false;

    private OnEventCompleted _onPhaseCompleted;

    private TileBoundObject cinematicHost;
    
    private bool                    showScoreHub;
    private bool                    textCompleted;

    public void BeginPhase(TileBoundObject cinematicHost, GameObject animationTarget, CaS_UILayout uiLayout, bool showScoreHub, OnEventCompleted onPhaseCompleted)
    {
        this.cinematicHost          = cinematicHost;
        this.animationTarget        = animationTarget;
        this.uiLayout               = uiLayout;
        this._onPhaseCompleted      = onPhaseCompleted;
        this.showScoreHub           = showScoreHub;

        Dialogue.DialogueEntry dialogue;
        
        // With a host but no key, the host's own dialogue is used; otherwise the key is looked up
        // for that host.
        if(cinematicHost != null && string.IsNullOrEmpty(dialogueKey) == true)
        {
            dialogue = DialogueManager.GetInstance().GetDialogue(cinematicHost);
        }
        else
        {
            dialogue = DialogueManager.GetInstance().GetDialogue(dialogueKey, cinematicHost);
        }

        if(showScoreHub == true)
        {
            uiLayout.ShowScoreHub(-1);     
        }

        Debug.Log("Beginning cinematic phase: " + dialogue.dialogueEntry);
        uiLayout.PrintDialogue(dialogue.dialogueEntry, dialogue.dialogueColor, TextCompleted);
        AudioManager.GetInstance().PlaySoundEffect(audioKey);
        animationIndex = 0;
        PlayAnimation();
        textCompleted = false;
    }

    public void TextCompleted()
    {
        textCompleted = true;
    }

    /// <summary>
    /// Plays the next name in cinematicAnimation and does nothing once all are used. For example,
    /// ["a", "b"] plays a at the start, b when a stops, and then nothing more.
    /// </summary>
    private void PlayAnimation()
    {
        if(animationTarget == null)
        {
            return;
        }

        if(animationTarget.animation == null)
        {
            return;
        }

        if(cinematicAnimation.Length > animationIndex)
        {
            currentAnimation = cinematicAnimation[animationIndex];
            animationTarget.animation.Play(currentAnimation);
            animationIndex += 1;
        }
    }

    public void UpdatePhase(float deltaTime)
    {
        if(animationTarget != null && animationTarget.animation != null)
        {
            if(animationTarget.animation.IsPlaying(currentAnimation) == false)
            {
                PlayAnimation();
            }
        }

        if(textCompleted == true)
        {
            // Waiting needs an animation target with an animation component.
            if(waitForAnimationToComplete == true)
            {
                if(animationTarget.animation.IsPlaying(currentAnimation) == true)
                {
                    return;
                }
            }
            EndPhase();
            _onPhaseCompleted();
        }
    }

    /// <summary>
    /// Stops every PlayAnimation under the target and hides the score hub, which does nothing if
    /// the hub is not open.
    /// </summary>
    public void EndPhase()
    {
        if(animationTarget != null)
        {
            PlayAnimation[] animators = animationTarget.GetComponentsInChildren<PlayAnimation>();
            for(int a = 0; a < animators.Length; a++)
            {
                animators[a].EndAnimation();
            }
        }

        uiLayout.HideScoreHub();
    }
}
