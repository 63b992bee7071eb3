/*
 * Holds fixed build settings for other code to read: the asset bundle scales, extra bundles and
 * compression settings, and the build number, date, name, beta flag and builder.
 */
using System;
using System.Collections.Generic;

public class AssetBundleBuildInfo
{
  public static readonly float[] BundleScales = new float[]
  {
    1f, 0.5f, 0.25f,
  };

  public static readonly string[] ExtraBundles = new string[]
  {

  };

  public const int BundleManifestCount = 0
    ;

  public static readonly Dictionary<string, Renratix.Util.AssetBundleCompression> AssetBundleCompressionSettings =
    new Dictionary<string, Renratix.Util.AssetBundleCompression>()
    {
    };
}

public class BuildInfo
{
  public const int BuildNumber = 0;
  /// <summary>
  /// BuildDate is built from a raw tick count once, when the type is first used.
  /// </summary>
  public static readonly DateTime BuildDate = new DateTime(636827345873856380);
  public const string BuildName = "google";
  public const bool Beta = false;
  public const string BuildComputer = "Build iMac";
  public static readonly string Builder = BuildComputer;
}
