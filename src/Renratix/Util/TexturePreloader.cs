/*
 * A Unity component that works out whether texture preloading succeeded and publishes the result.
 * It first reads an optional local preload flag from static properties, found by reflection under
 * the names held in its string fields. It then requires the hash returned by a static Java method
 * to equal TextureHash. The combined result is stored in a static flag and also as 1 or 0 in an
 * evaluator variable.
 */
using Renratix.Evaluator;
using System;
using UnityEngine;

namespace Renratix.Util {
  public class TexturePreloader : MonoBehaviour {
    public string NativePreloaderClass;
    public string TextureHash;
    public string NativePreloadMethod;
    public string LocalPreloaderClass;
    public string LocalPreloadGetter;
    public string LocalPreloadAvailable;
    public string SuccessVariableName;
    public bool LocalTexturePreloadSuccess;

    private void DoInitialization() {
      
      // Optional preloading hook, looked up by reflection
      Type LocalPreloaderType = Type.GetType(LocalPreloaderClass);
      if (LocalPreloaderType != null) {
        bool preloadAvailable = LocalPreloaderType.GetProperty(LocalPreloadAvailable) != null &&
                                (bool)LocalPreloaderType.GetProperty(LocalPreloadAvailable).GetValue(null, null);
        if (preloadAvailable) {
          LocalTexturePreloadSuccess = (bool)LocalPreloaderType.GetProperty(LocalPreloadGetter).GetValue(null, null);
        }
        else {
          LocalTexturePreloadSuccess = true; // non-existent preloading should not give false negatives.
        }
      }

      // Native preloading check
      using (AndroidJavaClass nativePreloader = new AndroidJavaClass(NativePreloaderClass)) {
        // The &= lets a hash mismatch force false, but a match can never turn an earlier false
        // result into true.
        LocalTexturePreloadSuccess &= TextureHash == nativePreloader.CallStatic<string>(NativePreloadMethod);
      }

      TexturePreloadSuccess = LocalTexturePreloadSuccess;

      EvaluatorVariables.Instance[SuccessVariableName] = TexturePreloadSuccess ? 1 : 0;
    }

    public static bool TexturePreloadSuccess = true;
  }
}
