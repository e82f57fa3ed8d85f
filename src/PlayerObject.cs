/*
 * The player's pathing entity. Each completed move updates the zone statistics, releases
 * interaction targets, fades the player's colour toward white and finishes the map movement.
 * Interacting with a neighbour counts statistics, may hand over a star from the pickup score,
 * stops the other entity and starts its dialogue cinematic, and the cinematic's completion ends
 * the interaction. currentInteractionTarget and lastInteractionTarget carry interaction state
 * across moves, and a colour pickup restarts the fade. SetBrainBind keeps the UI brain hub bound
 * to the tile in front of the player.
 */
using UnityEngine;

public class PlayerObject : PathingEntity
{
	/// <summary>
	/// Number of moves over which the colour fades from startColor toward white; once
	/// currentMovementCount reaches it, the colour stops changing.
	/// </summary>
	public int movementPerColor;
	public int currentMovementCount;
	/// <summary>
	/// Colour the fade starts from; it is set when the player is added to the world and again after
	/// each colour pickup.
	/// </summary>
	public Color startColor;

	public string stat_TreesJostled = "TreesJostled";
	public string stat_CrittersMet = "CrittersMet";
    public string stat_LeaveHome;
    public string stat_FindStar;
    public string stat_ColorPickup;

	private int centre_x;
	private int centre_y;

	public SequentialInput lyreInput;

    public bool inStartZone;
    public bool inEndZone;

	public override void OnFromSaveString(string saveString){}

	public override string OnToSaveString ()
	{
		return string.Empty;
	}

	public override void OnEndInteractionWith(TileBoundObject tbo)
	{
		base.OnEndInteractionWith(tbo);
	}

	public override void OnPerformInteractionWith (TileBoundObject targetObject, Vector2 movementDirection)
	{	
        SceneryObject scenery = targetObject as SceneryObject;
		if(scenery != null && scenery.sceneryType == SceneryObject.SceneryType.Scenery_Tree)
        {
            PlayerStatistics.GetInstance().IncrementValue(stat_TreesJostled, 1);
        }

		// Binds the hub to the tile directly in front of the player and marks it as an
		// interaction.
		SetBrainBind(movementDirection, false, true);

        if(targetObject is IntelligentPathingEntity)
		{
			IntelligentPathingEntity ipe = targetObject as IntelligentPathingEntity;

			if(ipe.entityType == IntelligentPathingEntity.EntityType.Bee || ipe.entityType == IntelligentPathingEntity.EntityType.Frog || ipe.entityType == IntelligentPathingEntity.EntityType.Squirrel)
			{
            	PlayerStatistics.GetInstance().IncrementValue(stat_CrittersMet, 1);
			}

			Cinematic cinematic = ipe.dialogueCinematic;

			// Start by checking if the last entity that we interacted with is different to the one we're now interacting with.
			if(lastInteractionTarget != null)
			{
				if(lastInteractionTarget != ipe && lastInteractionTarget is IntelligentPathingEntity)
				{
					IntelligentPathingEntity lastIPE = lastInteractionTarget as IntelligentPathingEntity;

					// Moving on to a different entity lets the previous one resume moving.
					lastIPE.Go();
				}
			}

            bool hasDialogueCinematic = cinematic != null;

			// Handle star-giving!
			bool canReceiveStar = ipe.CanReceiveStar();
			if(canReceiveStar)
			{
				// A star is given on a second interaction with the same entity, or at once when
				// the entity has no dialogue. It is only given while the star score is above zero,
				// and the score then drops by one.
				if(ipe == lastInteractionTarget || !hasDialogueCinematic)
				{
					Debug.LogWarning ("Giving him a star!");
					WorldMap.PickupScoreMappings starMappings = WorldMap.GetInstance().GetMappingForType(PickupType.Star);
					if(starMappings.GetScore() > 0)
					{
                        // The entity receives the star, passing in the opposite movement direction.
						ipe.ReceiveStar(movementDirection * -1);
						starMappings.IncrementScore(-1);
					}
				}
			}

			// Stop the entity if it is moving.
			ipe.Stop();

			// Set the last interacion target to this one.
			BeginInteractionWith(ipe);

			// Start dialogue if possible!
			if(cinematic != null)
			{
				// When the dialogue completes, the cinematic calls CompleteInteraction.
				GameController.GetInstance ().BeginCinematic (targetObject, cinematic, GameController.GamePhase.Cinematic, new OnEventCompleted(CompleteInteraction));
			}
		}
	}
	
