/*
 * Gathers a fixed-length sequence of numbered inputs and turns its rhythm into a color that floods
 * outward from the player's tile. Each AddInput spawns a random node prefab, tints it by input
 * index and binds it to the next slot. Filling the last slot runs CompleteInput, which averages
 * the colors and scores how even and how long the sequence was. Those scores set the saturation
 * and brightness of the final color, then a completion animation plays while game input is locked.
 * Update unlocks input and clears the sequence once the animation stops.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
public class SequentialInput : MonoBehaviour {

	/// <summary>
	/// Filled lazily by the instance getter.
	/// </summary>
	private static SequentialInput _instance = null;
	
	[System.Serializable]
	public class NodeMapping {
		public InputNode node_prefab;
		public float interval;
	}
	
	[System.Serializable]
	public class InputEntry {
		public InputNode node;
		public Color color;
		/// <summary>
		/// Local wall-clock time of the press; gaps between entries are measured from it in
		/// milliseconds.
		/// </summary>
		public DateTime inputTime;
		
		public InputEntry(InputNode node, Color color, Transform bind) {
			this.color = color;
			this.inputTime = DateTime.Now;
			node.SetColor(color);
			node.BindTo(bind);

			this.node = node;
		}

		public void DestroyInput() {
			this.node.CompleteInput();
		}
	}
	
	public NodeMapping[] nodeMappings;
	/// <summary>
	/// Its length is the number of inputs per sequence, and entry n is bound to slot n.
	/// </summary>
	public Transform[] inputBinds;
	/// <summary>
	/// Indexed by the input value, so every input passed to AddInput must be a valid index here.
	/// </summary>
	public Color[] colorBinds;
	public string anim_Completion;
	public float maxDiscrepancyRate;
	/// <summary>
	/// In milliseconds; it caps the measured total time and is the divisor for speed.
	/// </summary>
	public float maxTime;
	public float maxBrightness = 0.9f;
	public float minBrightness = 0.1f;
	public float maxSaturation = 0.9f;
	public float minSaturation = 0.1f;
	public int lyreID = 38;
	
	private Transform _transform;
	public List<InputEntry> inputSequence = new List<InputEntry>();
	
	/// <summary>
	/// While no instance exists, every access searches the scene again.
	/// </summary>
	public static SequentialInput instance {
		get {
			if (_instance == null)
				_instance = GameObject.FindObjectOfType(typeof(SequentialInput)) as SequentialInput;
			return _instance;	
		}
	}
	
	private Transform nodeTransform {
		get {
			if (_transform == null) {
				_transform = this.transform;
			}
			return _transform;
		}
	}
	


	/// <summary>
	/// Random.Range with int bounds excludes the upper bound, so every mapping can be picked; the
	/// caller owns the new copy.
	/// </summary>
	public InputNode GetNodeFor(float interval) {
		InputNode selectNode = nodeMappings[UnityEngine.Random.Range(0, nodeMappings.Length)].node_prefab;

		return GameObject.Instantiate(selectNode) as InputNode;
	}
	
	public void ClearInput() {
		for (int x = 0; x < inputSequence.Count; x++)
			inputSequence[x].DestroyInput();
		inputSequence.Clear();
	}
	

	public void AddInput(int input) {
		if (!CanAddInput())
			return ;
		
		Debug.Log("Adding: " + input);
		
		float timeDelta = 0f;
		if (inputSequence.Count > 0) {
			timeDelta = (float)(DateTime.Now.Subtract(inputSequence[inputSequence.Count-1].inputTime).TotalMilliseconds);
		}
		InputNode node = this.GetNodeFor(timeDelta);
		// The slot index is the count before this add, so the first input uses inputBinds[0].
		inputSequence.Add(new InputEntry(node, colorBinds[input], inputBinds[inputSequence.Count]));
			
		if (inputSequence.Count >= inputBinds.Length)
			CompleteInput();
	}
	
	public void CompleteInput() {
		Debug.Log("Completing input");
		Debug.Log(inputSequence[inputSequence.Count - 1].inputTime.ToLongTimeString());
		Debug.Log(inputSequence[0].inputTime.ToLongTimeString());
		
		float totalTime = (float)(inputSequence[inputSequence.Count-1].inputTime.Subtract(inputSequence[0].inputTime).TotalMilliseconds);
		Debug.Log("Total time: " + totalTime);
		// With maxTime 3000, a total of 3500 ms is clamped to 3000.
		if(totalTime > maxTime)
		{
			totalTime = maxTime;
		}
		Debug.Log("Clamped Total time: " + totalTime);

		// There is one gap per neighbouring pair; intervalSize is the even spacing of the clamped
		// total, e.g. four inputs over 3000 ms give 1000.
		float[] intervals = new float[inputSequence.Count - 1];
		float intervalSize = totalTime / intervals.Length;
		
		Vector3 accumulatedColor = Vector3.zero;
		
		for (int x = 0; x < inputSequence.Count; x++) {
			accumulatedColor += new Vector3(inputSequence[x].color.r, inputSequence[x].color.g, inputSequence[x].color.b);
			if (x < inputSequence.Count-1) {
				intervals[x] = (float)(inputSequence[x+1].inputTime.Subtract(inputSequence[x].inputTime).TotalMilliseconds);
			}
		}
		
		accumulatedColor.x /= inputSequence.Count;
		accumulatedColor.y /= inputSequence.Count;
		accumulatedColor.z /= inputSequence.Count;
		
		// Finds the largest change between neighbouring gaps: gaps of 900, 1100 and 1000 give 200.
		float maxDiscrepancy = float.MinValue;
		for (int x = 0; x < intervals.Length - 1; x++) {
			float val = Mathf.Abs(intervals[x]-intervals[x+1]);
			if (val > maxDiscrepancy) {
				maxDiscrepancy = val;
			}
		}
		Debug.Log("Interval size: " + intervalSize);
		Debug.Log("Max discrepancy interval: " + maxDiscrepancy);
		// Continuing the example, 200 / 1000 = 0.2 is clamped to [0,1], then divided by
		// maxDiscrepancyRate (0.5 gives 0.4), so accuracy is 0.6.
		float discrepancyRate = maxDiscrepancy / intervalSize;
		Debug.Log("Discrepancy rate: " + discrepancyRate);
		discrepancyRate = Mathf.Clamp(discrepancyRate,0f,1f);
		Debug.Log("Clamped discrepancy rate: " + discrepancyRate);
		discrepancyRate /= maxDiscrepancyRate;
		Debug.Log("Normalized discrepancy rate: " + discrepancyRate);
		Debug.Log ("Total time: "+totalTime);
		float accuracy = 1f-discrepancyRate;
		accuracy = Mathf.Clamp(accuracy,0f,1f);
		// The clamped total over maxTime, so slower sequences score higher, up to 1.
		float speed = totalTime / maxTime;
		speed = Mathf.Clamp(speed,0f,1f);
		TriggerInputCompleteEffect(new Color(accumulatedColor.x, accumulatedColor.y, accumulatedColor.z), accuracy, speed);
	}
	
	public void TriggerInputCompleteEffect(Color color, float accuracy, float speed) {
		Debug.Log("Triggering effect");
		Debug.Log("Average color: " + color.ToString() + " Accuracy: " + accuracy + " Speed: " + speed);
		// The hue of the average color is kept; brightness follows speed and saturation follows
		// accuracy, e.g. accuracy 0.6 with the 0.1 to 0.9 range gives 0.58.
		HSBColor hsv = HSBColor.FromColor(color);
		float rangeB = maxBrightness - minBrightness;
		float rangeS = maxSaturation - minSaturation;
		hsv.b = rangeB * speed + minBrightness;
		hsv.s = rangeS * accuracy + minSaturation;
		Debug.Log("Resulting color: " + hsv.ToString());
		Color resultColor = hsv.ToColor();
		GetComponentInChildren<ColorableEntity>().SetColor(new Color[] { resultColor });
		
		animation.Play(anim_Completion);
		
		// Stays locked until Update sees the animation finish.
		GameController.GetInstance().LockInput();
		InitiateFloodFill(resultColor);
	}
	
	public bool CanAddInput() {
		if (inputSequence.Count < inputBinds.Length)
			return true;
		return false;
	}
	
	void LateUpdate () {
		// Runs after the frame's Update calls, so this object faces world forward every frame
		// whatever its parent's rotation.
		nodeTransform.forward = Vector3.forward;
	}
	
	/// <summary>
	/// True only while every slot is filled, which is after completion and before Update clears the
	/// sequence.
	/// </summary>
	public bool IsInProgress() {
		if (inputSequence.Count == inputBinds.Length)
			return true;
		return false;
	}
	
	/// <summary>
	/// Primes the dictionary's LyreNode with the player's current tile color and the new color, and
	/// places a lyre node on the player's tile only if it can spread there.
	/// </summary>
	public void InitiateFloodFill(Color floodColor) {
		Debug.Log("Flooding: "+floodColor);
		GameMap map = GameMap.GetInstance();
		PlayerObject player = GameMap.GetInstance().GetPlayer();
		Color currColor = GameMap.GetInstance().GetGameColorAt(player.game_x, player.game_y);
		
		WorldDictionary.DictionaryEntry lyrenodeEntry = WorldDictionary.GetInstance().GetEntryFor(lyreID);
		LyreNode transitionNode = lyrenodeEntry.tileObject as LyreNode;
		
		transitionNode.floodColor = currColor;
		transitionNode.targetColor = floodColor;

		if (transitionNode != null && transitionNode.CanSpreadTo(map.GetTileAt(player.game_x, player.game_y), currColor)) {
			
			TileBoundObject transition = GameMap.GetInstance().AddSceneryAt(player.game_x, player.game_y, lyreID);
			LyreNode lNode = transition as LyreNode;
			lNode.targetColor = floodColor;
			Debug.Log (lNode.targetColor.ToString ());
			lNode.InitializeFloodFillNode(currColor);
		}
	}
	
	void Update () {
		// Clearing empties the list, so AddInput is accepted again.
		if(inputSequence.Count >= inputBinds.Length)
		{
			if(!animation.isPlaying)
			{
				GameController.GetInstance().UnlockInput();
				ClearInput();
			}
		}
	}
}
