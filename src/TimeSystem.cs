/*
 * Cycles the scene's lighting through timePhases. Each phase lasts phaseDuration seconds and then
 * blends over phaseTransitionTime seconds into the next phase, wrapping to the first after the
 * last. The blend sets the light, fog and ambient colour, and when it finishes it tells GameMap
 * the new time of day. The phase index and timer are saved through StorageMap whenever the index
 * is set, and on pause and quit. Initialize restores them from the saved entry or starts at phase
 * 0.
 */
using UnityEngine;

public class TimeSystem : MonoBehaviour, ISaveable
{
    public TimePhase[]      timePhases;

    public float            phaseDuration = 120.0f;
    public float            phaseTransitionTime = 10.0f;
    public float            currentPhaseTimer;
    
    public float            currentPhaseTransitionTime;

    public Light            targetLight;

    private static TimeSystem instance = null;
    
    private int _currentPhase;
    /// <summary>
    /// Wraps to 0 when set past the last phase and saves the entry each time it is set. With four
    /// phases, adding 1 to index 3 stores 0.
    /// </summary>
    private int currentPhase
    {
        get
        {
            return _currentPhase;
        }
        set
        {
            _currentPhase = value;
            if(_currentPhase >= timePhases.Length)
            {
                _currentPhase = 0;
            }

            StorageMap.SaveEntryFor(this);
            Debug.Log("After saving storage map: " + StorageMap.HasEntryFor(this));
        }
    }

    private TimePhase currentTimePhase;
    private TimePhase targetTimePhase;

    public void FinalizeTransition(TimeOfDay timeOfDay)
    {
        GameMap.GetInstance().HandleTimeOfDayChange(timeOfDay);
    }

    public TimeOfDay GetTimeOfDay()
    {
        return currentTimePhase.timeOfDay;
    }

    /// <summary>
    /// At n = 1 the target phase is applied whole, which also sets the fog switch. Before that, fog
    /// density blends through GetFogDensity, so a fogless side counts as 0, and the fog switch
    /// changes during the blend only when b has fog.
    /// </summary>
    public void Lerp(TimePhase a, TimePhase b, float n)
    {
        if(n == 1.0f)
        {
            b.Apply(targetLight);
            return;
        }

        if(targetLight != null)
        {
            targetLight.intensity   = Mathf.Lerp(a.lightIntensity, b.lightIntensity, n);
            targetLight.color       = Color.Lerp(a.lightColor, b.lightColor, n);
        }

        RenderSettings.fogDensity   = Mathf.Lerp(a.GetFogDensity(), b.GetFogDensity(), n);
    
        if(b.fogEnabled == true)
        {
            RenderSettings.fog          = true;
            RenderSettings.fogColor     = Color.Lerp(a.fogColor, b.fogColor, n);
            RenderSettings.ambientLight = Color.Lerp(a.ambientLight, b.ambientLight, n);
        }
        else
        {
            RenderSettings.ambientLight = Color.Lerp(a.ambientLight, b.ambientLight, n);
        }
    }
    
	/// <summary>
	/// Without a saved entry, SetTimePhase(0) sets the current phase directly, because none is set
	/// yet, and its lighting is applied at once.
	/// </summary>
	public void Initialize()
	{
        Debug.Log("Has entry for time system? " + StorageMap.HasEntryFor(this));
        if(StorageMap.HasEntryFor(this) == true)
        {
            string saveString = StorageMap.GetEntryFor(this);
            FromSaveString(saveString);
        }
        else
        {
            SetTimePhase(0);
            currentTimePhase.Apply(targetLight); 
        }
	}

    public void SetTimePhase(int timePhase)
    {
       SetTimePhase(timePhase, 0.0f);
    }

    /// <summary>
    /// The first call picks the current phase; later calls pick a target, which UpdateTimeSystem
    /// then blends toward.
    /// </summary>
    public void SetTimePhase(int timePhase, float phaseTime)
    {
        if(currentTimePhase == null)
        {
            currentTimePhase = timePhases[timePhase];
        }
        else
        {
            targetTimePhase = timePhases[timePhase];
        }
        
        currentPhaseTimer = phaseTime;
        currentPhase = timePhase; 
        currentPhaseTransitionTime = 0.0f;
    }

