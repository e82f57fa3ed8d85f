/*
 * Serves dialogue lines for named entities, either from a generator mapped to the entity name or
 * from a static DialogueUnit whose lines are picked at random or in order. Incremental progress is
 * stored in PlayerPrefs under the entity name plus "_DIALOGUE" (the next index) and
 * "_DIALOGUE_COMPLETED" (the entry count when the list last finished). The reset and completion
 * methods read and write these keys. Initialize rebuilds both lookups from the inspector arrays,
 * and GetInstance finds the scene's manager and initializes it lazily.
 */
using UnityEngine;
using System.Collections.Generic;
using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class DialogueManager : MonoBehaviour
{
    public DialogueUnit[] dialogue;
    public GeneratorMapping[] generatorMappings;

    Dictionary<string, DialogueGenerator> generatorDictionary = new Dictionary<string, DialogueGenerator>();
    Dictionary<string, DialogueUnit> dialogueDictionary = new Dictionary<string, DialogueUnit>();

    public void ResetDialogue(string entityName)
    {
        string saveKey = entityName + "_DIALOGUE";
        PlayerPrefs.SetInt(saveKey, 0);
    }

    public void ResetDialogueCompleted(string entityName)
    {
        string saveKey = entityName + "_DIALOGUE_COMPLETED";
        PlayerPrefs.SetInt(saveKey, 0);
    }

    int GetDialogueCountFor(string entityName)
    {
       if(dialogueDictionary.ContainsKey(entityName))
       {
            return dialogueDictionary[entityName].dialogueEntries.Length;
       }

       return 0;
    }

    /// <summary>
    /// True only when the completion key exists and its stored count reaches the entity's entry
    /// count; an entity without a DialogueUnit counts 0 entries, so any stored key makes it
    /// complete.
    /// </summary>
    public bool IsDialogueCompleted(string entityName)
    {
         string saveKey = entityName + "_DIALOGUE_COMPLETED";
         if(PlayerPrefs.HasKey(saveKey))
         {
             int totalDialogue = GetDialogueCountFor(entityName);
             int entriesCompleted = PlayerPrefs.GetInt(saveKey);

             if(entriesCompleted >= totalDialogue)
             {
                 return true;
             }

             return false;
         }

         return false;
    }

    void Awake()
    {
        if(IsInitialized())
        {
            return;
        }

        Initialize();
    }
    

    public bool IsInitialized()
    {
        return dialogueDictionary.Count > 0;
    }

    void OnEnable()
    {
        Initialize();
    }

    void Initialize()
    {
        // Clearing first lets Awake, OnEnable and GetInstance each rebuild without re-adding keys
        // that already exist.
        generatorDictionary.Clear();
        dialogueDictionary.Clear();

        // Entity names must be unique within the generator mappings and within the dialogue units,
        // since Dictionary.Add throws on a duplicate key.
        for(int i = 0; i < generatorMappings.Length; i++)
        {
            GeneratorMapping mapping = generatorMappings[i];
             for (int j = 0; j < mapping.entityNames.Length; j++)
            {
                generatorDictionary.Add(mapping.entityNames[j], mapping.generator);
            }
        }

        for (int i = 0; i < dialogue.Length; i++)
        {
            dialogueDictionary.Add(dialogue[i].entityName, dialogue[i]);
        }
    }

    public Dialogue.DialogueEntry GetDialogue(IDialogueRecipient dialogueRecipient)
    {
        string recipientName = dialogueRecipient.GetRecipientName();
        // A recipient with a mapped generator gets generated dialogue; otherwise the string
        // overload runs without a recipient and falls back to the static unit or an empty red
        // entry.
        if(generatorDictionary.ContainsKey(recipientName))
        {
            return generatorDictionary[recipientName].GenerateDialogueFor(dialogueRecipient);
        }

        Debug.LogWarning("No entry for: " + recipientName);

        return GetDialogue(recipientName);
    }

    public string GetDialogueEntry(string entityName, out int index)
    {
        if(dialogueDictionary.ContainsKey(entityName))
        {
            DialogueUnit unit = dialogueDictionary[entityName];
            // Random.Range with ints excludes the upper bound, so a non-empty list always yields a
            // valid index; an entity with no unit gets "Null" and index 0.
            index = Random.Range(0, unit.dialogueEntries.Length);
            return unit.dialogueEntries[index];
        }

        index = 0;
        return "Null";
    }

    public string GetDialogueEntry(string entityName, int index)
    {
        if(dialogueDictionary.ContainsKey(entityName))
        {
            DialogueUnit unit = dialogueDictionary[entityName];
            // The caller must pass an index inside the entity's entry list.
            return unit.dialogueEntries[index];
        }
        
        return "Null";
    }

    public Dialogue.DialogueEntry GetDialogue(string entityName)
    {
        return GetDialogue(entityName, null);
    }

    public Dialogue.DialogueEntry GetDialogue(string entityName, IDialogueRecipient dialogueRecipient)
    {
        if(dialogueRecipient != null && generatorDictionary.ContainsKey(entityName))
        {
            return generatorDictionary[entityName].GenerateDialogueFor(dialogueRecipient);
        }
        else if (dialogueDictionary.ContainsKey(entityName))
        {
            return dialogueDictionary[entityName].GetDialogueEntry();
        }

        return new Dialogue.DialogueEntry(string.Empty, Color.red);
    }

    public string AllEntries()
    {
        string entries = string.Empty;
        foreach(string key in dialogueDictionary.Keys)
        {
            // Every key, including the last, is followed by ", ".
            entries += key + ", ";
        }

        return entries;
    }

    public string[] GetAllDialogue(string entityName)
    {
        if(dialogueDictionary.ContainsKey(entityName))
        {
            return dialogueDictionary[entityName].dialogueEntries;
        }

        return new string[] { "I have no comment at this time." };
    }

    static DialogueManager instance = null;
    
    public static void ClearInstance()
    {
        instance = null;
    }

    public static DialogueManager GetInstance()
    {
        if(instance == null)
        {
            instance = FindObjectOfType(typeof(DialogueManager)) as DialogueManager;
        }

        // IsInitialized checks only the dialogue units, so with none defined this reinitializes on
        // every call.
        if(!instance.IsInitialized())
        {
            instance.Initialize();
        }

        return instance;
    }

    [System.Serializable]
    public class DialogueUnit
    {
        public string entityName;
        public string[] dialogueEntries;
        public Color dialogueColor;
        public DialogueType dialogueType = DialogueType.Random;

        public enum DialogueType { Random, Incremental }

        public Dialogue.DialogueEntry GetDialogueEntry()
        {
            if(dialogueEntries.Length == 0)
            {
                return new Dialogue.DialogueEntry("No comment", Color.red);
            }

            if(dialogueType == DialogueType.Random)
            {
                return new Dialogue.DialogueEntry(dialogueEntries[Random.Range(0, dialogueEntries.Length)], dialogueColor);
            }
            else
            {
                // For example, with three entries and a stored index of 2, entry 2 is returned and
                // the index becomes 3. The completion key is then set to 3, and the stored index
                // wraps to 0 for the next call.
                int index = 0;
                string saveKey = entityName + "_DIALOGUE";
                if(PlayerPrefs.HasKey(saveKey))
                {
                    index = PlayerPrefs.GetInt(saveKey);
                }

                // A stored index past the end of the list, as after entries are removed, restarts
                // the sequence at 0.
                if(index >= dialogueEntries.Length)
                {
                    Debug.LogWarning("Resetting index count for: " + entityName + " exceeds entry length: " + index + " >= " + dialogueEntries.Length);
                    index = 0;
                    PlayerPrefs.SetInt(saveKey, 0);
                }

                string entry = dialogueEntries[index];
                index++;

                if(index >= dialogueEntries.Length)
                {
                    string completedKey = entityName + "_DIALOGUE_COMPLETED";
                    PlayerPrefs.SetInt(completedKey, index);
                    index = 0;
                }

                PlayerPrefs.SetInt(saveKey, index);
               
                return new Dialogue.DialogueEntry(entry, dialogueColor);
            }
        }
    }

    [System.Serializable]
    public class GeneratorMapping
    {
         public string[] entityNames;
         public DialogueGenerator generator;
    }
}
