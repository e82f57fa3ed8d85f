/*
 * Procedural grass tuft for one tile. When added to the world it builds a mesh of random blades
 * colored from the world color at its position. Each blade's top vertex is a PlantTip that
 * OnUpdateObject raises over time. A walker binding to the tile calls ResetPlant, which flattens
 * the tips, may spawn a critter or pickup, plays a cut sound and delays regrowth.
 */
using UnityEngine;
using System.Collections.Generic;

public class Plant : TileBoundObject {
	public Material plantMaterial;

	/// <summary>
	/// The integer Random.Range excludes the maximum, so 3 and 6 give 3 to 5 blades.
	/// </summary>
	public int minimumGrowths;
	public int maximumGrowths;

	public float minimumPlantWidth;
	public float maximumPlantWidth;

	public float minimumPlantHeight;
	public float maximumPlantHeight;

	public float minimumTimeToGrow;
	public float maximumTimeToGrow;

	public float minimumTimeToRegrow;
	public float maximumTimeToRegrow;

	/// <summary>
	/// colorIntensity is passed to VaryColor; darkenIntensity both brightens the base color and
	/// darkens the tip's shadow color.
	/// </summary>
	public float colorIntensity = 0.25f;
	public float darkenIntensity = 0.1f;
	/// <summary>
	/// Largest sideways shift of a blade's raised tip from its left base corner.
	/// </summary>
	public float maximumOffset;

	public bool randomiseColor = false;
	public float chanceToSpawn = 0.05f;

	private MeshFilter mf;
	private MeshRenderer mr;
	private Mesh m;

	/// <summary>
	/// Moves one mesh vertex from source to target over timeToGrow seconds; a negative currentTime
	/// acts as a delay before growth starts.
	/// </summary>
	[System.Serializable]
	public class PlantTip {
		public int index;
		public Vector3 target;
		public float timeToGrow;
		public Vector3 source;
		public float currentTime;
		
		public PlantTip(int index, float timeToGrow, Vector3 source, Vector3 target) {
			this.index = index;
			this.target = target;
			this.source = source;
			this.timeToGrow = timeToGrow;
			this.currentTime = 0;
		}
		
		/// <summary>
		/// Vector3.Lerp clamps t to 0..1, so a negative time from Reset holds the vertex at source
		/// and any overshoot lands on target.
		/// </summary>
		public void Update(Vector3[] vertices, float deltaTime) {
			if (this.IsComplete()) {
				return;
			}
			
			this.currentTime += deltaTime;
			float t = this.currentTime / this.timeToGrow;
			
			vertices[this.index] = Vector3.Lerp(this.source, this.target, t);
		}
		
		public bool IsComplete() {
			return this.currentTime > this.timeToGrow;
		}
		
		/// <summary>
		/// Sets the time to -offset, so offset 2 keeps the tip at its source for two seconds before
		/// it rises.
		/// </summary>
		public void Reset(float offset) {
			this.currentTime = -offset;
		}
	}

	public List<PlantTip> plantTips = new List<PlantTip>();

	/// <summary>
	/// Set once no tip is growing; it stops OnUpdateObject until ResetPlant clears it.
	/// </summary>
	private bool plantComplete = false;
	
	public int[] spawnIndices;

	public string audio_GrassCut;
	
	/// <summary>
	/// Resets with no delay or side effects, then runs a zero-time update so each tip vertex is
	/// written back to its source.
	/// </summary>
	public override void OnCleanObject() {
		base.OnCleanObject();
		ResetPlant(false, true);
		
		Vector3[] verts = m.vertices;
		for (int index = 0; index < plantTips.Count; index++) {
			plantTips[index].Update(verts, 0f);
		}
		m.vertices = verts;
	}
	
