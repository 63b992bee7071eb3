/*
 * Gives the app one process-wide hub for lifecycle and native-bridge events. Static initialization
 * builds the singleton, which creates a persistent AragogBehaviour GameObject and reads the launch
 * URL from a Java bridge class. Unity then calls the behaviour's pause, focus and quit hooks,
 * which raise the matching events. Pause and shutdown handlers can carry a priority so they run
 * before or after the plain event subscribers. NativeCallback receives a JSON string naming a
 * callback, which is looked up in a persistent or a one-shot dictionary keyed by that name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using Renratix.Util;

namespace Renratix.Util {
    public class Aragog {
        /// <summary>
        /// Built during static initialization, so the first touch of the class creates the
        /// GameObject and calls into Java.
        /// </summary>
        private static readonly Aragog instance = new Aragog();

        public static Aragog Instance {
            get { return instance; }
        }
        AragogBehaviour behaviour;

        /// <summary>
        /// Keyed by non-zero int priority in ascending order, each value a combined Action;
        /// priority-0 handlers live on the OnPause and OnShutdown events instead.
        /// </summary>
        SortedList onShutdownActions = new SortedList();
        SortedList onPauseActions = new SortedList();

        private Aragog() {
            InitializeAragogBehaviour();
        }

        public string LastHandledURL = null;

        void InitializeAragogBehaviour() {
            behaviour = new GameObject("Aragog").AddComponent<AragogBehaviour>();
            LastHandledURL = GetLastHandledURL();
        }

        static string GetLastHandledURL() {
            // Reads a static field of the Java bridge class; each call creates and disposes its
            // own class handle.
            using (var helper = new AndroidJavaClass("com.valdarel.unityjavabridge.LaunchFromURL")) {
                return helper.GetStatic<string>("launchURL");
            }
        }

        public event Action OnPause;
        public event Action OnResume;
        public event Action OnFocus;
        public event Action OnUnfocus;
        public event Action OnShutdown;
        /// <summary>
        /// Raised by HandleURL with the newly read launch URL.
        /// </summary>
        public event Action<string> OnHandleURL;

        /* Actions with a negative priority are called before the default (priority 0) handlers,
         * actions with a positive priority after them. Non-zero priorities run in ascending order.
         */ 
        public void RunOnPause(Action action, int priority = 0) {
            AddPrioritizedRun(action, onPauseActions, ref OnPause, priority);
        }

        public void RemoveRunOnPause(Action action, int priority = 0) {
            RemovePrioritizedRun(action, onPauseActions, ref OnPause, priority);
        }

        public void RunOnShutdown(Action action, int priority = 0) {
            AddPrioritizedRun(action, onShutdownActions, ref OnShutdown, priority);
        }

        public void RemoveRunOnShutdown(Action action, int priority = 0) {
            RemovePrioritizedRun(action, onShutdownActions, ref OnShutdown, priority);
        }

        /// <summary>
        /// Priority 0 goes onto the event passed by ref; other priorities are chained onto that
        /// key's list entry, so several actions can share a priority and run in registration order.
        /// </summary>
        static void AddPrioritizedRun(Action action, SortedList list, ref Action defaultAction, int priority) {
            if (priority == 0) {
                defaultAction += action;
            } else if (list.ContainsKey(priority)) {
                Action currentAction = (Action)list[priority];
                if (currentAction == null) {
                    currentAction = action;
                } else {
                    currentAction += action;
                }
                list[priority] = currentAction;
            } else {
                list[priority] = action;
            }

        }
        /// <summary>
        /// The key stays in the list after removal, possibly with a null value, which Invoke skips;
        /// for priority 0 the list lookup finds nothing because AddPrioritizedRun never stores key
        /// 0.
        /// </summary>
        static void RemovePrioritizedRun(Action action, SortedList list, ref Action defaultAction, int priority) {
            if (priority == 0) {
                defaultAction -= action;
            }
            if (list.ContainsKey(priority)) {
                Action currentAction = (Action)list[priority];
                if (currentAction != null) {
                    currentAction -= action;
                    list[priority] = currentAction;
                }
            }
        }

        public void SimulateHandleURL(string url) {
        }


        // callbacks keyed by method name
        Dictionary<string, Action<Dictionary<string, object>>> Callbacks;
        /// <summary>
        /// Both dictionaries are created lazily by GetCallbackDictionary and set back to null by
        /// ForAllCallbacks when emptied, so null means no callbacks of that kind.
        /// </summary>
        Dictionary<string, Action<Dictionary<string, object>>> OneShotCallbacks;

        public string RegisterOneShotCallback(Action<Dictionary<string, object>> callback) {
            return RegisterUniqueCallback(callback, true);
        }

        public string RegisterUniqueCallback(Action<Dictionary<string, object>> callback, bool oneShot = false) {
            string methodName;
            Dictionary<string, Action<Dictionary<string, object>>> callbackDict = GetCallbackDictionary(oneShot);
            // Draws GUIDs until one is unused in the chosen dictionary; that string is the name an
            // incoming message field must carry to reach this callback.
            do {
                methodName = Guid.NewGuid().ToString();
            } while (callbackDict.ContainsKey(methodName));
            callbackDict[methodName] = callback;

            return methodName;
        }

        public void RegisterCallback(string methodName, Action<Dictionary<string, object>> callback, bool oneShot = false) {
            Dictionary<string, Action<Dictionary<string, object>>> callbackDictionary = GetCallbackDictionary(oneShot);
            // Delegate.Combine puts the new callback first, so callbacks sharing a name run newest
            // first; with no existing entry the result is just the new callback.
            Action<Dictionary<string, object>> newCallback = (Action<Dictionary<string, object>>)Delegate.Combine(callback, callbackDictionary.Get(methodName, null));
            callbackDictionary[methodName] = newCallback;
        }

        public void UnregisterCallback(string methodName, Action<Dictionary<string, object>> callback) {
            // Removes the callback from both dictionaries and drops a name whose chain becomes
            // empty.
            ForAllCallbacks(dict => {
                var existingCallback = dict.Get(methodName, null);
                existingCallback -= callback;
                if (existingCallback == null || existingCallback.GetInvocationList().Length == 0) {
                    dict.Remove(methodName);
                } else {
                    dict[methodName] = existingCallback;
                }
            });
        }

        /// <summary>
        /// Runs action on each non-null dictionary, persistent first, and nulls any dictionary left
        /// empty so NativeCallback's early null check stays accurate.
        /// </summary>
        void ForAllCallbacks(Action<Dictionary<string, Action<Dictionary<string, object>>>> action) {
            if (Callbacks != null) {
                action(Callbacks);
                if (Callbacks.Count == 0) {
                    Callbacks = null;
                }
            }
            if (OneShotCallbacks != null) {
                action(OneShotCallbacks);
                if (OneShotCallbacks.Count == 0) {
                    OneShotCallbacks = null;
                }
            }

        }

        Dictionary<string, Action<Dictionary<string, object>>> GetCallbackDictionary(bool oneShot) {
            Dictionary<string, Action<Dictionary<string, object>>> callbackDict = oneShot ? OneShotCallbacks : Callbacks;
            if (callbackDict == null) {
                callbackDict = new Dictionary<string, Action<Dictionary<string, object>>>();

                if (oneShot) {
                    OneShotCallbacks = callbackDict;
                } else {
                    Callbacks = callbackDict;
                }
            }

            return callbackDict;
        }

        // GameObject that provides callbacks to Aragog
        class AragogBehaviour : MonoBehaviour {
            void Awake() {
                // Keeps the hook object alive across scene loads so the events keep firing.
                DontDestroyOnLoad(gameObject);
            }


            void OnApplicationPause(bool pauseStatus) {
                if (pauseStatus) {
                    // Only pausing and quitting consult priority lists; resume and focus changes
                    // just raise their events.
                    Invoke(Aragog.Instance.OnPause, Aragog.Instance.onPauseActions);
                } else {
                    Invoke(Aragog.Instance.OnResume);
                }
            }

            void OnApplicationFocus(bool focusStatus) {
                if (focusStatus) {
                    Invoke(Aragog.Instance.OnFocus);
                } else {
                    Invoke(Aragog.Instance.OnUnfocus);
                }
            }

            void OnApplicationQuit() {
                Invoke(Aragog.Instance.OnShutdown, Aragog.instance.onShutdownActions);

            }


            /// <summary>
            /// Walks priorities in ascending order and runs the plain event just before the first
            /// positive key, or after the whole list when no key is positive. Example: keys -5 and
            /// 3 run the -5 action, then the event, then the 3 action.
            /// </summary>
            static void Invoke(Action action, SortedList prioritizedActions = null) {
                if (prioritizedActions != null) {
                    bool ranDefault = false;
                    for (int i = 0; i < prioritizedActions.Count; i++) {
                        int priority = (int)prioritizedActions.GetKey(i);
                        // handle actions with priority < 0
                        if (!ranDefault && priority > 0) {
                            ranDefault = true;
                            if (action != null) {
                                action();
                            }
                        }
                        Action prioritizedAction = (Action)prioritizedActions.GetByIndex(i);
                        if (prioritizedAction != null) {
                            prioritizedAction();
                        }
                    }
                    if (!ranDefault && action != null) {
                        action();
                    }
                } else if (action != null) {
                    action();
                }

            }
            // Called when we get a native callback
            void NativeCallback(string jsonStr) {
                // Skips JSON parsing entirely when no callback of either kind is registered.
                if (Aragog.Instance.Callbacks != null || Aragog.Instance.OneShotCallbacks != null) {
                    string methodName;
                    JSONObject json = JSONObject.Parse(jsonStr);
                    Dictionary<string, object> userData = null;
                    if (json != null) {
                        Dictionary<string, object> dictionary = json.ToDictionary();
                        // The message field names the callback to run and userData becomes its
                        // argument; unparseable JSON returns without dispatching.
                        methodName = dictionary.Get("message", string.Empty);
                        userData = dictionary.Get("userData", userData);
                    } else {
                        return;
                    }

                    Aragog.Instance.ForAllCallbacks(dict => {
                        Action<Dictionary<string, object>> action = dict.Get(methodName, null);
                        if (action != null) {
                            action(userData);
                            // A one-shot entry is removed after its first run; a name present in
                            // both dictionaries runs both callbacks.
                            if (dict == Aragog.Instance.OneShotCallbacks) {
                                dict.Remove(methodName);
                            }
                        }
                    });
                }
            }

            void HandleURL() {
                // Re-reads the launch URL from the Java bridge; a null result leaves
                // LastHandledURL and subscribers untouched.
                string url = GetLastHandledURL();
                if (url != null) {
                    Debug.Log("HandleURL(" + url + ")");
                    Aragog.instance.LastHandledURL = url;
                    if (Aragog.instance.OnHandleURL != null) {
                        Aragog.instance.OnHandleURL(url);
                    }
                }
            }
        }
    }
}
