/*
 * Component on each phase prefab that tints its diamond and plays its spawn animation and
 * particles. It reports when both have finished, so DiamondNode can advance to the next phase.
 */
using UnityEngine;

public class DiamondNodePhase : MonoBehaviour
{
    #region Public Variables
    public GameObject animationTarget;
    public string spawnAnimation;
    public ParticleSystem spawnParticle;

    public ColorableEntity diamondEntity;
    #endregion

    #region Public Functions
    public void Initialize(Color diamondColor)
    {
        if (diamondEntity != null)
        {
            diamondEntity.SetColor(new Color[] { diamondColor });
        }
    }

    public void PlaySpawnAnimation()
    {
        if ((animationTarget != null) && (!string.IsNullOrEmpty(spawnAnimation)))
        {
            Debug.Log("Playing animation in: " + this.name);
            animationTarget.animation.Play(spawnAnimation);
        }

        if (animationTarget == null)
        {
            Debug.LogWarning("Animation target null in: " + this.name);
        }

        if (string.IsNullOrEmpty(spawnAnimation))
        {
            Debug.LogWarning("Spawn animation null in: " + this.name);
        }

        if (spawnParticle != null)
        {
            spawnParticle.Play();
        }
    }

    /// <summary>
    /// True when there is no animation target, or when the spawn clip is not playing and the
    /// particle system is absent or no longer alive. With no target, the particles are not checked.
    /// </summary>
    public bool HasSpawned()
    {
        return (animationTarget == null) ||
            ((!animationTarget.animation.IsPlaying(spawnAnimation)) && ((spawnParticle == null) || !spawnParticle.IsAlive()));
    }
    #endregion
}
