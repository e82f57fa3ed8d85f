/*
 * Shows a ground light in one of two forms, picked from PlatformOptimizer's quality level on each
 * call: a real Light at High and a colored mesh at any other level.
 */
using UnityEngine;

public class GroundLight : MonoBehaviour {

	public Light light_GroundLight;
	public MeshRenderer object_GroundLight;
	
	/// <summary>
	/// Recolors without switching anything on. At High quality only the Light changes, so the mesh
	/// keeps its old color.
	/// </summary>
	public void SetColor(Color c) {
		PlatformOptimizer.QualityLevel pql = PlatformOptimizer.GetCurrentQualityLevel();
		if (pql == PlatformOptimizer.QualityLevel.High) {
			if (light_GroundLight != null) {
				light_GroundLight.color = c;
			}
		} else {
			if (object_GroundLight != null) {
				object_GroundLight.material.color = c;
			}
		}
	}
	
	public void EnableLight(Color c) {
		PlatformOptimizer.QualityLevel pql = PlatformOptimizer.GetCurrentQualityLevel();
		
		// Make sure we only allow one type
			//light or object light
		
		DisableLight();

		// DisableLight has just turned off both forms, so only the form that matches the current
		// quality ends up on.
		if (pql == PlatformOptimizer.QualityLevel.High) {
			if (light_GroundLight != null) {
				light_GroundLight.color = c;
				light_GroundLight.enabled = true;
			}
		} else {
			if (object_GroundLight != null) {
				object_GroundLight.gameObject.SetActive(true);
				object_GroundLight.material.color = c;
			}
		}
	}
	
	public void DisableLight() {
		if (light_GroundLight != null) {
			light_GroundLight.enabled = false;
		}
		
		if (object_GroundLight != null) {
			object_GroundLight.gameObject.SetActive(false);
		}
	}
	
}