	public void CompleteInteraction()
	{
		// The target is saved and restored around EndInteractionWith, so the player still counts
		// the entity as its current target after the dialogue; OnCompleteMovement releases it on
		// the next move.
		TileBoundObject movingObject = currentInteractionTarget;

		EndInteractionWith (currentInteractionTarget);

		currentInteractionTarget = movingObject;
	}

	public override void OnReceiveInteractWith (TileBoundObject obj, Vector2 movementDirection)
	{
	}

	public override void OnInitialize ()
	{
		base.OnInitialize ();
	}

	public override void OnBindToTile (GameTile tile)
	{
		InteractWithScenery();
        WorldNode unlockedNode = gameMap.GetNodeForGameCoord(tile.x, tile.y);
        // A buried object under the new tile is dug up only while the player carries a colour that
        // is not near grey, and the spawned pickup takes the buried ID.
        if(unlockedNode.HasBuriedObject() && !ColorUtilities.IsApproximatelyGreyscale(GetObjectColor()))
        {
            int pID = unlockedNode.buriedObject;
            unlockedNode.RemoveBuriedObject();
            gameMap.SpawnPickupObject(pID, tile.x, tile.y);
        }
	}

	public override void OnUnboundFromTile (GameTile tile)
	{
	}

	public override void OnRemoveFromWorld ()
	{
	}

	public override void OnSetPosition (Vector3 position)
	{
		// Position updates are ignored while the parent tile is in transit.
		if(parentTile != null && parentTile.IsInTransit())
		{
			return;
		}

		boundTransform.position = position;
	}

	public override void OnAddToWorld ()
	{
        lyreInput = GetComponentInChildren<SequentialInput>();

        base.OnAddToWorld ();

        // With no object colour set yet, the start colour falls back to the colourable entity's
        // first default colour.
        if(objectColor == null || objectColor.Length == 0)
        {
            startColor = colorableEntity.defaultColors[0];
        }
        else
        {
            startColor = GetObjectColor(0);
        }
	}

	public override void OnBeginMove (Vector2 movementDirection)
	{
		SetBrainBind(movementDirection, true, false);
		gameMap.BeginMovement(movementDirection, walkSpeed);
	}

	public void SetBrainBind(Vector2 movementDirection, bool inMotion, bool interaction)
	{
		int x;
		int y;
		
		// Converts the direction into the adjacent tile's coordinates; while the player is moving
		// it steps once more in the same direction, so the hub binds one tile further ahead.
		GameMap.GetInstance().DirectionToGameCoordinates(movementDirection, parentTile.x, parentTile.y, out x, out y);
		
		if(inMotion)
		{
			GameMap.GetInstance().DirectionToGameCoordinates(movementDirection, x, y, out x, out y);
		}
		
		GameTile tile = gameMap.GetTileAt(x, y);
		
		CaS_UILayout.GetInstance().BindBrainHubTo(tile, interaction);
	}
	
	public override void OnUpdateMovement (float deltaTime, float n)
	{
		gameMap.UpdateMovement(currentMovementDirection, n);
	}

	public override bool CanColorGround ()
	{
        // The player colours the ground only while its first object colour is not near grey.
        if(ColorUtilities.IsApproximatelyGreyscale(objectColor[0]))
        {
            return false;
        }
		return true;
	}

