/*
 * A floating label shows an object's name and, optionally, its counters. It is placed at a tile's
 * bind point and turned toward the camera. InitializeHub hides it, records the tile and hands
 * itself to the bound object through BindBrain. The InitializeHubToObject overloads reactivate and
 * fill it: the one-argument form shows only the name, and the six-argument form shows every stat
 * tag. UpdatePosition keeps it on the tile's bind point, and Unbind passes the release back to the
 * tile.
 */
using UnityEngine;

public class BrainHub : MonoBehaviour
{
	public TextMesh targetName;

	public GameObject tag_Emotion;
	public TextMesh currentEmotion;

	public GameObject tag_Stars;
	public TextMesh starCount;
	public GameObject tag_Colors;
	public TextMesh colorCount;
	public GameObject tag_Squares;
	public TextMesh squareCount;
    public GameObject tag_Interactions;
    public TextMesh interactionCount;

    /// <summary>
    /// Set only by InitializeHub; while it is null, UpdatePosition and Unbind do nothing.
    /// </summary>
    GameTile currentBind;
	TileBoundObject boundObject;
	Transform boundTransform;

	public void Unbind()
	{
		if (currentBind != null)
			currentBind.UnbindBrainHub();
	}

	public void InitializeHub(GameTile tile, TileBoundObject boundObject, bool includeEntities)
	{
		boundTransform = transform;
		// Hiding first keeps the hub invisible until an InitializeHubToObject call fills it.
		Hide();

		currentBind = tile;

		boundTransform.position = currentBind.brainBindTransform.position;
		// Negating the camera's forward vector makes the label face the camera.
		boundTransform.forward = GameMap.GetInstance().gameCamera.transform.forward * -1f;

		// With entities excluded, a PathingEntity gets no brain and the hub stays hidden at the
		// tile.
		if (!includeEntities && boundObject is PathingEntity)
		{
			Hide();
			return;
		}
	
		boundObject.BindBrain(this);
	}

	public void InitializeHubToObject(string targetName)
	{
        gameObject.SetActive(true);
        Debug.LogWarning("Initialing brain to raw object: " + targetName);
		HideAllTags();
		this.targetName.text = targetName;
	}

	public void UpdatePosition()
	{
		if (currentBind == null || currentBind.brainBindTransform == null)
			return;

		boundTransform.position = currentBind.brainBindTransform.position;
	}

	void HideAllTags()
	{
		tag_Colors.SetActive(false);
		colorCount.gameObject.SetActive(false);
		tag_Stars.SetActive(false);
		starCount.gameObject.SetActive(false);
		tag_Emotion.SetActive(false);
		currentEmotion.gameObject.SetActive(false);
		tag_Squares.SetActive(false);
		squareCount.gameObject.SetActive(false);
        tag_Interactions.SetActive(false);
        interactionCount.gameObject.SetActive(false);
    }

	void ShowAllTags()
	{
		tag_Colors.SetActive(true);
		colorCount.gameObject.SetActive(true);

		tag_Stars.SetActive(true);
		starCount.gameObject.SetActive(true);

		tag_Emotion.SetActive(true);
		currentEmotion.gameObject.SetActive(true);

		tag_Squares.SetActive(true);
		squareCount.gameObject.SetActive(true);

        tag_Interactions.SetActive(true);
        interactionCount.gameObject.SetActive(true);
    }

	public void Hide()
	{
		gameObject.SetActive(false);
		HideAllTags();
	}

	/// <summary>
	/// Reactivates the hub, which Hide deactivated, before filling the texts.
	/// </summary>
	public void InitializeHubToObject(string targetName, string currentEmotion, int starCount, int colorCount, int squareCount, int interactionCount)
	{
        gameObject.SetActive(true);
        Debug.LogWarning("Initialing brain to object: " + targetName);
		ShowAllTags();
		this.targetName.text = targetName;

		this.currentEmotion.text = currentEmotion;
		this.starCount.text = starCount.ToString();
		this.colorCount.text = colorCount.ToString();
		this.squareCount.text = squareCount.ToString();
        this.interactionCount.text = interactionCount.ToString();

    }
}
