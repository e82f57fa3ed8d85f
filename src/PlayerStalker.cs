/*
 * Creature that walks to random map tiles along computed paths instead of wandering step by step.
 * When its queued steps run out, it calls PathCompleted, picks a target tile, finds a path and
 * converts it into per-step direction vectors. After each completed move it starts the next step
 * at once. While greyscale it accepts stars, and after starCountToColor stars it takes a random
 * colour, which also changes its recipient name.
 */
using UnityEngine;
using System.Collections.Generic;
using SoldaVo.TidyTileMapper.Entities;
using SoldaVo.TidyTileMapper.Utilities;
using SoldaVo.TidyTileMapper.Utilities.Pathing;

public class PlayerStalker : IntelligentPathingEntity
{
    #region Private Variables
    private int starCount;
    #endregion

    #region Public Variables
    public int starCountToColor = 10;
    public string greyName = "Stalker";
    public string colorName = "ColorStalker";
    public string stat_Inspired;

    /// <summary>
    /// Queue of step vectors still to walk; cleared when a move fails, so the next decision
    /// repaths.
    /// </summary>
    public List<Vector2> movementPath = new List<Vector2>();
    #endregion

    #region IntelligentPathingEntity Implementation

    public override void OnPerformInteractionWith(TileBoundObject targetObject, Vector2 movementDirection)
    {
    }

    public override void OnReceiveInteractWith(TileBoundObject obj, Vector2 movementDirection)
    {
    }

    public override void OnReceiveStar()
    {
        starCount++;
        // With starCountToColor 10, the tenth star colours the stalker and counts one inspiration.
        // A non-greyscale result then stops further stars, since CanReceiveStar needs greyscale.
        if (starCount >= starCountToColor)
        {
            Debug.LogWarning("Inspired stalker!");
            Color randomColor = ColorUtilities.GetRandomColor();
            ColorObject(new Color[] { randomColor }, true, false);
            PlayerStatistics.GetInstance().IncrementValue(stat_Inspired, 1);
        }
    }
    #endregion

    #region IntelligentPathingEntity Implementation

    public override bool CanReceiveStar()
    {
        if (ColorUtilities.IsGreyscale(GetObjectColor()))
        {
            return true;
        }

        return false;
    }

    public override Vector2 MakeMovementDecision()
    {
        if (movementPath == null || movementPath.Count == 0)
        {
            PathCompleted();
            movementPath = Repath();
        }

        // Repath can return null or an empty list when the target is unreachable or no path
        // exists; a zero step is returned then.
        if (movementPath == null || movementPath.Count == 0)
        {
            return Vector2.zero;
        }

        Vector2 path = movementPath[0];
        movementPath.RemoveAt(0);
        return path;
    }
    #endregion

    #region TileBoundObject Implementation
    public override string GetRecipientName()
    {
        if (ColorUtilities.IsGreyscale(GetObjectColor()))
        {
            return greyName;
        }

        return colorName;
    }

    public virtual void PathCompleted()
    {
    }

    public override void HandleMovementCompletion()
    {
        // Chains the next step straight after each move, without waiting for the idle decision
        // timer.
        BeginMove(MakeMovementDecision());
    }

    public override void OnFailedToMove(int g_x, int g_y, Vector2 movementDirection)
    {
        if (movementPath == null)
        {
            return;
        }

        movementPath.Clear();
    }

    /// <summary>
    /// Accepts only star pickups and tiles holding no pathing entity or scenery; an empty tile
    /// (null) is enterable.
    /// </summary>
    public override bool CanMoveOnto(TileBoundObject tbo)
    {
        PickupObject pOb = tbo as PickupObject;
        if (pOb != null)
        {
            if (pOb.pickupType == PickupType.Star)
            {
                return true;
            }

            return false;
        }

        if (tbo is PathingEntity)
        {
            return false;
        }

        if (tbo is SceneryObject)
        {
            return false;
        }

        return true;
    }

    public override void OnBeginMove(Vector2 movementDirection)
    {
    }
    #endregion

    protected List<Vector2> Repath()
    {
        int self_GameX = parentTile.x;
        int self_GameY = parentTile.y;

        int target_GameX;
        int target_GameY;
        GetTargetTile(out target_GameX, out target_GameY);

        // An unreachable target returns null, which MakeMovementDecision turns into a zero step.
        if (!gameMap.CanMoveTo(target_GameX, target_GameY, this))
        {
            return null;
        }

        List<PathNode> path = Pathfinding.GetPath(self_GameX, self_GameY, target_GameX, target_GameY, gameMap, 0, false, false, 0, 0);
        List<Vector2> movements = new List<Vector2>();
        if (path != null && path.Count > 0)
        {
            for (int i = 0; i < path.Count; i++)
            {
                movements.Add(new Vector2(path[i].x, path[i].y));
            }

            // The target itself is appended after the path nodes.
            movements.Add(new Vector2(target_GameX, target_GameY));
        }

        return PathToMovement(movements);
    }

    public virtual void GetTargetTile(out int x, out int y)
    {
        gameMap.GetRandomGameTile(out x, out y);
    }

    /// <summary>
    /// Turns absolute grid points into relative steps: the first relative to the current tile, each
    /// later one relative to the previous point. From (2,3), the points (3,3),(3,4) give
    /// (1,0),(0,1).
    /// </summary>
    private List<Vector2> PathToMovement(List<Vector2> path)
    {
        List<Vector2> movements = new List<Vector2>();
        for (int i = 0; i < path.Count; i++)
        {
            Vector2 target = path[i];
            Vector2 movement = Vector2.zero;

            if (i > 0)
            {
                movement.x = target.x - path[i - 1].x;
                movement.y = target.y - path[i - 1].y;
            }
            else
            {
                movement.x = target.x - parentTile.x;
                movement.y = target.y - parentTile.y;
            }

            movements.Add(movement);
        }

        return movements;
    }
}
