/*
 * Forwards JSON-related log and error messages to Unity's Debug.Log and Debug.LogError.
 */
using UnityEngine;

namespace Renratix {   
    internal static class JSONLogger {

        public static void Log(string str) {
            Debug.Log (str);
        }
        
        public static void Error(string str) {
            Debug.LogError (str);
        }

    } //JSONLogger
} //Renratix
