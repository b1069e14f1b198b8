/*
 * Exposes a static analytics-style API whose method bodies are all empty, so every call compiles
 * and returns without doing anything. OptOutStatus is the only member that holds state, and none
 * of the methods here read it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AppseeUnity
{
    public static class Appsee
    {
        /// <summary>
        /// Auto-property: it only stores the value set and returns it.
        /// </summary>
        public static bool OptOutStatus { get; set; }

        public static void Start(string internalAppId)
        {

        }


        public static void StartSession()
        {

        }

        public static void StopSession()
        {

        }

        public static void Pause()
        {

        }


        /// <summary>
        /// Both parameters have defaults, so EndSession() is also a valid call.
        /// </summary>
        public static void EndSession(bool immediate = false, bool upload = true)
        {

        }


        public static void IgnoreCurrentScreen()
        {
            
        }

        public static void AddEvent(string eventName)
        {

        }

        public static void AddEventWithProperties(string eventName, IDictionary<string,object> properties)
        {

        }


        public static void AddEventWithStringProperties(string eventName, IDictionary<string, string> properties)
        {

        }

        public static void SetUserId(string userId)
        {

        }

        public static void StartScreen(string screenName)
        {

        }

        public static void SetLocation(double latitude, double longitude)
        {
        }

        public static void ReportError(string errorMessage)
        {
        }
    }

}
