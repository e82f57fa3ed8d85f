/*
 * Scales and then offsets the UVs of its child mesh once in Awake, and disables the renderer at
 * Low quality when disableForLowQuality is set.
 */
using UnityEngine;
using PreviewLabs;

public class ShadowMesh : VariableQualityObject
{
    MeshFilter mf;
    MeshRenderer mr;
    Mesh m;
    public Vector2 scaling;
    public Vector2 offset;
    public bool disableForLowQuality;

    void Awake()
    {
        mf = GetComponentInChildren<MeshFilter>();
        mr = GetComponentInChildren<MeshRenderer>();
        InitializeToQuality();

        if(mf != null)
        {
            m = mf.mesh;
            ProcessUVs();
        }
    }

    void ProcessUVs()
    {
        Vector2[] uvs = m.uv;
        for(int i = 0; i < uvs.Length; i++)
        {
            // Scaling comes before the offset: uv (0.5, 1) with scaling (2, 1) and offset (0.1, 0)
            // becomes (1.1, 1).
            uvs[i].x *= scaling.x;
            uvs[i].y *= scaling.y;

            uvs[i].x += offset.x;
            uvs[i].y += offset.y;

        }

        m.uv = uvs;
    } 

    public override void OnInitializeToQuality(PlatformOptimizer.QualityLevel qualityLevel)
    {
        if(disableForLowQuality && qualityLevel == PlatformOptimizer.QualityLevel.Low)
        {
            mr.enabled = false;
        }
    }

    /// <summary>
    /// Unlike initial setup, a later change also re-enables the renderer for any level other than
    /// Low.
    /// </summary>
    public override void OnQualityLevelChanged(PlatformOptimizer.QualityLevel qualityLevel)
    {
        if(disableForLowQuality)
        {
            if(qualityLevel == PlatformOptimizer.QualityLevel.Low)
            {
                mr.enabled = false;
            }
            else
            {
                mr.enabled = true;
            }
        }
    }
}
