/*
 * Ends the current cinematic when the given click object is skipObject and reports the input as
 * handled; any other click returns false. It relies on the clickObject passed in rather than
 * running its own hit test.
 */
using UnityEngine;

public class SkipIntroHub : UIElement {
	
	public GameObject skipObject;
	
	public override bool OnProcessInput(Vector2 inputPosition, GameObject clickObject)
	{
		if(clickObject == skipObject)
		{
			GameController.GetInstance().EndCurrentCinematic();
			return true;
		}
		return false;
	}
}