	/// <summary>
	/// The mesh is built only on the first call, while there are no tips yet; later calls only
	/// recolor.
	/// </summary>
	private void CreatePlant(Color color) {
		if (this.plantTips.Count <= 0) {
			// Create MeshRenderer
			this.mr = this.gameObject.AddComponent<MeshRenderer>();
			mr.castShadows = false;
			mr.receiveShadows = false;
			this.mf = this.gameObject.AddComponent<MeshFilter>();
			
			mr.material = plantMaterial;
			this.m = new Mesh();
			this.mf.mesh = this.m;
			
			// Get amount of plant growths
			int growthCount = Random.Range(this.minimumGrowths, this.maximumGrowths);
			
			List<Vector3> vertices = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> tris = new List<int>();
			List<Color> colors = new List<Color>();
			
			// generate random plants
			float tileHalfSize = gameMap.tileSize * 0.5f;
			Vector3 origin = new Vector3(-tileHalfSize, 0, tileHalfSize);
			
			// Each blade is one triangle with two base vertices and a third at the base midpoint,
			// which its PlantTip later raises to rimVertex.
			for (int grassIndex = 0; grassIndex < growthCount; grassIndex++) {
				float grassWidth = Random.Range(this.minimumPlantWidth, this.maximumPlantWidth);
				float grassHeight = Random.Range(this.minimumPlantHeight, this.maximumPlantHeight);
				
				// Keeps the blade's whole width inside the tile along x; along z the blade can sit
				// anywhere across the tile.
				float xOrigin = Random.Range(0, gameMap.tileSize - grassWidth);
				float zOrigin = Random.Range(0, gameMap.tileSize);
				
				float grassOffset = Random.Range(-maximumOffset, maximumOffset);
				
				Vector3 firstVertex = new Vector3(xOrigin - tileHalfSize, 0, zOrigin - tileHalfSize);
				Vector3 secondVertex = new Vector3(xOrigin + grassWidth - tileHalfSize, 0, zOrigin - tileHalfSize);
				Vector3 peakVertex = new Vector3(xOrigin + (0.5f * grassWidth) - tileHalfSize, 0, zOrigin - tileHalfSize);
				Vector3 rimVertex = new Vector3(xOrigin + grassOffset - tileHalfSize, grassHeight, zOrigin - tileHalfSize);
			
				vertices.Add(secondVertex);
				tris.Add(vertices.Count - 1);
				uvs.Add(new Vector2(0, 0f));
				
				vertices.Add(firstVertex);
				tris.Add(vertices.Count - 1);
				uvs.Add(new Vector2(1f, 0f));
				
				vertices.Add(peakVertex);
				tris.Add(vertices.Count - 1);
				uvs.Add(new Vector2(0.5f, 1f));
				
				normals.Add(Vector3.forward * -1);
				normals.Add(Vector3.forward * -1);
				normals.Add(Vector3.forward * -1);
				
				// Color 
				Color baseColor = ColorUtilities.VaryColor(color, colorIntensity, this.randomiseColor);
				baseColor = ColorUtilities.BrightenColor(baseColor, darkenIntensity);
				Color shadowColor = ColorUtilities.DarkenColor(baseColor, darkenIntensity);
				colors.Add(baseColor);
				colors.Add(baseColor);
				colors.Add(shadowColor);
				
				float timeToGrow = Random.Range(this.minimumTimeToGrow, this.maximumTimeToGrow);
				// The tip indexes the last vertex just added, which is this blade's peak.
				this.plantTips.Add(new PlantTip(vertices.Count - 1, timeToGrow, peakVertex, rimVertex));
				
			}
			
			m.vertices = vertices.ToArray();
			m.uv = uvs.ToArray();
			m.triangles = tris.ToArray();
			this.m.normals = normals.ToArray();
			this.m.colors = colors.ToArray();
		} else {
			// Lets just change the color then.
			
			List<Color> colors = new List<Color>();
			
			// Fill-er-up!
			while (colors.Count < m.vertices.Length) {
				Color baseColor = ColorUtilities.VaryColor(color, colorIntensity, this.randomiseColor);
				baseColor = ColorUtilities.BrightenColor(baseColor, darkenIntensity);
				Color shadowColor = ColorUtilities.DarkenColor(baseColor, darkenIntensity);
				colors.Add(baseColor);
				colors.Add(baseColor);
				colors.Add(shadowColor);
			}
			
			this.m.colors = colors.ToArray();
		}
	}

