/*
 * Scenery node that grows through a sequence of phase prefabs as the player interacts with it. On
 * being added to the world, the current phase's prefab is instantiated under the animation target.
 * Each player interaction, once the current phase has finished spawning, destroys that phase,
 * advances the index and spawns the next one tinted with the node's colour. Reaching the last
 * phase also spawns a pickup in the same colour, and phase and colour are saved after every
 * advance.
 */
using UnityEngine;
using SoldaVo.TidyTileMapper.Entities;
using SoldaVo.TidyTileMapper.Utilities;

public class DiamondNode : SceneryObject
{
    #region Public Variables
    public GameObject[] prefab_Phases;

    public int currentPhase;

    public Color diamondColor;

    public PickupType pickupType;

    public string audio_Spawn;
    #endregion

    #region Private Variables
    /// <summary>
    /// Phase component of the instance spawned for currentPhase; replaced on each advance and
    /// destroyed on clean.
    /// </summary>
    private DiamondNodePhase currentPhaseObject;
    #endregion

    #region SceneryObject Implementation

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

    public override void OnAddToWorld()
    {
        SpawnPhaseObject();
    }

    private void SpawnPhaseObject()
    {
        GameObject go = AssetPool.Instantiate(prefab_Phases[currentPhase].gameObject);
        currentPhaseObject = go.GetComponent<DiamondNodePhase>();

        Transform t = currentPhaseObject.transform;
        t.parent = animationTarget.transform;

        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
    }

    public override void OnCleanObject()
    {
        base.OnCleanObject();

        AssetPool.Destroy(currentPhaseObject.gameObject);

        currentPhase = 0;
        diamondColor = Color.white;
    }

    private void EndPhase()
    {
        AssetPool.Destroy(currentPhaseObject.gameObject);
    }

    private void BeginPhase()
    {
        AudioManager.GetInstance().PlaySoundEffect(audio_Spawn, true, boundTransform.position);

        SpawnPhaseObject();
        currentPhaseObject.Initialize(diamondColor);
        currentPhaseObject.PlaySpawnAnimation();

        // Only the final phase (index Length - 1, e.g. 2 of 3 prefabs) spawns the pickup, at zero
        // offset, using the first pickup ID.
        if (currentPhase == prefab_Phases.Length - 1)
        {
            TileBoundObject tbo = SpawnObject(pickupObjectIDs[0], Vector2.zero);
            if (tbo != null)
            {
                tbo.ColorObject(new Color[] { diamondColor }, true, true);
            }
        }

        StorageMap.SaveEntryFor(this);
    }

    public override void OnReceiveInteractWith(TileBoundObject sourceObject, Vector2 movementDirection)
    {
        if (!string.IsNullOrEmpty(audio_InteractionKey))
        {
            AudioManager.GetInstance().PlaySoundEffect(audio_InteractionKey, true, boundTransform.position);
        }

        if (interactionAnimations.Length > 0)
        {
            string animation = interactionAnimations[Random.Range(0, interactionAnimations.Length)];
            animationTarget.animation.Play(animation);
        }

        if (sourceObject is PlayerObject)
        {
            // Spawn the next phase
            if (currentPhase < prefab_Phases.Length - 1)
            {
                // Interactions are ignored until the current phase's spawn animation and particles
                // have finished, so rapid presses cannot skip phases.
                if (currentPhaseObject.HasSpawned())
                {    
                    EndPhase();

                    currentPhase++;

                    BeginPhase();
                }
            }
        }
    }

    public override void OnInitialize()
    {
        currentPhase = 0;
        // A random colour, brightened by 0.2, chosen at initialise and applied to every phase and
        // the final pickup.
        diamondColor = ColorUtilities.GetRandomColor();
        diamondColor = ColorUtilities.BrightenColor(diamondColor, 0.2f);
    }
    #endregion

    #region TileBoundObject Implementation
    /// <summary>
    /// Parses the phase and colour fields written by OnToSaveString, split on '|'. A phase that
    /// fails to parse leaves currentPhase at 0, since TryParse writes 0 on failure.
    /// </summary>
    public override void OnFromSaveString(string saveString)
    {
        string[] save = saveString.Split('|');
        int.TryParse(save[0], out currentPhase);
        diamondColor = ColorUtilities.StringToColor(save[1]);
    }

    public override string OnToSaveString()
    {
        // The saved string starts with a leading SAVE_ENTRY_DELIM before the phase.
        string save = SAVE_ENTRY_DELIM + string.Empty;
        save += currentPhase + "|";
        save += ColorUtilities.ColorToString(diamondColor);

        return save;
    }
    #endregion
}
