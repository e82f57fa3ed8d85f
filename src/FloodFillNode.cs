/*
 * Base class for nodes that flood a colour across neighbouring tiles. InitializeFloodFillNode
 * records the flood colour and root, then takes one of two paths: it binds to an object already on
 * the tile, spawning a particle and colouring that object, or it sets up the appearance animation.
 * OnUpdateObject then watches the animations or the particle and calls the subclass phase hooks.
 * Spread colours the tile and adds a node with the same object ID to each eligible neighbour
 * within maxFillRadius of the root, and each new node repeats the cycle. Subclasses decide which
 * colours can be filled and which fill colours to use.
 */
using UnityEngine;
using SoldaVo.TidyTileMapper.Utilities.Pathing;
using SoldaVo.TidyTileMapper.Utilities;

public abstract class FloodFillNode : TileBoundObject 
{
	/// <summary>
	/// The ground colour the fill follows; in the subclasses shown, a neighbour must be
	/// approximately this colour, within floodSensitivity, to be spread to.
	/// </summary>
	public Color floodColor;
	/// <summary>
	/// Stays false until the first fill phase has run; OnUpdateObject uses it to tell the two
	/// animation phases apart.
	/// </summary>
	public bool hasClearedTile;
	/// <summary>
	/// Random spread of the appearance speed: with a variance of 0.2 and an animationSpeed of 1,
	/// appearanceSpeed falls between 0.8 and 1.2.
	/// </summary>
	public float animationVariance;

	public float appearanceSpeed;
	public float animationSpeed;

	public float floodSensitivity;
	public bool removeGrassOnFill = true;
    /// <summary>
    /// Largest distance from worldRoot, as measured by the world map in world coordinates, at which
    /// Spread still adds nodes.
    /// </summary>
    public float maxFillRadius = 5;

    protected Color gameColor;

	public GameObject prefab_particleSystem;
	protected ParticleSystem entityParticle;
	/// <summary>
	/// Set when the node sits on a tile with scenery bound; the update loop then waits on the
	/// particle's object instead of on animations.
	/// </summary>
	protected bool coloringEntity;

    /// <summary>
    /// World position where the flood began. It is passed unchanged to every node spread from here,
    /// so each radius check is made against the same point.
    /// </summary>
    protected Vector2 worldRoot;

    public float chanceToDie;

    public abstract void OnSpawnParticle();

    protected FloodFillNode() { }

    protected void SpawnParticle()
    {
        // The particle comes from the asset pool and is placed at the node's position. It is
        // stored so that OnUpdateObject can watch whether its object is still active, and
        // subclasses tint it in OnSpawnParticle.
        ParticleSystem ps = SoldaVo.TidyTileMapper.Utilities.AssetPool.Instantiate(prefab_particleSystem).GetComponent<ParticleSystem>();

		ps.transform.position = boundTransform.position;

		ps.Play ();

		entityParticle = ps;
		OnSpawnParticle ();
    }

    protected void DeleteScenery()
    {
        if(removeGrassOnFill)
        {
            parentTile.RemoveScenery(typeof(Plant));
        }
        // Removes the flood node scenery from this node's own tile.
        parentTile.RemoveScenery(typeof(FloodFillNode));
    }

	public abstract bool CanFillTile(Color gameColor);
	public abstract void OnInitializeNode();
	public abstract void CompleteFirstFillPhase ();
	public abstract void CompleteSecondFillPhase ();
	public abstract Color[] GetFillColors();
	public abstract Color GetFillColor();

	public abstract void PreInitializeSpreadNode(FloodFillNode node);
	public abstract bool CanSpreadTo(GameTile tile, Color c);	

	public bool IsTileBeingFilled(GameTile tile)
	{
		return tile.HasScenery(typeof(FloodFillNode));
	}
	
	public void InitializeFloodFillNode(Color floodColor)
	{
		// Without an explicit root, the node's own world position becomes the root, so the radius
		// is measured from here.
		InitializeFloodFillNode(floodColor, new Vector2(world_x, world_y));
	}

    public void InitializeFloodFillNode(Color floodColor, Vector2 worldRoot)
    {
        this.worldRoot = worldRoot;
        // The ground colour is sampled first so that CanFillTile can judge it.
        gameColor = gameMap.GetGameColorAt(game_x, game_y);
        this.floodColor = floodColor;
        // On a tile it cannot fill, the node removes itself at once and leaves the grass.
        if (!CanFillTile(gameColor))
        {
            parentTile.RemoveScenery(typeof(FloodFillNode));
            return;
        }

        OnInitializeNode();

        TileBoundObject bindObject = parentTile.GetBoundObject();
        string animationName = GetAppearanceAnimation();

        // A bound object on the tile changes the path. Scenery is coloured and then waited on
        // through the particle, while other objects are coloured and the flood spreads past them
        // at once. In both cases the appearance animation set up below is skipped.
        if (bindObject != null)
        {
			SpawnParticle();

            if (bindObject is SceneryObject)
            {
                SceneryObject sceneryObject = bindObject as SceneryObject;

                if (removeGrassOnFill)
                {
                    parentTile.RemoveScenery(typeof(Plant));
                }

                ColorTile();

                if (sceneryObject != null)
                {
                    sceneryObject.ColorObject(GetFillColors(), true, true);
                }

				coloringEntity = true;

                // The node's own visual is hidden while it colours the scenery, and the particle
                // shows instead.
                animationTarget.SetActive(false);
            }
            else
            {
                // Pathing entities other than the player are recoloured with the fill; the player
                // keeps its own colour.
                if (bindObject is PathingEntity && !(bindObject is PlayerObject))
                {
                    bindObject.ColorObject(GetFillColors(), true, true, true);
                }

                Spread();
                DeleteScenery();
            }
            return;
        }

        // With an animationSpeed of 2 and a variance of 0.25, a random -0.1 gives appearanceSpeed
        // = (1 - 0.1) * 2 = 1.8; the subclasses later negate this value to play the clip
        // backwards.
        float randomMultiplier = Random.Range(-animationVariance, animationVariance);
        appearanceSpeed = (1 + randomMultiplier) * animationSpeed;
        animationTarget.animation[animationName].time = 0;
        animationTarget.animation[animationName].speed = appearanceSpeed;

        hasClearedTile = false;
    }

