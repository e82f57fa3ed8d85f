/*
 * Shows animationTarget only while a named clip plays, hiding it on Awake and in EndAnimation.
 */
using UnityEngine;

public class PlayAnimation : MonoBehaviour {
	
	public GameObject animationTarget;
	
	private string animationName;
	
	public void Play(string animationName) {
		animationTarget.SetActive(true);
		this.animationName = animationName;
		animationTarget.animation.Play(animationName);
	}
	
	public void DeactivateObject() {
		animationTarget.SetActive(false);
	}
	
	private void Awake() {
		animationTarget.SetActive(false);
	}
	
	public void EndAnimation(){
		// Samples the last clip given to Play at its end, so the end pose holds before the object
		// is hidden.
		animationTarget.animation[animationName].normalizedTime = 1;
		animationTarget.animation.Sample();
		animationTarget.animation.Stop();
		
		this.DeactivateObject();
	}
}
