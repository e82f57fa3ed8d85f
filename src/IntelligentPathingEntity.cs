/*
 * Grid-walking creature that, while idle, picks a random orthogonal step every pathDecisionTime
 * seconds and otherwise advances its current move. A move reserves the destination tile on binding
 * and frees it on unbinding; on completion the tile binding shifts to the new cell before
 * HandleMovementCompletion runs. A received star is parented to the entity; when its animation
 * ends, its particles play and OnReceiveStar recolours the entity. The star object is destroyed
 * after the particles stop, and finished interactions with the player are counted in a statistic.
 */
using UnityEngine;
using System.Collections.Generic;
using SoldaVo.TidyTileMapper.Entities;
using SoldaVo.TidyTileMapper.Utilities.Pathing;
using SoldaVo.TidyTileMapper.Utilities;

public class IntelligentPathingEntity : PathingEntity {
	#region Enums
	public enum EntityType {
		None,
		Squirrel,
		Bee,
		Frog
	}
	#endregion

	#region Public Variables
	public EntityType entityType;
	/// <summary>
	/// Seconds of idle time accumulated before the next random step; with 1.0 at 60 updates per
	/// second, a step begins about every 60 frames.
	/// </summary>
	public float pathDecisionTime = 1.0f;

    public Cinematic dialogueCinematic;
    public string stat_InteractedWithPlayer;

    // The objects this entity will spit out
    public bool canReceiveStar;
    public GameObject prefab_SpawnStar;
    #endregion

    #region Private Variables
    protected float currentDecisionTime;

    /// <summary>
    /// Star effects in progress; each packet goes from animating, to particles playing (completed),
    /// to destroyed and removed.
    /// </summary>
    private List<StarPacket> spawnedStars = new List<StarPacket>();
    #endregion

    #region PathingEntity Implementation
    public override void OnInitialize()
    {
        base.OnInitialize();
    }

    public override void ReplacedObject(TileBoundObject tbo)
    {
    }

    public override void OnReceiveInteractWith(TileBoundObject sourceObject, Vector2 movementDirection)
    {
    }

    public override void OnPerformInteractionWith(TileBoundObject targetObject, Vector2 movementDirection)
    {
    }

    public override void OnEndedInteractionWith(TileBoundObject tbo)
    {
        if (tbo is PlayerObject)
        {
            PlayerStatistics.GetInstance().IncrementValue(stat_InteractedWithPlayer, 1);
        }
    }

    /// <summary>
    /// n is the move progress, so the transform is lerped from the current tile toward the
    /// neighbour in the movement direction; n = 0.5 places it halfway. If the neighbour lies off
    /// the map, the position is left unchanged.
    /// </summary>
    public override void OnUpdateMovement(float deltaTime, float n)
    {
        int nextX, nextY;
        gameMap.DirectionToGameCoordinates(currentMovementDirection, parentTile.x, parentTile.y, out nextX, out nextY);

        Vector3 targetPosition = gameMap.DirectionToGamePosition(currentMovementDirection, parentTile.position);
        if (gameMap.GameCoordinatesAreValid(nextX, nextY))
        {
            boundTransform.position = Vector3.Lerp(parentTile.position, targetPosition, n);
        }
    }

    public override void OnFromSaveString(string saveString)
    {
    }

    public override string OnToSaveString()
    {
        return string.Empty;
    }

    public override bool CanMoveOnto(TileBoundObject tbo)
    {
        // Pickups block movement except colour orbs and stars; anything else defers to the base
        // rule.
        PickupObject pOb = tbo as PickupObject;
        if (pOb != null)
        {
            if (pOb.pickupType == PickupType.Color_Orb || pOb.pickupType == PickupType.Star)
            {
                return true;
            }
            return false;
        }

        return base.CanMoveOnto(tbo);
    }

    public virtual bool CanReceiveStar()
    {
        return canReceiveStar;
    }

    public void ReceiveStar(Vector2 facingDirection)
    {
        // Ignored when the entity refuses stars or has no star prefab configured.
        if (!CanReceiveStar() || prefab_SpawnStar == null)
        {
            return;
        }

        FaceDirection(facingDirection);
        SpawnStar();
    }

    private void SpawnStar()
    {
        GameObject go = AssetPool.Instantiate(prefab_SpawnStar);
        go.animation.Play();

        Transform starTransform = go.transform;
        starTransform.parent = boundTransform;
        starTransform.localPosition = Vector3.zero;
        starTransform.localRotation = Quaternion.identity;

        spawnedStars.Add(new StarPacket(go));
    }

    /// <summary>
    /// The tile binding is moved only when the destination cell is on the map;
    /// HandleMovementCompletion runs either way.
    /// </summary>
    public override void OnCompleteMovement()
    {
        int nextX, nextY;
        gameMap.DirectionToGameCoordinates(currentMovementDirection, parentTile.x, parentTile.y, out nextX, out nextY);

        // Free up out current tile
        if (gameMap.GameCoordinatesAreValid(nextX, nextY))
        {
            gameMap.SetBoundObjectAt(parentTile.x, parentTile.y, null);
            gameMap.SetBoundObjectAt(nextX, nextY, this);
        }

        HandleMovementCompletion();
    }

