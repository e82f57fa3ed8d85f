/*
 * Scenery bound to a tile, such as a tree. On initialization it can take four slightly varied
 * colours, based either on a random grey or on the world colour beneath it. When something
 * interacts with it, it plays a random interaction animation and sound. It then digs up a buried
 * object or spawns a random pickup onto a free nearby tile, and passes the interaction on to
 * whatever is bound to the tile beyond it in the same direction.
 */
using UnityEngine;

public class SceneryObject : TileBoundObject
{
    public bool colorOnInitialize = true;
    public bool greyscaleOnInitialize = true;
    /// <summary>
    /// Amount passed to ColorUtilities.VaryColor for each of the four colours.
    /// </summary>
    public float colorVariation = 0.15f;
	public SceneryType sceneryType;

    /// <summary>
    /// IDs of the pickups that may spawn when nothing is buried; one is chosen at random.
    /// </summary>
    public int[] pickupObjectIDs;

    public bool colorRandomisation;

    public string audio_InteractionKey;

	public enum SceneryType
	{
		None,
		Scenery_Tree
	};

	public override void ReplacedObject (TileBoundObject tbo)
	{

	}

    public override void OnPerformInteractionWith(TileBoundObject targetObject, Vector2 movementDirection){}

    public override void OnInitialize()
    {
        if(colorOnInitialize)
        {
            Color c;
            if(greyscaleOnInitialize)
            {
                // One base grey is picked, then each of the four colours varies it independently,
                // so the parts differ slightly.
                c = ColorUtilities.GetRandomGreyscaleColor();

                ColorObject(new Color[] { ColorUtilities.VaryColor(c, colorVariation, colorRandomisation),
                                            ColorUtilities.VaryColor(c, colorVariation, colorRandomisation),
                                            ColorUtilities.VaryColor(c, colorVariation, colorRandomisation),
                                            ColorUtilities.VaryColor(c, colorVariation, colorRandomisation) }, true, true);
            }
            else
            {
                // Takes the world colour at the object's own world position.
                c = gameMap.GetWorldColorAt(world_x, world_y);

                ColorObject(new Color[] { ColorUtilities.VaryColor(c, colorVariation, colorRandomisation),
                                            ColorUtilities.VaryColor(c, colorVariation, colorRandomisation),
                                            ColorUtilities.VaryColor(c, colorVariation, colorRandomisation),
                                            ColorUtilities.VaryColor(c, colorVariation, colorRandomisation) }, true, true);
            }
        }
    }

    public override void OnReceiveInteractWith (TileBoundObject obj, Vector2 movementDirection)
	{
        // Without interaction animations the whole interaction is skipped, including pickups and
        // passing the interaction on.
        if(interactionAnimations.Length == 0)
        {
            return;
        }
        FaceDirection(movementDirection);
        // Random.Range with int bounds excludes the upper bound, so any index from 0 to Length - 1
        // can come up.
        string animationName = interactionAnimations[Random.Range(0, interactionAnimations.Length)];


        animationTarget.animation.Play(animationName);

        if(!string.IsNullOrEmpty(audio_InteractionKey))
        {
            AudioManager.GetInstance().PlaySoundEffect(audio_InteractionKey, true, boundTransform.position);
        }

        // The tile beyond this one in the push direction; it receives the interaction after any
        // spawn.
        int x = parentTile.x + (int)movementDirection.x;
        int y = parentTile.y + (int)movementDirection.y;

        // These locals hide the inherited world_x and world_y and hold the world coordinates of
        // the parent tile.
        int world_x;
        int world_y;
        gameMap.MapToWorldCoordinates(parentTile.x, parentTile.y, out world_x, out world_y);
        WorldNode worldNode = worldMap.GetNodeAt(world_x, world_y);
        // A buried object takes priority over the random pickups, and it is removed from the node
        // so that it spawns only once.
        if(worldNode.HasBuriedObject())
        {
            int pID = worldNode.buriedObject;

            worldNode.RemoveBuriedObject();

            SpawnObject(pID, movementDirection);
        }
        else if(pickupObjectIDs != null && pickupObjectIDs.Length > 0)
        {
            int randomIndex = Random.Range(0, pickupObjectIDs.Length);
            int pID = pickupObjectIDs[randomIndex];

            SpawnObject(pID, movementDirection);
        }

        // The neighbour receives the same movement direction, with this object as the source.
        if(gameMap.GameCoordinatesAreValid(x, y))
        {
            GameTile tile = gameMap.GetTileAt(x, y);
            if(tile == null)
            {
                return;
            }
            if(!tile.HasBoundObject())
            {
                return;
            }

            TileBoundObject tbo = tile.GetBoundObject();
            tbo.ReceiveInteractWith(this, movementDirection);
        }
	}

    protected TileBoundObject SpawnObject(int pID, Vector2 movementDirection)
    {
        // Returns null when no free tile is near; otherwise the ID is looked up, and only pickup
        // objects are placed.
        GameTile tile = gameMap.GetFreeTileNear(parentTile.x, parentTile.y, movementDirection);
        if(tile != null)
        {
            TileBoundObject tbo = WorldDictionary.GetInstance().GetObjectForID(pID);
            if(!(tbo is PickupObject))
            {
                // An object that is not a pickup is removed from the world again, and nothing is
                // placed.
                tbo.RemoveFromWorld();
                Debug.LogWarning("Object was not a pickup object when spawning from scenery.");
                return null;
            }

            PickupObject newPickup = tbo as PickupObject;

            // The pickup faces along the direction from the parent tile to the chosen tile.
            Vector2 spawnDirection = gameMap.CoordinatesToDirection(parentTile.x, parentTile.y, tile.x, tile.y);

            int world_x;
            int world_y;
            gameMap.MapToWorldCoordinates(tile.x, tile.y, out world_x, out world_y);

            // The pickup is added at the free tile's world coordinates, bound to that tile, and
            // then told that it spawned from this scenery.
            newPickup.AddToWorld(gameMap, worldMap, pID, world_x, world_y);
            gameMap.SetBoundObjectAt(tile.x, tile.y, newPickup);
            newPickup.SpawnFrom(this);
            newPickup.FaceDirection(spawnDirection);
            return tbo;
        }
        return null;
    }

    public override void OnAddToWorld()
    {
        if(animationTarget == null)
        {
        }
    }

    public override void OnColorObject(Color[] colors)
    {
    }

	public override void OnBindToTile (GameTile tile)
	{
	}
	
	public override void OnUnboundFromTile (GameTile tile) {}

	public override void OnRemoveFromWorld ()
	{
	}

	public override void OnSetPosition (Vector3 position)
	{
		boundTransform.position = position;
	}

	public override bool CanInteract ()
	{
		// Interaction is refused while any animation on the target is still playing.
		return !animationTarget.animation.isPlaying;
	}

	public override void OnUpdateObject (float deltaTime)
	{

	}

	public override void OnReplaceWith (TileBoundObject tbo)
	{
	}

	public override void OnFromSaveString(string saveString){}

	public override string OnToSaveString ()
	{
		return string.Empty;
	}
}
