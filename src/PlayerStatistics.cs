/*
 * Keeps named numeric statistics in PreviewLabs.PlayerPrefs, each rounded to its entry's decimal
 * places. Initialize indexes the inspector entries by name, attaches each ratio transformation to
 * the entries it reads, and gathers and sorts their achievements. Every SetValue stores the value,
 * then lets the entry complete achievements and rerun its transformations, and then notifies the
 * StatisticChanged listeners. Achievement completions also go out through a separate delegate.
 */
using UnityEngine;
using System.Collections.Generic;
using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class PlayerStatistics : MonoBehaviour
{

    public float           serverNotificationInterval = 30.0f;

    public StatisticEntry[]         statisticEntries;
    public StatisticTransformation[]    statisticTransformations;
    /// <summary>
    /// Filled by Initialize; a duplicate entry name makes Dictionary.Add throw.
    /// </summary>
    public Dictionary<string, StatisticEntry> entryMap = new Dictionary<string, StatisticEntry>();
    private StatisticChanged        _statisticChanged;
    private float                   lastServerNotification;

    public List<Achievement>        achievements = new List<Achievement>();
    private AchievementCompleted    _achievementCompleted;
 
    public const string   serverStringDelimiter     = "^";
    public const string   serverStringSubDelimiter  = "|";
    
    private static PlayerStatistics instance = null;

    public void HandleAchievementCompleted(Achievement achievement)
    {
        if(_achievementCompleted != null)
        {
            _achievementCompleted(achievement);
        }
    }

    public void AddAchievementDelegate(AchievementCompleted achievementCompleted)
    {
        _achievementCompleted += achievementCompleted;
    }
    public void RemoveAchievementDelegate(AchievementCompleted achievementCompleted)
    {
        _achievementCompleted -= achievementCompleted;
    }

    /// <summary>
    /// Calls PostUpdateToServer each time the accumulated time reaches serverNotificationInterval,
    /// every 30 seconds by default.
    /// </summary>
    private void Update()
    {
        lastServerNotification += Time.deltaTime;
        
        if(lastServerNotification >= serverNotificationInterval)
        {
            lastServerNotification = 0;
            PostUpdateToServer();
        }
    }

    public void PostUpdateToServer()
    {
    }
	
	/// <summary>
	/// Each achievement is initialized with the name of the entry that owns it, and the combined
	/// list is sorted with Achievement.CompareAchievements.
	/// </summary>
	public void Initialize()
	{
        
        for(int a = 0; a < statisticEntries.Length; a++)
        {
            StatisticEntry entry = statisticEntries[a];
            
            entry.RegisterTransformations(GetTransformationsFor(entry.name));
            entryMap.Add(entry.name, entry);
            for(int b = 0; b < entry.achievements.Length; b++)
            {
                achievements.Add(entry.achievements[b]);
                entry.achievements[b].Initialize(entry.name);
            }
        }

        achievements.Sort(new System.Comparison<Achievement>(Achievement.CompareAchievements));
	}
    
    private List<StatisticTransformation> GetTransformationsFor(string statName)
    {
        List<StatisticTransformation> transformations = new List<StatisticTransformation>();
        
        for(int a = 0; a < statisticTransformations.Length; a++)
        {
            if(statisticTransformations[a].statisticA == statName || statisticTransformations[a].statisticB == statName)
            {
                transformations.Add(statisticTransformations[a]);
            }
        }

        return transformations;
    }
    
    public Achievement[] GetAchievements()
    {
        return achievements.ToArray();
    }

    public void AddDelegate(StatisticChanged statisticChanged)
    {
        this._statisticChanged += statisticChanged;
    }
    
    public void RemoveDelegate(StatisticChanged statisticChanged)
    {
        this._statisticChanged -= statisticChanged;
    }

    /// <summary>
    /// An unset or unknown key reads as 0, so the first increment of 1 stores 1.
    /// </summary>
    public void IncrementValue(string key, float increment)
    {
        float val = GetValue(key);
        val += increment;
        SetValue(key, val);
    }

    /// <summary>
    /// An unknown key only logs a warning, so nothing is stored and no listener runs. The value is
    /// rounded before it is stored; with one decimal place, 2.46 becomes 2.5.
    /// </summary>
    public void SetValue(string key, float val)
    {
        if(entryMap.ContainsKey(key) == false)
        {
            Debug.LogWarning("No entry for: " + key + " in statistics");
            return;
        }

        StatisticEntry entry = entryMap[key];
        val = (float)System.Math.Round(val, entry.decimalPlaces);
        PlayerPrefs.SetFloat(entry.name, val);
        entry.HandleValueChange(val);

        if(_statisticChanged != null)
        {
            _statisticChanged(entry, val);
        }
    }

    /// <summary>
    /// Returns 0 when the key has no entry or nothing is stored for it yet.
    /// </summary>
    public float GetValue(string key)
    {
        if(HasValue(key) == false)
        {
            return 0.0f;
        }

        StatisticEntry entry = entryMap[key];
        float val = PlayerPrefs.GetFloat(entry.name);
        val = (float)System.Math.Round(val, entry.decimalPlaces);
        return val;
    }

    public bool HasValue(string key)
    {
        if(entryMap.ContainsKey(key) == false)
        {
            return false;
        }

        StatisticEntry entry = entryMap[key];
        return PlayerPrefs.HasKey(entry.name);
    }

    public static void ClearInstance()
    {
        instance = null;
    }

    /// <summary>
    /// Logs a warning and returns null when no instance exists in the scene.
    /// </summary>
    public static PlayerStatistics GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType(typeof(PlayerStatistics)) as PlayerStatistics;
        }
        
        if (instance == null)
        {
            Debug.LogWarning("Could not find player statistics module - Quel catastrophe!");
        }
        return instance;
    }

    [System.Serializable]
    public class StatisticEntry
    {
        public string name;
        public bool alertOnChange;
        public bool trackStatistic;
        public bool sendToServer;

        public Achievement[] achievements;

        public int decimalPlaces = 1;
        
		private List<StatisticTransformation> registeredTransformations = new List<StatisticTransformation>();

        public void RegisterTransformations(List<StatisticTransformation> registeredTransformations)
        {
			this.registeredTransformations = registeredTransformations;
        }

        /// <summary>
        /// Gives the name and the rounded value joined by "|", or 0 if nothing is stored; for
        /// example, a value of 12.5 gives name|12.5.
        /// </summary>
        public string ToServerString()
        {
            float val = 0.0f;
            if(PlayerPrefs.HasKey(name) == true)
            {
                val = PlayerPrefs.GetFloat(name);
            }

            val = (float)System.Math.Round(val, decimalPlaces);
            return name + PlayerStatistics.serverStringSubDelimiter + val;
        }
        
        /// <summary>
        /// Each achievement that is not yet achieved and whose achievementValue is at or below the
        /// new value is logged to analytics, completed and reported. Null slots are skipped.
        /// </summary>
        public void HandleValueChange(float val)
        {
            for(int a = 0; a < achievements.Length; a++)
            {
                if(achievements[a] == null)
                {
                    continue;
                }

                if(achievements[a].HasBeenAchieved() == true)
                {
                    continue;
                }

                if(achievements[a].achievementValue <= val)
                {
                    GoogleAnalyticsHelper.LogEvent("Cube & Star", "Achievements", name, GameController.GetInstance().playerID, (int)(PlayerStatistics.GetInstance().GetValue(name)));
                    achievements[a].Complete();
                    PlayerStatistics.GetInstance().HandleAchievementCompleted(achievements[a]);
                }
            }

			// Runs every ratio that reads this statistic. Apply stores its result through
			// SetValue, so the target entry's own achievements, transformations and listeners run
			// in turn.
			for(int s = 0; s < registeredTransformations.Count; s++)
			{
				registeredTransformations[s].Apply();
			}
        }
    }
    
    [System.Serializable]
    public class StatisticTransformation
    {
        /// <summary>
        /// statisticA is the dividend and statisticB the divisor; the result goes to
        /// targetStatistic.
        /// </summary>
        public string statisticA, statisticB, targetStatistic;
        public TransformationType transformationType;
        
        public void Apply()
        {
            // Both operands read as 0 when unset; a zero divisor stores 0. For example 3 / 4 stores
            // 0.75, before rounding.
            float dividend = PlayerStatistics.GetInstance().GetValue(statisticA);
            float divisor = PlayerStatistics.GetInstance().GetValue(statisticB);

            switch(transformationType)
            {
                case TransformationType.As_Percentage:
                {
                    PlayerStatistics.GetInstance().SetValue(targetStatistic, divisor == 0 ? 0 : dividend / divisor);
                }
                break;
            }
        }

        public enum TransformationType
        {
            As_Percentage
        }
    }
}
