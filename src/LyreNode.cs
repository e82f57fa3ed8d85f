/*
 * A flood-fill node that paints ground in its targetColor. It refuses ground that is already near
 * that colour and clears fire nodes from the tiles it considers. After reversing its appearance
 * animation, it spreads and spawns a particle tinted near the target colour.
 */
using UnityEngine;
using SoldaVo.TidyTileMapper.Utilities.Pathing;

public class LyreNode : FloodFillNode
{
	public Color targetColor;
	
    public override void OnInitializeNode ()
    {
		ColorObject(new Color[] { targetColor }, false, false);
    }
    
	public override bool CanFillTile(Color gameColor)
	{
		if(ColorUtilities.ApproximatelyEqual(gameColor, targetColor))
        {
            return false;
        }

		return true;
	}

    public override bool CanSpreadTo (GameTile tile, Color c)
	{
		if(tile.HasScenery(typeof(LyreNode)))
		{
			return false;
		}
		
		// A fire node on the neighbour is removed as soon as this node checks the tile, even when
		// the tile then fails the colour checks.
		tile.RemoveScenery(typeof(FireNode));

		return ColorUtilities.ApproximatelyEqual(c, floodColor, floodSensitivity) && CanFillTile(c);
	}
    
	public override void CompleteFirstFillPhase ()
	{
        string animation = GetAppearanceAnimation();
		animationTarget.animation[animation].time = animationTarget.animation[animation].length;
		animationTarget.animation[animation].speed = -appearanceSpeed;
		animationTarget.animation.Play(animation);
    }
    
	public override void CompleteSecondFillPhase ()
	{
		// Unlike the fire node, this node spreads only after its reversed animation has also
		// finished.
		Spread();

        SpawnParticle();
    }

	/// <summary>
	/// Spread nodes are created without settings, so the target colour is handed down; the cast
	/// requires this node's object ID to produce a LyreNode.
	/// </summary>
	public override void PreInitializeSpreadNode (FloodFillNode node)
	{
		((LyreNode)node).targetColor = targetColor;
	}

	public override void OnSpawnParticle ()
	{
		entityParticle.startColor = ColorUtilities.VaryColor (targetColor, 0.1f, false);
	}

	public override Color[] GetFillColors ()
	{
		return new Color[] { targetColor, targetColor, targetColor, targetColor};
	}

	public override Color GetFillColor ()
	{
		return targetColor;
	}
}
