/*
 * Base component for alerts whose virtual methods do nothing; DisplayAlert returns null, so
 * subclasses supply real behaviour.
 */
using System;
using UnityEngine;

namespace Renratix.Util {
    public class AlertDisplayer : MonoBehaviour {
        public virtual object DisplayAlert(string message, string title, Action dismissed = null, bool showOK = true) {
            return null;
        }

        public virtual void DismissAlert(object obj) {
            
        }
    }
}
