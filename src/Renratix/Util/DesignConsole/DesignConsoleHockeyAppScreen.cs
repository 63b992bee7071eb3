/*
 * Builds a console screen of buttons that each set off a different error for testing crash and
 * exception reporting. Three buttons throw on a new background thread, one only logs an exception
 * that is never thrown, and one uses a GameObject after it has been destroyed.
 */
using UnityEngine;
using System.Threading;

namespace Renratix.Util.DesignConsole
{

    /// <summary>
    /// Design console screen that allows testing functionality of HockeyApp
    /// </summary>
    public class DesignConsoleHockeyAppScreen : DesignConsoleScreen
    {

        public DesignConsoleHockeyAppScreen()
            : base("HockeyApp")
        {
            AddButton("Throw uncaught exception", new DesignConsoleButtonControl.ClickWithNoParameters(ThrowException));
            AddButton("Throw uncaught exception subclass", new DesignConsoleButtonControl.ClickWithNoParameters(ThrowExceptionSubclass));
            AddButton("Log Exception", new DesignConsoleButtonControl.ClickWithNoParameters(LogException));
            AddButton("Null Reference", new DesignConsoleButtonControl.ClickWithNoParameters(NullReference));
            AddButton("Access Destroyed GameObject", new DesignConsoleButtonControl.ClickWithNoParameters(AccessDestroyedGameObject));
        }

        private void ThrowException()
        {
            // The lambda has no try block, so the exception goes unhandled on this new thread
            // instead of on Unity's main thread.
            new Thread(() => {
                System.Exception ex = new System.Exception("Test Exception For HockeyApp");
                throw ex;
            }).Start();
        }

        private void ThrowExceptionSubclass()
        {
            new Thread(() => {
                System.Exception ex = new ExceptionSubclass("Test Throwing Exception Subclass For HockeyApp");
                throw ex;
            }).Start();
        }

        private void LogException()
        {
            Debug.LogException(new ExceptionSubclass("This exception was never actually thrown."));
        }

        private void NullReference()
        {
            new Thread(() => {
                // With the base GetRandomNumber returning 4, obj is null and Equals throws a
                // NullReferenceException.
                object obj = GetRandomNumber() == 1 ? new object () : null;
                obj.Equals(obj);
            }).Start();
        }

        /// <summary>
        /// A subclass that overrides this to return 1 makes NullReference take the non-null branch
        /// and not throw.
        /// </summary>
        protected virtual int GetRandomNumber()
        {
            return 4;
        }

        private void AccessDestroyedGameObject()
        {
            GameObject go = new GameObject("deleteme");
            // Destroy removes go after 0.1 seconds, and the callback below then touches
            // go.transform with a delay of 0.5.
            GameObject.Destroy(go, 0.1f);
            ThreadingUtil.Instance.RunLater(() =>
            {
                go.transform.SetParent(null);
            }, 0.5f);
        }

        /// <summary>
        /// A private subclass lets reports tell these test exceptions apart from a plain
        /// System.Exception.
        /// </summary>
        private class ExceptionSubclass : System.Exception
        {
            public ExceptionSubclass(string message) : base(message)
            {
            }
        }
    }
}
