/*
 * Base for entities that walk from tile to tile under a Brain. BeginMove checks the neighbouring
 * tile, reserves it and starts a movement animation. UpdateMovement, fed elapsed time, advances a
 * walk timer toward walkSpeed and calls CompleteMovement at the end of the step. Completion colors
 * the ground around the tile, reports counts to the brain and restarts a stopped entity it last
 * interacted with. A blocked move turns into an interaction with the object in the way, and
 * subclasses supply the movement hooks.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class PathingEntity : TileBoundObject {

	/// <summary>
	/// Seconds per one-tile step; both the walk timer and the animation speed (1/walkSpeed) are
	/// measured against it.
	/// </summary>
	public float walkSpeed;
	protected float currentWalkTime;
	protected Vector2 currentMovementDirection;
	public bool isMoving;
	public bool greyscale = false;
	
	public string[] movementAnimations;

	public bool isStopped = false;

	public TileBoundObject currentInteractionTarget;
	public TileBoundObject lastInteractionTarget;

	public Brain brain;
	
	public string audio_MovementCompleteKey;
	
	/// <summary>
	/// Radius passed to gameMap.SetColorAt when a step completes.
	/// </summary>
	public int colorRadius = 2;

	public override void BindBrain(BrainHub brainHub) {
		brain.BindToHub(this, brainHub);
	}

	public void BeginInteractionWith(TileBoundObject tbo) {
		this.currentInteractionTarget = tbo;
		OnBeginInteractionWith(tbo);
	}

	public virtual void OnBeginInteractionWith(TileBoundObject tbo) {}

	/// <summary>
	/// Notifies the target first, then the subclass hook, then moves the current target into
	/// lastInteractionTarget so CompleteMovement can restart it if it was stopped.
	/// </summary>
	public void EndInteractionWith(TileBoundObject tbo) {
		if (tbo != null) {
			tbo.OnEndedInteractionWith(this);
		}

		OnEndInteractionWith(tbo);
		this.lastInteractionTarget = this.currentInteractionTarget;
		this.currentInteractionTarget = null;
	}

	public virtual void OnEndInteractionWith(TileBoundObject tbo) {}

	public void Stop() {
		StopMovementAnimation();
		this.isStopped = true;
	}

	/// <summary>
	/// Resumes the animation at speed 1/(remaining walk time) so it finishes as the step ends, e.g.
	/// walkSpeed 0.5 with 0.3 elapsed gives speed 5.
	/// </summary>
	public void Go() {
		if (!string.IsNullOrEmpty(this.currentAnimation)) {
			animationTarget.animation[this.currentAnimation].normalizedSpeed = 1f / (this.walkSpeed - this.currentWalkTime);
			animationTarget.animation.Play(this.currentAnimation);
		}
		this.isStopped = false;
	}
	
	public override void OnCleanObject() {
		base.OnCleanObject();
		currentWalkTime = 0;
		currentMovementDirection = new Vector2(0, 0);
		isMoving = false;
	}
	
	/// <summary>
	/// Default colors from a ColorableEntity take priority and skip randomising; otherwise a random
	/// color, grey when greyscale is set, is applied.
	/// </summary>
	public override void OnInitialize() {
		if (colorableEntity == null) {
			colorableEntity = GetComponent<ColorableEntity>();	
		}
		
		if (colorableEntity != null && colorableEntity.colorByDefault) {
			objectColor = colorableEntity.defaultColors;
			
			if (groundLight != null) {
				groundLight.SetColor(colorableEntity.defaultColors[0]);
			}
			
			return;
		}
		
		Color randColor;
		if (greyscale) {
			randColor = ColorUtilities.GetRandomGreyscaleColor();
		} else {
			randColor = ColorUtilities.GetRandomColor();
		}
		
		ColorObject(new Color[] { randColor }, true, true);
	}
	
	public override void PerformInteractionWith(TileBoundObject targetObject, Vector2 movementDirection) {
		FaceDirection(movementDirection);
		
		// Interactions with pickups play no interaction animation and are not counted by the
		// brain.
		if (!(targetObject is PickupObject)) {
			if (this.interactionAnimations.Length > 0 && animationTarget != null) {
				animationTarget.animation.Play(GetInteractionAnimation());
			}
			
			brain.IncrementInteractions();
		}
		
		base.PerformInteractionWith(targetObject, movementDirection);
	}

	public override void OnAddToWorld() {}

	/// <summary>
	/// Direction and isMoving are set before reserving and animating, so OnBeginMove runs last with
	/// the step state already in place.
	/// </summary>
	public void BeginMove(Vector2 movementDirection) {
		// No new step while acting, nor for a zero direction (a walker with no move this turn).
		if (IsActing() || movementDirection == Vector2.zero) {
			return;
		}
		
		// Converts the direction into the neighbouring grid coordinates from the current tile.
		int g_x, g_y;
		gameMap.DirectionToGameCoordinates(movementDirection, this.parentTile.x, this.parentTile.y, out g_x, out g_y);
		
		if (!gameMap.CanMoveTo(g_x, g_y, this)) {
			FailedToMove(g_x, g_y, movementDirection);
			return;
		}

		this.currentMovementDirection = movementDirection;
		this.isMoving = true;

		this.ReserveTileAt(g_x, g_y);
		SetMovementDirection(movementDirection, this.walkSpeed);

		OnBeginMove(movementDirection);
	}

	private void ReserveTileAt(int g_x, int g_y) {
		if (gameMap.GameCoordinatesAreValid(g_x, g_y)) {
			GameTile tileToReserve = gameMap.GetTileAt(g_x, g_y);
			tileToReserve.ReserveTile();
		}
	}

	/// <summary>
	/// A blocked step becomes an interaction: if the blocking tile's active object can interact, it
	/// receives the interaction first and then this entity performs it.
	/// </summary>
	public void FailedToMove(int g_x, int g_y, Vector2 movementDirection) {
		OnFailedToMove(g_x, g_y, movementDirection);

		if (gameMap.GameCoordinatesAreValid(g_x, g_y)) {
			GameTile tile = gameMap.GetTileAt(g_x, g_y);
			if (tile.HasActiveObject()) {
				TileBoundObject objectAtLocation = tile.GetActiveObject();
				if (objectAtLocation.CanInteract()) {
					objectAtLocation.ReceiveInteractWith(this, movementDirection);
					PerformInteractionWith(objectAtLocation, movementDirection);
				}
			}
		}
	}
	
	/// <summary>
	/// Rejects invalid coordinates, missing tiles and occupied tiles; BeginMove checks through
	/// gameMap.CanMoveTo rather than this method.
	/// </summary>
	public bool CanMoveTo(int g_x, int g_y) {
		if (!gameMap.GameCoordinatesAreValid(g_x, g_y)) {
			return false;
		}

		GameTile checkTile = gameMap.GetTileAt(g_x, g_y);
		
		if (checkTile == null) {
			Debug.LogWarning("No tile found at: " + g_x + "," + g_y);
			return false;
		}
		
		if (checkTile.IsOccupied()) {
			return false;
		}
		
		return true;
	}

	public bool IsMoving () {
		return this.isMoving;
	}

	/// <summary>
	/// While stopped, the timer holds but the hook still runs with the frozen alpha. Alpha is
	/// elapsed time over walkSpeed clamped to 1, so walkSpeed 0.5 with 0.6 elapsed gives 1 and
	/// completes the step in the same call.
	/// </summary>
	public void UpdateMovement(float deltaTime) {
		// Check if we are stopped.
		if (this.isStopped) {
			// We can't get a beat here...
		} else {
			this.currentWalkTime += deltaTime;
		}
		
		float moveAlpha = this.currentWalkTime / this.walkSpeed;
		
		if (moveAlpha >= 1f) {
			moveAlpha = 1f;
		}
		
		OnUpdateMovement(deltaTime, moveAlpha);
		
		if (moveAlpha >= 1f) {
			CompleteMovement();
		}
	}

	/// <summary>
	/// The step state is reset before the subclass hook runs.
	/// </summary>
	public void CompleteMovement() {
		this.isMoving = false;
		this.currentWalkTime = 0f;

		StopMovementAnimation();

		OnCompleteMovement();
		
		if (!string.IsNullOrEmpty(audio_MovementCompleteKey)) {
			AudioManager.GetInstance().PlaySoundEffect(audio_MovementCompleteKey, true, boundTransform.position);
		}
		
		// Colors the ground around parentTile with the first object color within colorRadius, and
		// credits the brain with the square count that SetColorAt returns.
		if (this.CanColorGround() && objectColor != null && objectColor.Length > 0) {
			int coloredSquares = gameMap.SetColorAt(objectColor[0], this.parentTile.x, this.parentTile.y, colorRadius, true);
			this.brain.IncrementSquaresColored(coloredSquares);
		}
		
		// Restarts an intelligent entity that was stopped during the last interaction, then clears
		// the reference so it is checked only once.
		if (this.lastInteractionTarget is IntelligentPathingEntity) {
			IntelligentPathingEntity interactionEntity = (IntelligentPathingEntity)this.lastInteractionTarget;
			if (interactionEntity.isStopped) {
				interactionEntity.Go();
			}
		}
		this.lastInteractionTarget = null;
	}

	/// <summary>
	/// Non-player entities pass the replaced object to their brain; the cast yields null when it is
	/// not a PickupObject.
	/// </summary>
	public override void OnDidReplaceObject(TileBoundObject tbo) {
		if (!(this is PlayerObject)) {
			this.brain.ProcessPickup((tbo as PickupObject));
		}
	}
	
	public virtual bool CanColorGround() {
		return true;
	}

	public void SetMovementDirection(Vector2 direction, float movementSpeed) {

		FaceDirection(direction);
		
		
		if (this.movementAnimations.Length == 0) {
			return;
		}
		
		// Picks a random movement clip and scales its speed so one cycle spans movementSpeed
		// seconds, e.g. 0.5 gives speed 2.
		this.currentAnimation = this.movementAnimations[Random.Range(0, movementAnimations.Length)];
		
		animationTarget.animation[this.currentAnimation].normalizedSpeed = 1f / movementSpeed;
		animationTarget.animation.Play(this.currentAnimation);
	}

	/// <summary>
	/// Jumps the current clip to its last frame and samples it before stopping, so the end-of-step
	/// pose is what remains.
	/// </summary>
	public void StopMovementAnimation() {
		if (movementAnimations.Length == 0) {
			return;
		}
		
		if (!string.IsNullOrEmpty(this.currentAnimation)) {
			this.animationTarget.animation[this.currentAnimation].normalizedTime = 1f;
			this.animationTarget.animation.Sample();
		}
		
		this.animationTarget.animation.Stop();
	}

	/// <summary>
	/// Binding resets plants on the new tile, frees the tile and snaps the position to it.
	/// </summary>
	public override void OnBindToTile(GameTile tile) {
		InteractWithScenery();
		tile.FreeTile();
		SetPosition(tile.position);
	}

	public void InteractWithScenery() {
		if (this.parentTile.HasScenery(typeof(Plant))) {
			List<TileBoundObject> scenery = this.parentTile.GetAllScenery();
			for (int index = 0; index < scenery.Count; index++) {
				Plant checkPlant = scenery[index] as Plant;
				if (checkPlant != null) {
					checkPlant.ResetPlant();
				}
			}
		}
	}
	
	public abstract void OnFailedToMove(int g_x, int g_y, Vector2 movementDirection);
	public abstract void OnBeginMove(Vector2 movementDirection);
	public abstract void OnUpdateMovement(float deltaTime, float n);
	public abstract void OnCompleteMovement();
}