    public override void OnCleanObject()
    {
        // Clears the per-flood state, so a later initialization starts on the animation path with
        // no particle attached.
        base.OnCleanObject();
        hasClearedTile = false;
		coloringEntity = false;
		entityParticle = null;
    }

    public override void OnInitialize()
    {

    }

    public override bool CanInteract()
    {
        return false;
    }

    public override void OnReceiveInteractWith(TileBoundObject sourceObject, Vector2 movementDirection)
    {

    }

    public override void OnPerformInteractionWith(TileBoundObject targetObject, Vector2 movementDirection)
    {

    }

    public override void OnSetPosition(Vector3 position)
    {
        boundTransform.position = position;
    }

    public override void OnAddToWorld()
    {
    }

    public override void ReplacedObject(TileBoundObject tbo)
    {

    }

    public override void OnReplaceWith(TileBoundObject tbo)
    {

	}

    public override void OnBindToTile(GameTile tile)
    {
        SetPosition(tile.position);
    }

    public override void OnUnboundFromTile(GameTile tile)
    {

    }

    public override void OnRemoveFromWorld()
    {
    }

    void OnDrawGizmos()
    {
    }

    public override void OnUpdateObject(float deltaTime)
    {
		if(coloringEntity)
		{
			// The particle's object going inactive marks the end of the colouring; only then does
			// the flood continue and the node remove itself.
			if(!entityParticle.gameObject.activeSelf)
			{
				Spread();
				DeleteScenery();
			}

			hasClearedTile = true;
			return;
		}
        // the first part of the method checks if the initial animation has completed, and cues the
        // second animation to begin when it has completed.

        if(!hasClearedTile)
        {
            if (!animationTarget.animation.isPlaying)
            {
                // Grass is removed when the appearance animation ends, before the subclass's first
                // phase runs.
                if (removeGrassOnFill)
                {
                    parentTile.RemoveScenery(typeof(Plant));
                }
                CompleteFirstFillPhase();
                hasClearedTile = true;
            }
        }

        // the second part of the method checks for the second animation to be completed, and then removes the node
        // when it has completed.
        else if (!animationTarget.animation.isPlaying)
        {
            CompleteSecondFillPhase();
            DeleteScenery();
        }
    }

    protected void ColorTile()
    {
        // When grass is kept, the tile colour is written with the greyscale flag set.
        bool isGreyscale = !removeGrassOnFill;

        parentTile.WasFilled();
		
		gameMap.SetColorAt(GetFillColor(), game_x, game_y, 0, true, false, true, isGreyscale);
    }

	protected void Spread()
	{
        // Scenery-bound nodes already coloured their tile in InitializeFloodFillNode, so the tile
        // is not coloured a second time.
        if (!coloringEntity)
        {
			ColorTile();
        }

		// The 3x3 block around the node, minus its centre, gives eight candidates including
		// diagonals; each is checked for radius, for existence and against CanSpreadTo.
		for(int n_x = game_x - 1; n_x <= game_x + 1; n_x++)
		{
			for(int n_y = game_y - 1; n_y <= game_y + 1; n_y++)
			{
				if(n_x == game_x && n_y == game_y)
				{
					continue;
				}

                if (!IsWithinRadius(n_x, n_y))
                {
                    continue;
                }

                GameTile tile = gameMap.GetTileAt(n_x, n_y);
                if (tile == null)
                {
                    continue;
                }

                Color gameColor = gameMap.GetGameColorAt(n_x, n_y);
                if (CanSpreadTo(tile, gameColor))
                {
                    // The new node is created from this node's objectID, so the flood spreads the
                    // same kind of node. The subclass copies its settings into the node before
                    // initialization, which may remove it again at once.
                    FloodFillNode node = gameMap.AddSceneryAt(n_x, n_y, objectID) as FloodFillNode;

                    if (node != null)
                    {
                        PreInitializeSpreadNode(node);
                        node.InitializeFloodFillNode(floodColor, worldRoot);
                    }
                }
			}
		}
	}

    protected bool IsWithinRadius(int x, int y)
    {
        int wX;
        int wY;

        gameMap.MapToWorldCoordinates(x, y, out wX, out wY);

        // Map coordinates are converted to world ones, and the root is truncated to integers, so a
        // root of (3.7, 2.2) is measured as (3, 2).
        float distance = worldMap.GetDistanceFrom(wX, wY, (int)worldRoot.x, (int)worldRoot.y);
        // The bound is inclusive: with a radius of 5, a tile exactly 5 away still fills.
        if(distance <= maxFillRadius)
        {
            return true;
        }

        return false;
    }

    public override void OnFromSaveString(string saveString){}

	/// <summary>
	/// Flood nodes write an empty save string and ignore any string they are loaded from.
	/// </summary>
	public override string OnToSaveString ()
	{
		return string.Empty;
	}
}
