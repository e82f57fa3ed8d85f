/*
 * Scenery relic that starts its configured cinematic when a player object interacts with it. It
 * passes CinematicCompleted to the game controller as the callback for when that cinematic ends.
 */
using UnityEngine;
using SoldaVo.TidyTileMapper.Entities;
using SoldaVo.TidyTileMapper.Utilities;

public class AncientObject : SceneryObject
{
    #region Public Variables
    public Cinematic interactionCinematic;
    #endregion

    #region SceneryObject Implementation
    public override void OnReceiveInteractWith(TileBoundObject sourceObject, Vector2 movementDirection)
    {
        if (sourceObject is PlayerObject)
        {
            GameController.GetInstance().BeginCinematic(this, interactionCinematic, GameController.GamePhase.Cinematic, CinematicCompleted);
        }
    }

    public override bool CanInteract()
    {
        return true;
    }
    #endregion

    #region AncientObject Implementation
    /// <summary>
    /// Empty hook reached through the callback handed to BeginCinematic; subclasses override it to
    /// act after the cinematic ends.
    /// </summary>
    public virtual void CinematicCompleted()
    {
    }
    #endregion
}
