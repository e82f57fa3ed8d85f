using UnityEngine;

/// <summary>
/// Holds the line type handed out by DialogueManager and the generators.
/// </summary>
public class Dialogue
{
	public class DialogueEntry
	{
		public string dialogueEntry;
		public Color dialogueColor;

		public DialogueEntry(string dialogueEntry, Color dialogueColor)
		{
			this.dialogueEntry = dialogueEntry;
			this.dialogueColor = dialogueColor;
		}
	}
}
