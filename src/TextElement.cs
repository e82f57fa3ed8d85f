/*
 * Typewriter text display driven by TextState. PrintText resets the counters, wraps the text and
 * enters Printing. Update then reveals one more character every timePerLetter until
 * CompletePrinting switches to Active with the full text. From Active, a timeout of timeToLife
 * (when input is not required, or completeOnTimeout is set) fires the callback, then hides the
 * element or marks it Completed. Input can skip printing, force the timeout, or close the text
 * when input is required. While the element waits, a prompt cycles through growing runs of
 * inputPromptStr.
 */
using UnityEngine;

public class TextElement : MonoBehaviour {
	
	public enum TextState
	{
		Hidden,
		Inactive,
		Printing,
		Active,
		Completed
	}
	
	public TextMesh textMesh;
	public float timePerLetter;
	public int charactersPerLine = 50;
	private float currentPrintTime;
	private int currentPrintIndex;
	private string printString;
	public float timeToLife;
	private float currentTime;
	public TextState textState;
	public bool hideOnCompletion;
	public bool requireInputToProgress;
	public bool completeOnInput;
	public bool completeOnTimeout;
	public bool playDialogueStartSound = true;
	public bool playDialogueCompleteSound = true;
	
	public Renderer dialogueRenderer;
	private float lastInputPrompt;
	public float inputPromptRate = 0.5f;
	private int inputPromptIndex;
	public int maxInputPromptIndex;
	public TextMesh inputPromptMesh;
	public string inputPromptStr = ".";

	private OnEventCompleted _onTextCompleted;
	
	/// <summary>
	/// When replaceNewline is set, existing newlines are removed rather than turned into spaces, so
	/// words on either side join up.
	/// </summary>
	private string FormatPrintString(string printString, bool replaceNewline)
	{
		string formatStr = printString;
		if(replaceNewline)
		{
			formatStr = printString.Replace("\n", string.Empty);
		}
		int prevRep = charactersPerLine;
		// Every charactersPerLine characters, counted from fixed positions, the first space at or
		// after that position becomes a newline. With 10, "hello brave new world" becomes "hello
		// brave\nnew world" (the space at index 11 breaks). Insert followed by Remove keeps the
		// length, so the positions stay aligned.
		while(prevRep < formatStr.Length)
		{
			for(int i = prevRep; i < formatStr.Length; i++)
			{
				if(formatStr[i] == ' ')
				{
					formatStr = formatStr.Insert(i+1, "\n");
					formatStr = formatStr.Remove(i, 1);
					break;
				}
			}
			prevRep += charactersPerLine;
		}
		return formatStr;
	}
	
	public void DisableInputPrompt()
	{
		if(inputPromptMesh != null)
		{
			inputPromptMesh.text = string.Empty;
		}
	}
	
	private void ToggleInputPrompt()
	{
		if(inputPromptMesh != null)
		{
			// Counts 1..maxInputPromptIndex and then wraps to 0. With max 3 and ".", the prompt
			// shows ".", "..", "...", then empty.
			inputPromptIndex++;
			if(inputPromptIndex > maxInputPromptIndex)
			{
				inputPromptIndex = 0;
			}
			string inputStr = string.Empty;
			for(int i = 0; i < inputPromptIndex; i++)
			{
				inputStr += inputPromptStr;
			}
			inputPromptMesh.text = inputStr;
		}
	}
	
	public void UpdateTextElement(float deltaTime)
	{
		// The prompt animates only while the element waits: when Completed, or when Active with
		// input required.
		if(textState == TextState.Completed || (textState == TextState.Active && requireInputToProgress))
		{
			lastInputPrompt += Time.deltaTime;
			if(lastInputPrompt >= inputPromptRate)
			{
				lastInputPrompt = 0;
				ToggleInputPrompt();
			}
		}
		
		if(textState == TextState.Active)
		{
			// Timing runs when input is not required, or when completeOnTimeout is set even though
			// input is required.
			if(!requireInputToProgress || completeOnTimeout)
			{
				currentTime += deltaTime;
				if(currentTime >= timeToLife)
				{
					// The callback runs before the state leaves Active, and leaving Active stops
					// this block, so each print fires it once.
					if(_onTextCompleted != null) _onTextCompleted();
					if(hideOnCompletion)
					{
						HideElement();
					}
					else
					{
						textState = TextElement.TextState.Completed;
					}
				}
			}
		}
		
		if(textState == TextState.Printing)
		{
			currentPrintTime += deltaTime;
			if(currentPrintTime >= timePerLetter)
			{
				currentPrintTime = 0;
				// The text shows only the characters before the index. For "abc", the ticks show
				// "", "a", "ab", and then CompletePrinting shows "abc". An empty string completes
				// on the first tick.
				textMesh.text = printString.Substring(0, currentPrintIndex);
				currentPrintIndex++;
				if(currentPrintIndex >= printString.Length)
				{
					CompletePrinting();
				}
			}
		}
	}
	
