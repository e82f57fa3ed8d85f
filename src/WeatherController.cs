using UnityEngine;

/// <summary>
/// The weather over the board takes the colour of the ground under the player.
/// </summary>
public class WeatherController : MonoBehaviour
{
	public ParticleSystem weatherParticles;

	public void ProcessColor(Color groundColor, Transform boardTransform)
	{
		transform.position = boardTransform.position;
		weatherParticles.startColor = groundColor;
	}
}
