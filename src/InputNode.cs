using UnityEngine;

/// <summary>
/// One note tapped into the lyre: tinted with its colour, held at its bind until the input ends.
/// </summary>
public class InputNode : MonoBehaviour
{
	public void SetColor(Color color)
	{
		GetComponent<Renderer>().material.color = color;
	}

	public void BindTo(Transform bind)
	{
		transform.parent = bind;
		transform.localPosition = Vector3.zero;
	}

	public void CompleteInput()
	{
		Destroy(gameObject);
	}
}
