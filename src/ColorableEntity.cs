/*
 * Paints vertex colours onto a mesh one component at a time. Each ColorableComponent lists vertex
 * indices, and SetColor gives component i the colour colors[i]. When darkenAmount is set, each
 * vertex is blended between a darkened and a full version of that colour by its y_n weight. Awake
 * applies defaultColors when colorByDefault is set. GetDarkenAmountForNormal maps a normal to a
 * per-direction darken value for callers.
 */
using UnityEngine;

public class ColorableEntity : MonoBehaviour
{
    [System.Serializable]
    public class ColorableComponent
    {
        public VertexEntry[] vertexIndices;

        public ColorableComponent(VertexEntry[] vertexIndices)
        {
            this.vertexIndices = vertexIndices;
        }
    }

    [System.Serializable]
    public class VertexEntry
    {
        /// <summary>
        /// Index into the mesh's colour array; indices at or beyond that array's length are skipped
        /// with a warning.
        /// </summary>
        public int vertexIndex;
        /// <summary>
        /// Blend weight used only when darkenAmount is non-zero: 0 gives the darkened colour and 1
        /// gives the full colour.
        /// </summary>
        public float y_n;
        public VertexEntry(int vertexIndex, float y_n)
        {
            this.vertexIndex = vertexIndex;
            this.y_n = y_n;
        }
    }

    public MeshFilter meshFilter;
    public ColorableComponent[] colorableComponents;
    public bool colorByDefault = false;
    public Color[] defaultColors;

    /// <summary>
    /// Passed with each colour to ColorUtilities.DarkenColor; at 0 no blending happens and vertices
    /// get the plain colour.
    /// </summary>
    public float darkenAmount = 0.0f;

	[HideInInspector]
	public bool hasBeenColored = false;

    public bool autoDarken;
    public float rightDarken;
    public float leftDarken;
    public float upDarken;
    public float downDarken;


    void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        if (colorByDefault)
        {
			SetColor(defaultColors);
		}
    }

    /// <summary>
    /// Picks the darken value of the axis the normal is closest to (the smallest difference);
    /// ties return 0.
    /// </summary>
    public float GetDarkenAmountForNormal(Vector4 normal)
    {
        if(!autoDarken)
        {
            return 0;
        }

        float right = GetDifferenceBetweenNormals(normal, Vector3.right);
        float left = GetDifferenceBetweenNormals(normal, Vector3.left);
        float up = GetDifferenceBetweenNormals(normal, Vector3.up);
        float down = GetDifferenceBetweenNormals(normal, Vector3.down);

        // For a normal of (1,0,0) the differences are right 0, left 2, up 1 and down 1, so the
        // result is rightDarken; a normal of (0,0,1) scores 1 on all four and falls through to 0.
        if (right < left && right < up && right < down)
        {
            return rightDarken;
        }
        if (left < right && left < up && left < down)
        {
            return leftDarken;
        }
        if (up < right && up < left && up < down)
        {
            return upDarken;
        }
        if (down < right && down < left && down < up)
        {
            return downDarken;
        }

        return 0;
    }

    float GetDifferenceBetweenNormals(Vector4 a, Vector3 b)
    {
        // The Vector4 converts to a Vector3, dropping w; for unit vectors the result runs from 0
        // (same direction) to 2 (opposite).
        return 1 - Vector3.Dot(a, b);
    }

    public void SetColor(Color[] colors)
    {
		if (colorableComponents.Length == 0)
			return;

		// Set once components exist, even if the call then returns early for null colors.
		hasBeenColored = true;

		if (meshFilter == null)
        {
            meshFilter = GetComponentInChildren<MeshFilter>();
        }

       // Starts from the mesh's current colours, so vertices outside every component keep theirs.
       Color[] originalColors = meshFilter.mesh.colors;

        if(originalColors.Length == 0)
        {
           originalColors = new Color[meshFilter.mesh.vertices.Length];
        }

        if(colors == null || colorableComponents == null)
        {
            Debug.LogWarning("Cannot color: " + name + " returning");
            return;
        }

        // Runs to the shorter of the two arrays, so three components with two colours leave the
        // third component's vertices unchanged.
        for (int i = 0; i < colorableComponents.Length && i < colors.Length; i++)
        {
            Color darkenedColor = ColorUtilities.DarkenColor(colors[i], darkenAmount);

            if(colorableComponents[i].vertexIndices == null)
            { 
                continue;
            }

            VertexEntry[] vertexIndices = colorableComponents[i].vertexIndices;
            for (int j = 0; j < vertexIndices.Length; j++)
            {
                if(originalColors.Length <= vertexIndices[j].vertexIndex)
                {
                    Debug.LogWarning("No vert: " + vertexIndices[j] + " in mesh colors: " + originalColors.Length + " on " + name);
                    continue;
                }

                Color color;
                if(darkenAmount != 0)
                {
                    // Each vertex lerps from the darkened base toward the original colour.
                    color = Color.Lerp(darkenedColor, colors[i], vertexIndices[j].y_n);
                }
                else
                {
                    color = colors[i];
                }

                originalColors[vertexIndices[j].vertexIndex] = color;
            }
        }

        // Writes the edited array back, because the colours read earlier are a separate array and
        // editing it alone does not reach the mesh.
        meshFilter.mesh.colors = originalColors;
    }
}
