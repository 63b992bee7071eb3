using System;
using System.IO;

namespace Renratix.Util
{
  /// <summary>
  /// A RemoteContentToken holds a URL to download the associated content, as well as some
  /// metadata about that content.
  /// </summary>
  public sealed class RemoteContentToken
  {
    /// <summary>
    /// Equals and GetHashCode compare these five fields only, so an expired token still equals a
    /// fresh one with the same data.
    /// </summary>
    internal readonly string URL;
    internal readonly uint version;
    internal readonly uint crc;
    internal readonly bool hasCRC;
    internal readonly int contentSize;

    // Tokens marked stale indicate they are no longer up to date.
    internal bool stale = false;

    // Construct a token from a JSON response
    private RemoteContentToken(JSONObject jsonObj)
    {
      // Only GenerateToken calls this constructor, and it has already checked that contentURL is
      // present.
      URL = jsonObj.GetString("contentURL");

      // Our api returns escaped JSON containing escaped urls
      URL = URL.Replace("\\/", "/");

      // Url's get encoded as spaces sometimes
      URL = URL.Replace(" ", "+");

      // Without contentVersion the version stays 0, and ToJSON still writes it, so the key
      // reappears as an explicit 0.
      if (jsonObj.ContainsKey("contentVersion"))
      {
        version = (uint)jsonObj.GetNumber("contentVersion");
      }

      // hasCRC tells a missing CRC apart from a CRC that is really 0.
      hasCRC = jsonObj.ContainsKey("contentCRC");
      if (hasCRC)
        crc = (uint)jsonObj.GetNumber("contentCRC");

      // -1 means the size is unknown; ToJSON leaves out contentSize when it is negative, so the
      // key stays absent on a round trip.
      contentSize = -1;
      if (jsonObj.ContainsKey("contentSize"))
        contentSize = (int)jsonObj.GetNumber("contentSize");
    }

    // Build a token from the JSON response.
    // Return the token, and an error message, if something went wrong.
    public static RemoteContentToken GenerateToken(string json, out string error)
    {
      // Standard parse on JSON obj
      return GenerateToken(JSONObject.Parse(json), out error, json);
    }

    // Used by standard parse if custom JSONObject is made.
    // Be sure the object you build contains required information.
    public static RemoteContentToken GenerateToken(JSONObject obj, out string error, string originalJSON = null)
    {
      error = null;

      if (obj == null)
      {
        error = "Invalid JSON: " + originalJSON;
        return null;
      }

      // A server error wins even if the same object also carries a contentURL.
      if (obj.ContainsKey("error"))
      {
        error = obj.GetString("error");
        return null;
      }

      // If the json doesn't have the content URL we're dead
      if (!obj.ContainsKey("contentURL"))
      {
        error = "No URL returned";
        return null;
      }

      // Return our presumably valid token from that JSON
      return new RemoteContentToken(obj);
    }

    /// <summary>
    /// Creates a token for an asset bundle file stored locally under the given path.
    /// Returns null and sets the error if the file does not exist.
    /// </summary>
    public static RemoteContentToken TokenForLocalBundle(string path, string assetBundleName, out string error)
    {
      string localFilePath = Path.Combine(path, assetBundleName);
      if (File.Exists(localFilePath) == false)
      {
        error = "File " + localFilePath + " does not exist";
        return null;
      }
      string localFileURL = "file://" + localFilePath;
      long localFileSize = new FileInfo(localFilePath).Length;
      // The local file is handed on like a server response, with its length on disk as the content
      // size.
      return TokenForURL(localFileURL, localFileSize, assetBundleName, out error);
    }

    // Generates a token as if we'd received it from the server.
    public static RemoteContentToken TokenForURL(string url, long size, string assetBundleName, out string error)
    {
      // This only checks that the manifests are loaded and that the bundle has a valid hash; the
      // hash is never stored in the token.
      UnityEngine.AssetBundleManifest[] assetBundleManifests = AssetBundleLoader.GetAssetBundleManifests();
      if (assetBundleManifests == null)
      {
        error = "Asset Bundle Manifest not loaded";
        return null;
      }
      UnityEngine.Hash128 hash = AssetBundleLoader.GetAssetBundleHash(assetBundleName);
      if (hash.isValid == false)
      {
        error = "Invalid hash " + hash.ToString();
        return null;
      }
      // Tokens built here always get version 1 and never a CRC, so hasCRC is false for them.
      int localVersion = 1;
      JSONObject tokenJson = new JSONObject();
      tokenJson["contentURL"] = new JSONValue(url);
      tokenJson["contentVersion"] = new JSONValue((long)localVersion);
      tokenJson["contentSize"] = new JSONValue(size);
      return GenerateToken(tokenJson, out error);
    }

    public override bool Equals(object obj)
    {
      RemoteContentToken other = obj as RemoteContentToken;
      return other != null &&
             URL.Equals(other.URL) &&
             version == other.version &&
             crc == other.crc &&
             hasCRC == other.hasCRC &&
             contentSize == other.contentSize;
    }

    public override int GetHashCode()
    {
      // XOR of the same fields that Equals compares, so equal tokens always get equal hashes.
      return URL.GetHashCode() ^
             version.GetHashCode() ^
             crc.GetHashCode() ^
             hasCRC.GetHashCode() ^
             contentSize.GetHashCode();
    }

    public override string ToString()
    {
      return ToJSON().ToString();
    }

    public JSONObject ToJSON(JSONObject obj = null)
    {
      if (obj == null)
      {
        obj = new JSONObject();
      }
      obj["contentURL"] = new JSONValue(URL);
      obj["contentVersion"] = new JSONValue((double)version);
      if (hasCRC)
      {
        obj["contentCRC"] = new JSONValue((long)crc);
      }
      if (contentSize >= 0)
      {
        obj["contentSize"] = new JSONValue((long)contentSize);
      }
      return obj;
    }

    // Expire a token to signal that it is no longer valid
    public void ExpireToken()
    {
      stale = true;
    }

    // Check if a token has expired
    public bool IsExpired
    {
      get { return stale; }
    }
  }
}
