/*
 * When the player interacts, the star measures world colour completion as score over total, picks
 * a cinematic from the ordered threshold table and starts it. If the top threshold matched, the
 * end of that cinematic plays a launch animation, builds a shuffled list of end-zone tiles and
 * locks input. Each update then spawns star pickups on a few of those tiles. Once the list is
 * empty and the launch clip has settled, the star clears its tile, has the world map swap in the
 * cube and star, removes itself, unlocks input and records the reunion statistic.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using SoldaVo.TidyTileMapper.Entities;
using SoldaVo.TidyTileMapper.Utilities;

/// <summary>
/// Relic whose cinematic depends on world colour completion; at the first, highest threshold it
/// launches the finale, scattering stars over the end zone before replacing itself.
/// </summary>
public class AncientStar : AncientObject
{
    #region Helper Classes
    [Serializable]
    public class CinematicMapping
    {
        public float threshold;
        public Cinematic cinematic;
    }
    #endregion

    #region Public Variables
    public CinematicMapping[] cinematicMappings;

    /// <summary>
    /// Set by GetCinematicForCompletion when the highest threshold matches; once true, player
    /// interactions start no cinematic and CanIdle returns false.
    /// </summary>
    public bool isComplete;
    /// <summary>
    /// Set when the finale starts; OnUpdateObject tears the star down only while this is set, the
    /// star list is drained and the launch clip has finished.
    /// </summary>
    public bool shouldDestroy;

    public string anim_LaunchStar;
    public ParticleSystem launchParticles;

    public int starID;
    /// <summary>
    /// Upper bound on stars spawned per OnUpdateObject call; each iteration consumes at least one
    /// position, so with 3 and 30 end-zone tiles the scatter takes at most 10 updates.
    /// </summary>
    public int starsPerTick = 3;

    /// <summary>
    /// True while the launch clip runs; OnUpdateObject clears it once the clip stops, and teardown
    /// waits on it.
    /// </summary>
    public bool waitForCompletion;

    public string starReunitedKey = "StarReunited";

    public string audio_Launch = "Star_Launch";
    #endregion

    #region Private Variables
    /// <summary>
    /// Grid indices, not world coordinates, of end-zone cells still to receive a star, consumed
    /// from the front.
    /// </summary>
    List<Vector2> starPositions = new List<Vector2>();
    #endregion

    #region AncientObject Implementation

    public override void ReceiveInteractWith(TileBoundObject targetObject, Vector2 movementDirection)
    {
        if (targetObject is PlayerObject && !isComplete)
        {
            Debug.LogWarning("Triggering cinematic!");

            WorldMap.PickupScoreMappings scoreMapping = WorldMap.GetInstance().GetMappingForType(PickupType.World_Color);
            float completion = scoreMapping.GetScore() / scoreMapping.GetTotal();


            Debug.Log("Completion: " + completion);
            Cinematic cinematic = GetCinematicForCompletion(completion);

            Debug.Log("Beginning cinematic: " + (cinematic != null ? cinematic.name : "none"));
            GameController.GetInstance().BeginCinematic(this, cinematic, GameController.GamePhase.Cinematic, CinematicCompleted);
        }

        base.OnPerformInteractionWith(targetObject, movementDirection);
    }

    /// <summary>
    /// Invoked by the game controller when the chosen cinematic ends; only a completing cinematic
    /// starts the finale, and other completions fall through to the base hook.
    /// </summary>
    public override void CinematicCompleted()
    {
        if (isComplete)
        {
            Debug.Log("Beginning the huge ending thing!");
            LaunchStar();
            PopulateStars();
            shouldDestroy = true;

            // Input stays locked until OnUpdateObject finishes the teardown and unlocks it.
            GameController.GetInstance().LockInput();
        }
        else
        {
            base.CinematicCompleted();
        }
    }

    private void LaunchStar()
    {
        if (!string.IsNullOrEmpty(audio_Launch))
        {
            AudioManager.GetInstance().PlaySoundEffect(audio_Launch, true, boundTransform.position);
        }

        // Layer 1 at half weight blends the launch clip over layer-0 animation instead of
        // replacing it.
        animationTarget.animation[anim_LaunchStar].layer = 1;
        animationTarget.animation[anim_LaunchStar].weight = 0.5f;
        animationTarget.animation.Play(anim_LaunchStar);
        launchParticles.Play();
        waitForCompletion = true;
    }

    /// <summary>
    /// Returns a random -1, 0 or 1; as a sort comparer it is inconsistent, so the star positions are
    /// shuffled by random keys instead.
    /// </summary>
    public int RandomSort(Vector2 a, Vector2 b)
    {
        return UnityEngine.Random.Range(-1, 2);
    }

    /// <summary>
    /// Collects every map cell whose world coordinates fall inside the end zone and stores its grid
    /// indices. It then shuffles them by giving each a random sort key, so stars appear in random
    /// order.
    /// </summary>
    private void PopulateStars()
    {
        starPositions.Clear();

        int x, y;
        for (int i = 0; i < gameMap.mapWidth; i++)
        {
            for (int j = 0; j < gameMap.mapHeight; j++)
            {
                gameMap.MapToWorldCoordinates(i, j, out x, out y);
                if (worldMap.IsPointInEndZone(x, y))
                {
                    starPositions.Add(new Vector2(i, j));
                }
            }
        }

        starPositions = starPositions.OrderBy(position => UnityEngine.Random.value).ToList();
    }

    public override bool CanIdle()
    {
        if (isComplete)
        {
            return false;
        }

        return true;
    }

    public override void OnUpdateObject(float deltaTime)
    {
        // Once the launch clip stops, its last frame is sampled so the pose holds at the end
        // instead of snapping back.
        if (waitForCompletion && !animationTarget.animation.IsPlaying(anim_LaunchStar))
        {
            animationTarget.animation[anim_LaunchStar].normalizedTime = 1.0f;
            animationTarget.animation.Sample();

            waitForCompletion = false;
        }

        if (starPositions.Count > 0)
        {
            // Spawns at most starsPerTick stars per frame.
            for (int i = 0; i < starsPerTick; i++)
            {
                if (starPositions.Count <= 0)
                {
                    break;
                }

                int x;
                int y;
                // Pops positions until a free tile is found or the list runs out; if the last one
                // popped is occupied, the check below spawns nothing.
                do
                {
                    Vector2 pos = starPositions[0];
                    starPositions.RemoveAt(0);
                    x = (int)pos.x;
                    y = (int)pos.y;
                }
                while (gameMap.IsTileOccupied(x, y) && starPositions.Count > 0);

                if (gameMap.IsTileOccupied(x, y))
                {
                    Debug.Log("Completed!");
                }
                else
                {
                    gameMap.SpawnPickupObject(starID, x, y, false);
                }
            }
        }
        
        // Teardown needs every queued position consumed, the launch clip finished and the finale
        // started.
        if (starPositions.Count == 0 && !waitForCompletion && shouldDestroy)
        {
            // Clears the star's own tile, then the world map removes the relic cube and places the
            // cube-and-star pair.
            gameMap.SetBoundObjectAt(parentTile.x, parentTile.y, null, true);
            worldMap.RemoveAncientCube();
            worldMap.PlaceCubeAndStar();

            RemoveFromWorld();
            GameController.GetInstance().UnlockInput();

            PlayerStatistics.GetInstance().SetValue(starReunitedKey, 1);
        }
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Gets the cinematic for the current completion level.
    /// </summary>
    private Cinematic GetCinematicForCompletion(float completion)
    {
        // An empty table yields null, so no cinematic object is chosen.
        if (cinematicMappings.Length == 0)
        {
            Debug.LogWarning("Returning nothing for cinematic!");
            return null;
        }

        // Mappings are scanned in order and the first whose threshold is at or below completion
        // wins, so they should be sorted from the highest threshold down. Matching the first
        // (highest) entry marks the relic complete and saves it.
        for (int i = 0; i < cinematicMappings.Length; i++)
        {
            if (cinematicMappings[i].threshold <= completion)
            {
                if (i == 0)
                {
                    isComplete = true;

                    // Save our completion
                    StorageMap.SaveEntryFor(this);
                }
                return cinematicMappings[i].cinematic;
            }
        }

        // Reached when no threshold is at or below completion, and completion is not marked. For
        // example, thresholds 1.0, 0.5, 0.0 with completion 0.3 return the 0.0 entry in the loop,
        // while thresholds 1.0 and 0.5 alone fall back here to the 1.0 entry's cinematic.
        return cinematicMappings[0].cinematic;
    }
    #endregion

    #region SceneryObject Implementation
    public override bool CanInteract()
    {
        return true;
    }
    #endregion
}
