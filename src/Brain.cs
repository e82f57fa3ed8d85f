/*
 * Holds four serializable play counters for one object, updates them as pickups, interactions and
 * coloring occur, pushes them with a fixed emotion label to a BrainHub display, and converts them
 * to and from a delimited save string.
 */
using System.Text;
using UnityEngine;

[System.Serializable]
public class Brain
{
    public int starsCollected = 0;
    public int colorsCollected = 0;
    public int squaresColored = 0;
    public int objectsInteracted = 0;

    public void BindToHub(TileBoundObject tbo, BrainHub hub)
    {
        Debug.LogWarning("Binding brain: " + tbo.name);
        hub.InitializeHubToObject(tbo.objectName, GetCurrentEmotion(), starsCollected, colorsCollected, squaresColored, objectsInteracted);
    }

    public string GetCurrentEmotion()
    {
        return "Neutral";
    }
    
    public void IncrementSquaresColored(int increment)
    {
        squaresColored += increment;
    }

    /// <summary>
    /// A null pickup is ignored, and pickup types other than Color_Orb and Star change no counter.
    /// </summary>
    public void ProcessPickup(PickupObject po)
    {
        if (po == null)
        {
            return;
        }

        if(po.pickupType == PickupType.Color_Orb)
        {
            colorsCollected++;

        }
        else if (po.pickupType == PickupType.Star)
        {
            starsCollected++;
            
        }
    }

    public void IncrementInteractions()
    {
        objectsInteracted++;
    }

    /// <summary>
    /// Writes stars, colors, squares and interactions in the order BrainFromString reads them back;
    /// for example 3, 1, 12, 0 with ";" gives "3;1;12;0".
    /// </summary>
    public string BrainToString(string delimiter)
    {
        StringBuilder brainString = new StringBuilder();
        brainString.Append(starsCollected);
        brainString.Append(delimiter);
        brainString.Append(colorsCollected);
        brainString.Append(delimiter);
        brainString.Append(squaresColored);
        brainString.Append(delimiter);
        brainString.Append(objectsInteracted);
        return brainString.ToString();
    }

    /// <summary>
    /// Needs at least four fields, and a field that fails to parse leaves its counter at 0.
    /// </summary>
    public void BrainFromString(string saveString, char delimiter)
    {
        string[] stats = saveString.Split(delimiter);
        int.TryParse(stats[0], out starsCollected);
        int.TryParse(stats[1], out colorsCollected);
        int.TryParse(stats[2], out squaresColored);
        int.TryParse(stats[3], out objectsInteracted);
    }
}
