/*
 * A flood-fill node that paints ground dark. It tints itself with a random sample of its gradient
 * and refuses grey or black ground. When its appearance animation ends, it plays that animation
 * backwards and spreads to its neighbours.
 */
using UnityEngine;
using SoldaVo.TidyTileMapper.Utilities.Pathing;

public class FireNode : FloodFillNode
{
	public Gradient fireColor;
	
	public override void OnInitializeNode ()
	{
		ColorObject(new Color[] { fireColor.Evaluate(Random.value) }, false, false);
	}
	
	public override bool CanFillTile(Color gameColor)
	{
		// Grey and black ground count as already burnt, so the fill stops there, and a node placed
		// on such ground removes itself during initialization.
		if(ColorUtilities.IsGreyscale(gameColor) || ColorUtilities.IsBlack(gameColor))
        {
            return false;
        }
		
		return true;
	}
	
	public override void CompleteFirstFillPhase ()
	{
		string animation = this.GetAppearanceAnimation();
		// Starting at the clip's end with a negative speed plays the appearance animation in
		// reverse; the second phase begins when it stops.
		animationTarget.animation[animation].time = animationTarget.animation[animation].length;
		animationTarget.animation[animation].speed = -appearanceSpeed;
		animationTarget.animation.Play(animation);
		Spread();
	}
	
	public override void CompleteSecondFillPhase ()
	{
	}

	public override void OnSpawnParticle ()
	{

	}

	public override bool CanSpreadTo (GameTile tile, Color c)
	{
		if(tile.HasScenery(typeof(FloodFillNode)))
		{
			return false;
		}

		return ColorUtilities.ApproximatelyEqual(c, floodColor, floodSensitivity) && CanFillTile(c);
	}

	public override Color[] GetFillColors ()
	{
		Color[] c = new Color[4];

		for(int i = 0; i < c.Length; i++)
		{
			c[i] = GetFillColor();
		}

		return c;
	}

	public override void PreInitializeSpreadNode (FloodFillNode node)
	{

	}

	public override Color GetFillColor ()
	{
        // Each fill colour is a random dark grey; a value of 0.1 gives (0.1, 0.1, 0.1).
        float value = Random.Range(0.075f, 0.15f);
        return new Color(value, value, value);
	}
}
