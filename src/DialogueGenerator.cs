using UnityEngine;

/// <summary>
/// Builds a line for a recipient; DialogueManager maps entity names to one in its inspector.
/// </summary>
public abstract class DialogueGenerator : MonoBehaviour
{
	public abstract Dialogue.DialogueEntry GenerateDialogueFor(IDialogueRecipient recipient);
}
