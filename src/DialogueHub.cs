/*
 * Feeds dialogue lines into a single TextElement, reopening the hub if it is hidden or hiding, and
 * passes input on to that element.
 */
using UnityEngine;

public class DialogueHub : UIElement {
	public TextElement dialogueElement;
	
	public void PrintDialogue(string dialogue, Color dialogueColor, OnEventCompleted onTextCompleted)
	{
		if(currentState == LayoutState.Disappearing || currentState == LayoutState.Inactive)
		{
			Show(-1);
		}
		if(onTextCompleted == null)
		{
			// Without a caller callback, the empty DialogueCompleted is passed, so the element
			// always gets a non-null callback.
			dialogueElement.PrintText(dialogue, false, false, true, true, dialogueColor, true, DialogueCompleted);
		}
		else
		{
			dialogueElement.PrintText(dialogue, false, false, true, true, dialogueColor, true, onTextCompleted);
		}
	}
	
	public override void HandleInput(Vector2 inputPosition)
	{
		if(!IsVisible())
		{
			return;
		}
		// Input during printing only finishes the printing. Once the text is Active, input forces
		// the lifetime timeout, because completeOnTimeout is set in PrintDialogue.
		if(dialogueElement.textState == TextElement.TextState.Active)
		{
			dialogueElement.HandleInput(true);
		}
		else
		{
			dialogueElement.HandleInput(false);
		}
	}
	
	public void DialogueCompleted()
	{
		
	}
}