	public void CompletePrinting()
	{
		// Resetting currentTime here makes the lifetime count from the moment printing ends.
		textState = TextElement.TextState.Active;
		textMesh.text = printString;
		currentPrintTime = 0;
		currentTime = 0;
		currentPrintIndex = 0;
		if(playDialogueCompleteSound)
		{
			AudioManager.GetInstance().PlaySoundEffect("DIALOGUE_END");
		}
	}
	
	public void ShowElement()
	{
		textState = TextState.Inactive;
		gameObject.SetActive(true);
	}
	
	public void HideElement()
	{
		textState = TextState.Hidden;
		gameObject.SetActive(false);
	}
	
	public void PrintText(string text, bool hideOnCompletion, bool requireInputToProgress, bool completeOnInput, bool completeOnTimeout, Color dialogueColor, bool replaceNewLine, OnEventCompleted onTextCompleted)
	{
		_onTextCompleted = onTextCompleted;
		
		if(playDialogueStartSound)
		{
			AudioManager.GetInstance().PlaySoundEffect("DIALOGUE_START");
		}
		this.hideOnCompletion = hideOnCompletion;
		this.requireInputToProgress = requireInputToProgress;
		this.completeOnInput = completeOnInput;
		this.completeOnTimeout = completeOnTimeout;
		// sharedMaterial changes the material asset itself, so the color applies to every renderer
		// that uses it.
		dialogueRenderer.sharedMaterial.color = dialogueColor;
		// ShowElement reactivates a hidden object. The Inactive state it sets is overwritten by
		// Printing right after.
		if(textState == TextState.Hidden)
		{
			ShowElement();
		}
		textState = TextElement.TextState.Printing;
		textMesh.text = string.Empty;
		currentPrintTime = 0;
		currentTime = 0;
		currentPrintIndex = 0;
		
		printString = FormatPrintString(text, replaceNewLine);
	
		DisableInputPrompt();
	}
	
	/// <summary>
	/// Same as the overload above, except that newlines are always stripped and a missing
	/// dialogueRenderer is tolerated.
	/// </summary>
	public void PrintText(string text, bool hideOnCompletion, bool requireInputToProgress, bool completeOnInput, bool completeOnTimeout, Color dialogueColor, OnEventCompleted onTextCompleted)
	{
		_onTextCompleted = onTextCompleted;
		
		if(playDialogueStartSound)
		{
			AudioManager.GetInstance().PlaySoundEffect("DIALOGUE_START");
		}
		this.hideOnCompletion = hideOnCompletion;
		this.requireInputToProgress = requireInputToProgress;
		this.completeOnInput = completeOnInput;
		this.completeOnTimeout = completeOnTimeout;
		if(dialogueRenderer != null)
		{
			dialogueRenderer.sharedMaterial.color = dialogueColor;
		}
		if(textState == TextState.Hidden)
		{
			ShowElement();
		}
		textState = TextElement.TextState.Printing;
		textMesh.text = string.Empty;
		currentPrintTime = 0;
		currentTime = 0;
		currentPrintIndex = 0;
		
		printString = FormatPrintString(text, true);
		
		DisableInputPrompt();
	}
	
	void Update()
	{
		UpdateTextElement(Time.deltaTime);
	}
	
	public void HandleInput()
	{
		this.HandleInput(false);
	}
	
	public void HandleInput(bool hardComplete)
	{
		if(textState == TextState.Printing)
		{
			if(completeOnInput)
			{
				// Skipping the typing needs completeOnInput. A hard complete also sets the elapsed
				// time to full, so the next update's timeout check ends the text, provided timing
				// runs.
				CompletePrinting();
				if(hardComplete)
				{
					HardComplete();
				}
			}
		}
		else if(textState == TextState.Completed || textState == TextState.Active)
		{
			if(hardComplete)
			{
				HardComplete();
			}
			// When input is required, input ends the text directly, hiding it or setting Inactive
			// without running the callback.
			if(requireInputToProgress)
			{
				if(hideOnCompletion)
				{
					HideElement();
				}
				else
				{
					textState = TextState.Inactive;
				}
			}
		}
	}
	
	public void HardComplete()
	{
		// Only matters in Active while timing runs: the next update then reaches timeToLife at
		// once.
		currentTime = timeToLife;
	}
	
	public bool IsCompleted()
	{
		// Inactive and Hidden also count as completed, so an element that never printed reports
		// true.
		return (textState == TextState.Completed || textState == TextState.Inactive || textState == TextState.Hidden);
	}
}
