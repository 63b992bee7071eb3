/// <summary>
/// Maps each Classifications value to bundle settings held in parallel arrays, indexed by the
/// enum's integer value. Each array therefore needs one entry per enum member, in the same order.
/// </summary>
public static class SceneClassificationInfo
{
  static readonly string[] Names = new string[] 
  {
    "mainscenes",
    "mainassets",
  };

  static readonly bool[] ReadOnLaunch = new bool[]
  {
    true,
    true,
  };

  static readonly bool[] Resizable = new bool[]
  {
    true,
    true,
  };

  static readonly bool[] LoadAsScenes = new bool[]
  {
    true,
    false
  };

  static readonly bool[] Remote = new bool[]
  {
    false,
    false,
  };

  public const uint SharedAssetBundleCRC = 1;

  public static uint GetCRC(this Classifications c, float scale)
  {
      // Both the classification and the scale are ignored, so every bundle reports the same shared
      // CRC.
      return SharedAssetBundleCRC;
  }

  public static string GetFileName(this Classifications c)
  {
    return Names[(int)c];
  }

  public static bool IsResizable(this Classifications c)
  {
    return Resizable[(int)c];
  }

  public static bool IsRemote(this Classifications c)
  {
    return Remote[(int)c];
  }

  public static bool CanLoadAsScenes(this Classifications c)
  {
    return LoadAsScenes[(int)c];
  }

  public static bool ShouldReadOnLaunch(this Classifications c)
  {
    // A remote bundle is never read on launch, whatever its ReadOnLaunch entry. For example,
    // LocalScene is not remote and its entry is true, so it is read.
    return !c.IsRemote() && ReadOnLaunch[(int)c];
  }

  public enum Classifications
  {
    LocalScene = 0,
    LocalAsset = 1,
  }
}
