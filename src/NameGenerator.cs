using UnityEngine;

/// <summary>
/// Makes a name from one random first part and one random last part, e.g. "Mo" + "bli" gives
/// "Mobli". Each call draws again.
/// </summary>
public class NameGenerator : DialogueGenerator
{
	public string[] firstParts;
	public string[] lastParts;
	public Color nameColor = Color.white;

	public override Dialogue.DialogueEntry GenerateDialogueFor(IDialogueRecipient recipient)
	{
		string generatedName = firstParts[Random.Range(0, firstParts.Length)] + lastParts[Random.Range(0, lastParts.Length)];
		return new Dialogue.DialogueEntry(generatedName, nameColor);
	}
}
