/*
 * Shows one announcement text with an optionally tinted background; the one-argument overload uses
 * white.
 */
using UnityEngine;

public class AnnouncementHub : UIElement {
	public TextMesh announcementText;
	public MeshRenderer backgroundRenderer;
	
	public void SetDisplay(string text)
	{
		SetDisplay(text, Color.white);
	}
	
	public void SetDisplay(string text, Color backgroundColor)
	{		
		announcementText.text = text;
		if(backgroundRenderer != null)
		{
			// Renderer.material gives this renderer its own material instance, so the tint does
			// not affect other objects.
			backgroundRenderer.material.color = backgroundColor;
		}
	}
}
