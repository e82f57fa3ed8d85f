/*
 * Contract for any object that supplies a recipient name as a string.
 */
using UnityEngine;
	
	public interface IDialogueRecipient
	{
		string GetRecipientName ();
	}
