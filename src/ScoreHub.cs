/*
 * Shows scores per pickup type. Each ScoreEntry looks up its type's mapping in WorldMap and writes
 * the printable score and the total into optional text meshes. Showing refreshes every entry;
 * hiding also brings back the score indicator.
 */
using UnityEngine;

public class ScoreHub : UIElement {
	
	[System.Serializable]
	public class ScoreEntry
	{
		public PickupType pickupType;
		public TextMesh scoreText;
		public TextMesh totalText;
		
		public void SetScore()
		{
			WorldMap.PickupScoreMappings mapping = WorldMap.GetInstance().GetMappingForType(pickupType);
			if(mapping == null)
			{
				// A pickup type with no mapping leaves both texts unchanged.
				return;
			}
			if(scoreText != null)
			{
				float printableScore = mapping.GetPrintableScore();
				scoreText.text = "" + printableScore;
			}
			if(totalText != null)
			{
				float total = mapping.GetTotal();
				// Rounded to two decimals, so 3.14159 displays as 3.14.
				totalText.text = "" + System.Math.Round(total, 2);
			}
		}
	}
	
	public ScoreEntry[] scoreEntries;
	
	public ScoreEntry GetEntryForPickupType(PickupType pickupType)
	{
		for(int i = 0; i < scoreEntries.Length; i++)
		{
			// With duplicate pickup types the first entry wins; if none matches, the method
			// returns null.
			if(scoreEntries[i].pickupType == pickupType)
			{
				return scoreEntries[i];
			}
		}
		return null;
	}
	
	
	public override void OnShow(float lifeTime)
	{
		InitializeScores();
	}
	
	public override void OnHide(bool immediately)
	{
		base.OnHide(immediately);
		uiLayout.ShowScoreIndicator();
	}
	
	public void InitializeScores()
	{
		for(int i = 0; i < scoreEntries.Length; i++)
		{
			scoreEntries[i].SetScore();
		}
	}
}
