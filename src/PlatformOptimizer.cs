using UnityEngine;

/// <summary>
/// Holds the scene's quality level, read by the quality objects and the ground lights.
/// </summary>
public class PlatformOptimizer : MonoBehaviour
{
	public enum QualityLevel
	{
		Low,
		High
	}

	static PlatformOptimizer instance = null;

	public QualityLevel qualityLevel;

	public static PlatformOptimizer GetInstance()
	{
		if (instance == null)
		{
			instance = FindObjectOfType(typeof(PlatformOptimizer)) as PlatformOptimizer;
		}
		return instance;
	}

	public static void ClearInstance()
	{
		instance = null;
	}

	public static QualityLevel GetCurrentQualityLevel()
	{
		return GetInstance().qualityLevel;
	}

	/// <summary>
	/// Tells every quality object already in the scene of the level; objects made later read it
	/// through InitializeToQuality.
	/// </summary>
	public void InitializeQualityLevel()
	{
		VariableQualityObject[] qualityObjects = FindObjectsOfType(typeof(VariableQualityObject)) as VariableQualityObject[];
		for (int i = 0; i < qualityObjects.Length; i++)
		{
			qualityObjects[i].OnQualityLevelChanged(qualityLevel);
		}
	}
}
