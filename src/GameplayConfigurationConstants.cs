/*
 * Keeps one shared set of gameplay constants, which is created on first access through Instance.
 * Initialize loads it through the manager from the save slot stored in player prefs, and
 * ResetToDefaults and LoadFromInstance replace the shared instance directly.
 */
using Renratix.Util;
using UnityEngine;

[System.Serializable]
public class GameplayConfigurationConstants : DefaultGameplayConfigurationConstants
{
  private static GameplayConfigurationConstants instance;

  public static GameplayConfigurationConstants Instance
  {
    get
    {
      if (instance == null)
      {
        Initialize();
      }
      
      return instance;
    }
  }

  public static void Initialize()
  {
    // When no slot was ever saved, -1 is passed.
    var saveSlot = PlayerPrefs.GetInt("GameplayConfigurationConstantsSaveSlot", -1);
    instance = GameplayConfigurationConstantsManager.Initialize<GameplayConfigurationConstants>(saveSlot);
  }

  public override GameplayConfigurationConstantsManager.IConstants ResetToDefaults()
  {
    instance = new GameplayConfigurationConstants();
    return instance;
  }

  public override GameplayConfigurationConstantsManager.IConstants LoadFromInstance(GameplayConfigurationConstantsManager.IConstants loadedInstance)
  {
    var castInstance = loadedInstance as GameplayConfigurationConstants;

    // A null or differently typed loaded instance falls back to fresh defaults, so this path never
    // stores null.
    if (!(loadedInstance is GameplayConfigurationConstants))
    {
      castInstance = new GameplayConfigurationConstants();
    }

    instance = castInstance;
    return castInstance;
  }
}