    /// <summary>
    /// The setter wraps and saves the index, and SetTimePhase then makes that phase the blend
    /// target and resets both timers.
    /// </summary>
    public void IncrementTimePhase()
    {
        currentPhase += 1;
        SetTimePhase(currentPhase);
        GameMap.GetInstance().ProcessTimeChange();
    }

    private void Update()
    {
        if(GameController.GetInstance().currentGamePhase == GameController.GamePhase.Game)
        {
            UpdateTimeSystem(Time.deltaTime);
        }
    }

	/// <summary>
	/// While a target is set, only the blend advances. Its time is clamped so progress reaches
	/// exactly 1; for example, with 10 seconds, an accumulated 10.2 becomes 10, progress becomes 1,
	/// and the target becomes current. Otherwise the phase timer runs until phaseDuration starts
	/// the next phase.
	/// </summary>
	public void UpdateTimeSystem(float deltaTime)
	{
        if(targetTimePhase != null)
        {
            currentPhaseTransitionTime += deltaTime;

            if(currentPhaseTransitionTime > phaseTransitionTime)
            {
                currentPhaseTransitionTime = phaseTransitionTime;
            }

            float progress = currentPhaseTransitionTime / phaseTransitionTime;
            Lerp(currentTimePhase, targetTimePhase, progress);
        
            if(progress == 1.0f)
            {
                FinalizeTransition(targetTimePhase.timeOfDay);
                currentTimePhase = targetTimePhase;
                targetTimePhase = null;
            }
        }
        else
        {
		    currentPhaseTimer += deltaTime;
        
            if(currentPhaseTimer >= phaseDuration)
            {
                currentPhaseTimer = 0;
                IncrementTimePhase();
            }
        }
	}

    public static void ClearInstance()
    {
        instance = null;
    }

    public static TimeSystem GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType(typeof(TimeSystem)) as TimeSystem;
         }
         return instance; 
    }

#region ISaveable implementation
    void OnApplicationPause(bool pause)
    {
        if(pause == true)
        {
            StorageMap.SaveEntryFor(this);
        }
    }

    void OnApplicationQuit()
    {
        StorageMap.SaveEntryFor(this);
    }
    
    public string GetKey()
    {
        return "_TS";
    }

    /// <summary>
    /// The saved text is "phase|timer". A segment that fails to parse leaves that value at 0, and
    /// the restored phase's lighting is applied at once.
    /// </summary>
    public void FromSaveString(string saveString)
    {
        string[] segments = saveString.Split('|');
        int.TryParse(segments[0], out _currentPhase);
        float.TryParse(segments[1], out currentPhaseTimer);
        SetTimePhase(_currentPhase, currentPhaseTimer);
        currentTimePhase.Apply(targetLight);

        Debug.Log("Time system from save string: " + saveString + " Current phase: " + _currentPhase);
    }

    /// <summary>
    /// Keeps two decimals of the timer; for example, phase 2 at 45.3712 seconds gives "2|45.37".
    /// </summary>
    public string ToSaveString()
    {
        float val = (float)System.Math.Round(currentPhaseTimer, 2);
        string saveString = currentPhase + "|" + val;
        Debug.Log("Saving time system: " + saveString);
        return saveString;
    }

    public bool IsSaveable()
    {
        return true;
    }
#endregion

    [System.Serializable]
    public class TimePhase
    {
        public TimeOfDay    timeOfDay;
        public Color        ambientLight;
        public bool         fogEnabled;
        public Color        fogColor;
        public float        fogDensity;
        public float        lightIntensity;
        public Color        lightColor;

        /// <summary>
        /// Fog that is switched off counts as a density of 0 when blending.
        /// </summary>
        public float GetFogDensity()
        {
            if(fogEnabled == false)
            {
                return 0.0f;
            }

            return fogDensity;
        }

        public void Apply(Light targetLight)
        {
            RenderSettings.fog          = fogEnabled;
            RenderSettings.fogColor     = fogColor;
            RenderSettings.fogDensity   = fogDensity;
            RenderSettings.ambientLight = ambientLight;

            if(targetLight != null)
            {
                targetLight.intensity   = lightIntensity;
                targetLight.color       = lightColor;
            }
        }
    }
}
