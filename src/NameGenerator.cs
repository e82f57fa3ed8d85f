using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes a name from one random first part and one random last part, e.g. "Mo" + "bli" gives
/// "Mobli". Each recipient keeps the name first drawn for it.
/// </summary>
public class NameGenerator : DialogueGenerator
{
	public string[] firstParts;
	public string[] lastParts;
	public Color nameColor = Color.white;
	private Dictionary<IDialogueRecipient, string> generatedNames = new Dictionary<IDialogueRecipient, string>();

	public override Dialogue.DialogueEntry GenerateDialogueFor(IDialogueRecipient recipient)
	{
		string generatedName;
		if (!generatedNames.TryGetValue(recipient, out generatedName))
		{
			generatedName = firstParts[Random.Range(0, firstParts.Length)] + lastParts[Random.Range(0, lastParts.Length)];
			generatedNames[recipient] = generatedName;
		}
		return new Dialogue.DialogueEntry(generatedName, nameColor);
	}
}
