using UnityEngine;

/// <summary>
/// Base of the objects whose form depends on the quality level.
/// </summary>
public abstract class VariableQualityObject : MonoBehaviour
{
	protected void InitializeToQuality()
	{
		OnInitializeToQuality(PlatformOptimizer.GetCurrentQualityLevel());
	}

	public virtual void OnInitializeToQuality(PlatformOptimizer.QualityLevel qualityLevel)
	{
	}

	public virtual void OnQualityLevelChanged(PlatformOptimizer.QualityLevel qualityLevel)
	{
	}
}
