/*
 * A UIElement with a lazily found singleton and an ISaveable implementation that saves nothing.
 * GetInstance searches the scene, caches the result until ClearInstance, and warns when no
 * instance exists. The save key is "_MT", ToSaveString returns an empty string, and FromSaveString
 * reads nothing.
 */
using UnityEngine;

public class MapTextureHub : UIElement, ISaveable {
	
	private Texture2D mapTexture;
	private static MapTextureHub instance = null;
	
	public void Initialize()
	{
		
	}
	
	public static void ClearInstance()
	{
		instance = null;
	}
	
	public static MapTextureHub GetInstance()
	{
		// While nothing is found, every call repeats the scene search.
		if(instance == null) 
		{
			instance = FindObjectOfType(typeof(MapTextureHub)) as MapTextureHub; 
		}
		
		if(instance == null)
		{
			Debug.LogWarning("No map texture instance found!");
		}
		return instance;
	}
	
	public string GetKey()
	{
		return "_MT";
	}
	
	public void FromSaveString(string saveString)
	{
		
	}
	
	public string ToSaveString()
	{
		return "";
	}
	
	public bool IsSaveable()
	{
		return true;
	}
	
}
