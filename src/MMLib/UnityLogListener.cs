/*
 * Logger listener that writes each message to the Unity console through Debug.Log.
 */
using UnityEngine;

namespace MMLib
{
    public class UnityLogListener : IMMLoggerListener
    {
        public void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