	public override void OnCompleteMovement ()
	{
		lyreInput.ClearInput();
        SetBrainBind(currentMovementDirection, false, false);
        // The map completes the move below, so the tile reached is one step on from world_x/world_y.
        int reached_x = world_x + (int)currentMovementDirection.x;
        int reached_y = world_y + (int)currentMovementDirection.y;
        inStartZone = worldMap.IsPointInStartZone(reached_x, reached_y);
        inEndZone = worldMap.IsPointInEndZone(reached_x, reached_y);

        Debug.Log(world_x + "," + world_y + " : " + inEndZone);

        // Leaving the start zone and reaching the end zone each set a statistic to 1; the values
        // are set rather than counted, so repeats add nothing.
        if(!inStartZone)
        {
            PlayerStatistics.GetInstance().SetValue(stat_LeaveHome, 1f);
        }
        if(inEndZone)
        {
            PlayerStatistics.GetInstance().SetValue(stat_FindStar, 1f);
        }

		// Both the previous target and the current target are released on every move, and the
		// current one becomes the last target.
		if(lastInteractionTarget != null)
		{
			if(lastInteractionTarget is IntelligentPathingEntity)
			{
				IntelligentPathingEntity ipe = lastInteractionTarget as IntelligentPathingEntity;
				
				ipe.Go();
			}
			
			EndInteractionWith (lastInteractionTarget);
		}

		if(currentInteractionTarget != null)
		{
			lastInteractionTarget = currentInteractionTarget;
			
			if(lastInteractionTarget is IntelligentPathingEntity)
			{
				IntelligentPathingEntity ipe = lastInteractionTarget as IntelligentPathingEntity;
				
				ipe.Go();
			}
			
			EndInteractionWith (lastInteractionTarget);
		}
		
		currentMovementCount++;
		
		// With a movementPerColor of 4, moves 1 to 3 give alphas of 0.25, 0.5 and 0.75 between
		// startColor and white; from move 4 on, the colour stays at the last blend.
		if (currentMovementCount < movementPerColor) {
			float alpha = (float)currentMovementCount / movementPerColor;
            Color worldColor = Color.Lerp (startColor, Color.white, alpha);

            ColorObject(new Color[] { worldColor }, false, true);
		}

		int g_x;
		int g_y;
		
		// The tile ahead of the parent tile is freed before the map completes the movement, and
		// the same coordinates give the object its name.
		gameMap.DirectionToGameCoordinates(currentMovementDirection, parentTile.x, parentTile.y, out g_x, out g_y);

		if(gameMap.GameCoordinatesAreValid(g_x, g_y))
		{
			GameTile tile = gameMap.GetTileAt(g_x, g_y);

			tile.FreeTile();
		}

		// Complete the movement in the parent game map.
		gameMap.CompleteMovement(currentMovementDirection);

		int worldX = 0;
		int worldY = 0;
		gameMap.MapToWorldCoordinates(g_x, g_y, out worldX, out worldY);

		// World coordinates of (12, 7), for example, name the object 12_7.
		name = "" + worldX + "_" + worldY;
	}

	public override void ReplacedObject (TileBoundObject tbo)
	{
		// Picking up a colour restarts the fade from the new object colour and counts one pickup.
		if(tbo is ColorPickup)
		{
			currentMovementCount = 0;
			startColor = GetObjectColor();
            PlayerStatistics.GetInstance().IncrementValue(stat_ColorPickup, 1);
		}
	}

	public override void OnFailedToMove (int g_x, int g_y, Vector2 movementDirection)
	{
	}

	public override bool CanInteract ()
	{
		return false;
	}

	public override void OnUpdateObject (float deltaTime)
	{
		
	}

	public bool CanMove()
	{
		return !isMoving && !IsActing();
	}

	public override void OnReplaceWith (TileBoundObject tbo)
	{
	
	}
}
