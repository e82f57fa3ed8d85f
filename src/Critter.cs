/*
 * A stalker that travels to free tiles next to random scenery and bumps the scenery beside it when
 * a path ends. It cannot color and may only step onto star and colour-orb pickups.
 */
using UnityEngine;
using PreviewLabs;

public class Critter : PlayerStalker
{
    public override void GetTargetTile(out int x, out int y)
    {
        // The result stays -1, -1 when no scenery tile, or no free tile near one, is found.
        x = -1;
        y = -1;

        GameTile tile = gameMap.GetRandomGameTile(typeof(SceneryObject));
        if(tile != null)
        {
            tile = gameMap.GetFreeTileNear(tile.x, tile.y, Vector2.zero);
            if(tile != null)
            {
                x = tile.x;
                y = tile.y;
            }
        }
        else
        {
            Debug.Log("Could not find scenery tile");
        }
        
    }

    public override void PathCompleted()
    {
        // A zero direction means there has been no move since the last bump, so another completion
        // does not repeat the interaction.
        if(currentMovementDirection == Vector2.zero)
        {
            return;
        }

        //Bump into any nearby scenery
        GameTile sceneryTile = gameMap.GetAdjacentTile(parentTile.x, parentTile.y, typeof(SceneryObject));
        if(sceneryTile != null)
        {
            Vector2 directionOfPath = MapUtilities.GetDirectionBetween(new Vector2(parentTile.x, parentTile.y), new Vector2(sceneryTile.x, sceneryTile.y));
            // Both sides act with the same critter-to-scenery direction: the scenery receives the
            // interaction, then the critter performs it.
            sceneryTile.GetBoundObject().ReceiveInteractWith(this, directionOfPath);
            PerformInteractionWith(sceneryTile.GetBoundObject(), directionOfPath);
        }

        // Cleared so the next completion bumps only after currentMovementDirection is set non-zero
        // again.
        currentMovementDirection = Vector2.zero;
    }

    public override bool CanColor()
    {
        return false;
    }

    public override bool CanMoveOnto(TileBoundObject tbo)
    {
        //Do not hit scenery, pathing entities
        if(tbo is SceneryObject || tbo is PathingEntity)
        {
            return false;
        }

        //Get stars
        PickupObject pickup = tbo as PickupObject;
        if(pickup != null)
        {
            if(pickup.pickupType == PickupType.Star || pickup.pickupType == PickupType.Color_Orb)
            {
                return true;
            }
        }

        return false;
    }

    public override void OnAddToWorld()
    {
        base.OnAddToWorld();
    }
}
