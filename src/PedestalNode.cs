/*
 * Pedestal scenery that plays particles when placed. When a player interacts while no animation is
 * running, it plays a random sinking animation with particles. Once that animation stops, the
 * update spawns pickup pedestalObjectID on its own tile, and particles stop whenever no animation
 * plays.
 */
using UnityEngine;
using SoldaVo.TidyTileMapper.Entities;

public class PedestalNode : SceneryObject
{
    #region Public Variables
    public int pedestalObjectID;

    public ParticleSystem pedestalParticles;
    #endregion

    #region Private Variables
    private bool pedestalSinking;
    #endregion

    #region SceneryObject Implementation
    public override void OnAddToWorld()
    {
        pedestalParticles.Play();
    }

    public override bool CanColor()
    {
        return false;
    }

    public override bool CanFaceDirection()
    {
        return false;
    }

    public override bool CanMoveOnto(TileBoundObject tbo)
    {
        return false;
    }

    public override void OnFromSaveString(string saveString)
    {
    }

    public override void OnCleanObject()
    {
        pedestalSinking = false;
    }

    public override void OnReceiveInteractWith(TileBoundObject sourceObject, Vector2 movementDirection)
    {
        // Interactions are ignored while any clip plays, so a sink cannot be restarted
        // mid-animation.
        if (animationTarget.animation.isPlaying)
        {
            return;
        }

        if ((sourceObject is PlayerObject) && (interactionAnimations.Length > 0))
        {
            string animation = interactionAnimations[Random.Range(0, interactionAnimations.Length)];
            animationTarget.animation.Play(animation);
            pedestalSinking = true;
            pedestalParticles.Play();
        }
    }

    public override void OnUpdateObject(float deltaTime)
    {
        if (!animationTarget.animation.isPlaying)
        {
            pedestalParticles.Stop();
        }

        // pedestalSinking separates the end of a sink from plain idle, so the pickup appears only
        // after a player-triggered animation.
        if (pedestalSinking)
        {
            if (!animationTarget.animation.isPlaying)
            {
                gameMap.SpawnPickupObject(pedestalObjectID, game_x, game_y, false, true);
            }
        }
    }
    #endregion

    #region TileBoundObject Implementation
    public override string OnToSaveString()
    {
        return string.Empty;
    }
    #endregion
}