	/// <summary>
	/// Only colors[0] is used, and each blade gets fresh variation, with the shadow color on every
	/// third vertex.
	/// </summary>
	public override void OnColorObject(Color[] colors) {
		Color[] newColors = m.colors;
		Color color = colors[0];
		for (int index = 0; index < newColors.Length; index += 3) {
			Color baseColor = ColorUtilities.VaryColor(color, colorIntensity, this.randomiseColor);
			baseColor = ColorUtilities.BrightenColor(baseColor, darkenIntensity);
			Color shadowColor = ColorUtilities.DarkenColor(baseColor, darkenIntensity);
			newColors[index + 0] = baseColor;
			newColors[index + 1] = baseColor;
			newColors[index + 2] = shadowColor;
		}
		
		m.colors = newColors;
	}

	public override void OnInitialize() {
	}

	public override bool CanInteract() {
		return false;
	}

	public override void OnReceiveInteractWith(TileBoundObject sourceObject, Vector2 movementDirection) {
	}

	public override void OnPerformInteractionWith( TileBoundObject targetObject, Vector2 movementDirection ) {
	}

	public override void OnSetPosition(Vector3 position) {
		boundTransform.position = position;
	}

	public override void OnAddToWorld() {
		// The color comes from the world color at this plant's world coordinates.
		Color chosenColor = gameMap.GetWorldColorAt(world_x, world_y);
		CreatePlant(chosenColor);
	}

	public override void ReplacedObject(TileBoundObject tbo) {
	}

	public override void OnReplaceWith( TileBoundObject tbo ) {
	}

	public override void OnBindToTile(GameTile tile) {
		SetPosition(tile.position);
	}

	public override void OnUnboundFromTile(GameTile tile) {
	}

	public override void OnRemoveFromWorld() {
	}

	public void ResetPlant() {
		ResetPlant(true, false);
	}

	/// <summary>
	/// clean skips spawning and the sound; offset gives each tip its own random regrowth delay.
	/// </summary>
	public void ResetPlant(bool offset, bool clean) {
		if (!clean) {
			WorldNode node = gameMap.GetNodeForGameCoord(this.parentTile.x, this.parentTile.y);

			if (node != null) {
				// A node flagged for a critter always spawns one and is told so; otherwise a
				// random pickup from spawnIndices appears with chance chanceToSpawn, e.g. 0.05
				// gives about one reset in twenty.
				if (node.canSpawnCritter) {
					gameMap.SpawnCritterAt(this.parentTile.x, this.parentTile.y);
					node.HasSpawnedCritter();
				} else if (this.spawnIndices != null && this.spawnIndices.Length > 0 && Random.value <= this.chanceToSpawn) {
					int spawnIndex = spawnIndices[Random.Range(0, spawnIndices.Length)];
					gameMap.SpawnPickupObject(spawnIndex, this.parentTile.x, this.parentTile.y);
				}
			}

			if (offset && !string.IsNullOrEmpty(audio_GrassCut)) {
				AudioManager.GetInstance().PlaySoundEffect(audio_GrassCut, true, boundTransform.position);
			}
		}
		
		this.plantComplete = false;
		for (int index = 0; index < this.plantTips.Count; index++) {
			float offsetTime = 0f;
			if (offset) {
				offsetTime = Random.Range(this.minimumTimeToRegrow, this.maximumTimeToRegrow);
			}
			
			this.plantTips[index].Reset(offsetTime);
		}
	}
	
	public override void OnUpdateObject(float deltaTime) {
		if (this.plantComplete) 
			return;
		
		Vector3[] verts = m.vertices;

		// True while any tip is still growing; once none is, updates stop until the next reset.
		bool growing = false;
		for (int index = 0; index < this.plantTips.Count; index++) {
			if (this.plantTips[index].IsComplete()) {
				continue;
			}
			this.plantTips[index].Update(verts, deltaTime);
			growing = true;
		}
		
		if (growing) {
			m.vertices = verts;
			// Bounds are recalculated because the tips rise above the flat starting mesh.
			m.RecalculateBounds();
		} else {
			this.plantComplete = true;
		}
	}

	public override void OnFromSaveString(string saveString) {
	}
	
	public override string OnToSaveString() {
		return null;
	}
}
