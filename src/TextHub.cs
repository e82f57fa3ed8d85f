/*
 * Sets the text of a single TextMesh directly, with no typing effect.
 */
using UnityEngine;

public class TextHub : UIElement {
	
	public TextMesh dialogue;
	
	public void SetText(string text)
	{
		dialogue.text = text;
	}
}