    public virtual void HandleMovementCompletion()
    {
    }

    /// <summary>
    /// Outside position updates are ignored mid-move so they do not fight the lerp in
    /// OnUpdateMovement.
    /// </summary>
    public override void OnSetPosition(Vector3 position)
    {
        if (!IsMoving())
        {
            boundTransform.position = position;
        }
    }

    /// <summary>
    /// Releases the tile reserved in OnBindToTile, found one step ahead of the tile being left.
    /// </summary>
    public override void OnUnboundFromTile(GameTile tile)
    {
        if (IsMoving())
        {
            int nextX, nextY;
            gameMap.DirectionToGameCoordinates(currentMovementDirection, tile.x, tile.y, out nextX, out nextY);

            if (gameMap.GameCoordinatesAreValid(nextX, nextY))
            {
                GameTile nextTile = gameMap.GetTileAt(nextX, nextY);
                nextTile.FreeTile();
            }
        }
    }

    public override void OnRemoveFromWorld()
    {
    }

    public override bool CanInteract()
    {
        return true;
    }

    public override void OnUpdateObject(float deltaTime)
    {
        if (spawnedStars.Count > 0)
        {
            // Removing at i and stepping i back keeps the following packet from being skipped.
            for (int i = 0; i < spawnedStars.Count; i++)
            {
                StarPacket p = spawnedStars[i];
                if (p.completed)
                {
                    if (!p.starParticle.isPlaying)
                    {
                        AssetPool.Destroy(p.spawnedStar);
                        spawnedStars.RemoveAt(i);
                        i--;
                    }

                    continue;
                }

                // Completion requires a particle system on the star; OnReceiveStar fires once per
                // star, at this transition.
                if (!p.spawnedStar.animation.isPlaying && p.starParticle != null)
                {
                    p.starParticle.Play();
                    p.completed = true;

                    OnReceiveStar();
                }
            }
        }

        // While idle and not stopped, decision time accumulates and a new step starts when it
        // reaches pathDecisionTime; isStopped freezes the timer.
        if (!IsMoving())
        {
            if (isStopped)
            {
                return;
            }

            currentDecisionTime += deltaTime;
            if (currentDecisionTime >= pathDecisionTime)
            {
                currentDecisionTime = 0.0f;
                BeginMove(MakeMovementDecision());
            }
        }
        else
        {
            UpdateMovement(deltaTime);
        }
    }

    public virtual Vector2 MakeMovementDecision()
    {
        Vector2 nextPoint = Vector2.zero;

        // Two coin flips pick an axis, then a sign, so each of the four unit directions has a 1 in
        // 4 chance.
        if (Random.Range(0, 2) == 0)
        {
            if (Random.Range(0, 2) == 0)
            {
                nextPoint = new Vector2(1.0f, 0.0f);
            }
            else
            {
                nextPoint = new Vector2(-1.0f, 0.0f);
            }
        }
        else
        {
            if (Random.Range(0, 2) == 0)
            {
                nextPoint = new Vector2(0.0f, 1.0f);
            }
            else
            {
                nextPoint = new Vector2(0.0f, -1.0f);
            }
        }

        return nextPoint;
    }

    /// <summary>
    /// Reserves the tile one step ahead in the movement direction, computed from parentTile before
    /// the base binding runs.
    /// </summary>
    public override void OnBindToTile(GameTile tile)
    {
        if (IsMoving())
        {
            int nextX, nextY;
            gameMap.DirectionToGameCoordinates(currentMovementDirection, parentTile.x, parentTile.y, out nextX, out nextY);

            if (gameMap.GameCoordinatesAreValid(nextX, nextY))
            {
                GameTile nextTile = gameMap.GetTileAt(nextX, nextY);
                nextTile.ReserveTile();
            }
        }

        base.OnBindToTile(tile);
    }

    /// <summary>
    /// Overridable reaction to a finished star; the default paints the entity one random colour
    /// brightened by 0.25.
    /// </summary>
    public virtual void OnReceiveStar()
    {
        Color randomColor = ColorUtilities.GetRandomColor();
        randomColor = ColorUtilities.BrightenColor(randomColor, 0.25f);

        ColorObject(new Color[]{ randomColor }, true, true);
    }

    public override void OnFailedToMove(int g_x, int g_y, Vector2 movementDirection)
    {
    }
    #endregion

    #region Helper Classes
    /// <summary>
    /// Tracks one spawned star and the first particle system in its children; completed marks that
    /// the particles have started.
    /// </summary>
    public class StarPacket
    {
        public GameObject spawnedStar;
        public ParticleSystem starParticle;
        public bool completed;

        public StarPacket(GameObject spawnedStar)
        {
            this.spawnedStar = spawnedStar;
            starParticle = spawnedStar.GetComponentInChildren<ParticleSystem>();
            completed = false;
        }
    }
    #endregion

    #region TileBoundObject Implementation

    public override void OnBeginMove(Vector2 movementDirection)
    {
    }

    public override void OnReplaceWith(TileBoundObject tbo)
    {
    }
    #endregion
}
