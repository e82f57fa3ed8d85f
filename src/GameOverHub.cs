/*
 * End-of-game screen. On show it fades out all audio, enables its camera, and prints a summary and
 * a salutation fetched from DialogueManager by key. It then refreshes each score entry before
 * running the base show. The summary is tinted with ColorTracker's dominant color. Restart and
 * exit are reachable through clicks or through the Start and Back inputs.
 */
using UnityEngine;

public class GameOverHub : UIElement {
	
	public Camera gameOverCamera;
	public GameObject button_restart;
	public GameObject button_exit;
	
	public TextElement summaryText;
	public TextElement salutationText;
	public ScoreHub.ScoreEntry[] scoreEntries;
	
	public string dialogue_SummaryKey;
	public string dialogue_SalutationKey;
	
	public override void OnShow(float lifeTime)
	{
		AudioManager.GetInstance().FadeOutAll();
		gameOverCamera.enabled = true;
		// The seven-argument PrintText strips newlines. The summary types out letter by letter,
		// while the salutation is shown whole right away by CompletePrinting.
		summaryText.PrintText(GetSummaryText(), false, false, false, false, Color.white, null);
		salutationText.PrintText(GetSalutationText(), false, false, false, false, Color.white, null);
		salutationText.CompletePrinting();
		for(int i = 0; i < scoreEntries.Length; i++)
		{
			scoreEntries[i].SetScore();
		}
		base.OnShow(lifeTime);
	}
	
	public override void OnHide(bool immediately)
	{
		base.OnHide(immediately);
	}
	
	public string GetSalutationText()
	{
		return DialogueManager.GetInstance().GetDialogue(dialogue_SalutationKey).dialogueEntry;
	}
	
	public string GetSummaryText()
	{
		// Side effect: fetching the summary also sets the summary mesh color.
		summaryText.textMesh.color = ColorTracker.GetDominantColor();
		return DialogueManager.GetInstance().GetDialogue(dialogue_SummaryKey).dialogueEntry;
	}
	
	public override bool OnProcessInput(Vector2 inputPosition, GameObject clickObject)
	{
		clickObject = GetClickObject(gameOverCamera, inputPosition);
		if(clickObject == button_restart)
		{
			GameController.GetInstance().SetState(GameController.GamePhase.Restarting);
			return true;
		}
		else if(clickObject == button_exit)
		{
			Application.Quit();
			return true;
		}
		// Clicks on anything else return false, so they are left unhandled.
		return false;
	}
	
	public override void OnHandleSpecialInput(CaS_UILayout.SpecialInput input)
	{
		switch(input)
		{
		case CaS_UILayout.SpecialInput.BackButton:
			// On this screen, Back quits the application.
			Application.Quit();
			break;
		case CaS_UILayout.SpecialInput.StartButton:
			GameController.GetInstance().SetState(GameController.GamePhase.Restarting);
			break;
		}
	}
}
