using UnityEngine;

/// <summary>
/// Base of every UI panel: a timed show/hide state machine driven by CaS_UILayout.UpdateUI. The
/// element's own GameObject is active exactly while it is visible, so a hidden panel shows no text
/// and its colliders take no clicks.
/// </summary>
public class UIElement : MonoBehaviour
{
	public enum LayoutState
	{
		Inactive,
		Appearing,
		Active,
		Disappearing
	}

	public float appearTime;
	public float disappearTime;
	public LayoutState currentState;
	protected CaS_UILayout uiLayout;
	private float stateTime;
	private float remainingLife;

	/// <summary>
	/// Called once every element has been gathered; starts the element hidden.
	/// </summary>
	public void Initialize(CaS_UILayout uiLayout)
	{
		this.uiLayout = uiLayout;
		SetState(LayoutState.Inactive);
	}

	/// <summary>
	/// Stays until hidden.
	/// </summary>
	public void Show()
	{
		Show(-1f);
	}

	public void Show(float lifeTime)
	{
		Show(lifeTime, false);
	}

	/// <summary>
	/// Showing a visible element only restarts its lifetime; a positive lifetime counts down while
	/// Active and then hides the element.
	/// </summary>
	public void Show(float lifeTime, bool immediately)
	{
		if(!uiLayout.CanShowElement(this))
		{
			return;
		}
		remainingLife = lifeTime;
		if(immediately)
		{
			if(currentState != LayoutState.Active)
			{
				SetState(LayoutState.Active);
			}
		}
		else if(currentState == LayoutState.Inactive || currentState == LayoutState.Disappearing)
		{
			SetState(LayoutState.Appearing);
		}
		OnShow(lifeTime);
	}

	public void Hide()
	{
		Hide(false);
	}

	/// <summary>
	/// Hiding an Inactive element does nothing, so OnHide never runs for an element already hidden.
	/// </summary>
	public void Hide(bool immediately)
	{
		if(currentState == LayoutState.Inactive)
		{
			return;
		}
		OnHide(immediately);
		SetState(immediately ? LayoutState.Inactive : LayoutState.Disappearing);
	}

	public bool IsVisible()
	{
		return currentState != LayoutState.Inactive;
	}

	private void SetState(LayoutState state)
	{
		OnEndState(currentState);
		currentState = state;
		stateTime = 0;
		gameObject.SetActive(state != LayoutState.Inactive);
		OnBeginState(state);
	}

	public void UpdateElement(float deltaTime)
	{
		stateTime += deltaTime;
		if(currentState == LayoutState.Appearing && stateTime >= appearTime)
		{
			SetState(LayoutState.Active);
		}
		else if(currentState == LayoutState.Active && remainingLife > 0)
		{
			remainingLife -= deltaTime;
			if(remainingLife <= 0)
			{
				Hide();
			}
		}
		else if(currentState == LayoutState.Disappearing && stateTime >= disappearTime)
		{
			SetState(LayoutState.Inactive);
		}
	}

	public virtual void OnShow(float lifeTime)
	{
	}

	public virtual void OnHide(bool immediately)
	{
	}

	public virtual void OnBeginState(LayoutState state)
	{
	}

	public virtual void OnEndState(LayoutState state)
	{
	}

	public bool ProcessInput(Vector2 inputPosition, GameObject clickObject)
	{
		if(!IsVisible())
		{
			return false;
		}
		return OnProcessInput(inputPosition, clickObject);
	}

	public virtual bool OnProcessInput(Vector2 inputPosition, GameObject clickObject)
	{
		return false;
	}

	public virtual void HandleInput(Vector2 inputPosition)
	{
	}

	public void HandleSpecialInput(CaS_UILayout.SpecialInput input)
	{
		if(IsVisible())
		{
			OnHandleSpecialInput(input);
		}
	}

	public virtual void OnHandleSpecialInput(CaS_UILayout.SpecialInput input)
	{
	}

	/// <summary>
	/// The object whose collider the camera's ray through the screen point hits first, or null.
	/// </summary>
	public static GameObject GetClickObject(Camera camera, Vector2 screenPosition)
	{
		RaycastHit hit;
		if(Physics.Raycast(camera.ScreenPointToRay(new Vector3(screenPosition.x, screenPosition.y, 0)), out hit))
		{
			return hit.collider.gameObject;
		}
		return null;
	}
}
