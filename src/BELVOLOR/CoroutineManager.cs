/*
 * Keeps one Unity component alive across scene loads to host coroutines, and on top of it runs a
 * manager that queues callbacks for the end of the current frame or for a delay in seconds.
 * Initialize creates both queues and starts a single looping routine on that host. Each end of
 * frame, the routine drains the end-of-frame queue and then fires any delayed callbacks that are
 * due. InvokeEndFrame and Invoke need Initialize to have run first, because the lists only exist
 * after it. Terminate clears both queues and stops the loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MMLib;

namespace BELVOLOR
{
    /// <summary>
    /// Lazily resolved host: it first looks for an existing instance in the loaded scenes, and only
    /// creates a new GameObject when none is found.
    /// </summary>
    public class CoroutineBehaviour : MonoBehaviour
    {
        private static CoroutineBehaviour _instance;
        public static CoroutineBehaviour Instance
        {
            get
            {
                // Unity's overloaded == treats a destroyed component as null too, so a destroyed
                // host is looked up again or recreated.
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<CoroutineBehaviour>();
                    if (_instance == null)
                    {
                        _instance = new GameObject("_CoroutineBehaviour").AddComponent<CoroutineBehaviour>();
                        // Called on the component, this keeps its whole GameObject alive across
                        // scene loads.
                        GameObject.DontDestroyOnLoad(_instance);
                    }
                }

                return _instance;
            }
        }
    }

    public class CoroutineManager : MMSingleton<CoroutineManager>
    {
        protected class CorEndFrameEntity
        {
            public Action Callback;
        }

        protected class CorSecondsEntity
        {
            public Action Callback;
            /// <summary>
            /// Absolute Time.time after which the callback fires, not a remaining delay.
            /// </summary>
            public float NextTimePoint;
        }

        protected List<CorEndFrameEntity> m_EndFrameCoroutineList;
        protected YieldInstruction m_WaitForEndOfFrame;

        protected List<CorSecondsEntity> m_SecondsCoroutineList;
        protected IEnumerator m_EndFrameRoutine;

        protected bool m_bInitialized = false;
        public void Initialize()
        {
            // Guard so a second call does not start a second end-of-frame loop over the same
            // lists.
            if (m_bInitialized)
            {
                return;
            }
            m_bInitialized = true;

            m_EndFrameCoroutineList = new List<CorEndFrameEntity>(10);
            // A single WaitForEndOfFrame is created here and yielded on every pass of the loop.
            m_WaitForEndOfFrame = new WaitForEndOfFrame();

            m_SecondsCoroutineList = new List<CorSecondsEntity>(10);

            // The enumerator is kept so that Terminate can stop exactly this routine on the host.
            m_EndFrameRoutine = ProcessCoroutineEndFrame();
            CoroutineBehaviour.Instance.StartCoroutine(m_EndFrameRoutine);
        }

        public void Terminate()
        {
            // The loop in ProcessCoroutineEndFrame is stopped below by the enumerator it runs as.
            m_bInitialized = false;

            // Requires a prior Initialize, since both lists are created there.
            m_EndFrameCoroutineList.Clear();
            m_SecondsCoroutineList.Clear();

            CoroutineBehaviour.Instance.StopCoroutine(m_EndFrameRoutine);
        }

        /// <summary>
        /// The callback runs once, at the next end-of-frame pass, and is then dropped; a null
        /// callback is stored and skipped.
        /// </summary>
        public void InvokeEndFrame(Action callback)
        {
            CorEndFrameEntity entity = new CorEndFrameEntity();
            entity.Callback = callback;

            m_EndFrameCoroutineList.Add(entity);
        }

        public void Invoke(Action callback, float delaySeconds)
        {
            CorSecondsEntity entity = new CorSecondsEntity();
            entity.Callback = callback;
            // Example: at Time.time 10.0 with a delay of 2, the callback fires at the first end of
            // frame where Time.time is above 12.0. Because the test is strict, a delay of 0 still
            // waits for time to advance.
            entity.NextTimePoint = Time.time + delaySeconds;

            m_SecondsCoroutineList.Add(entity);
        }

        public void StartCoroutine(IEnumerator routine)
        {
            CoroutineBehaviour.Instance.StartCoroutine(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            CoroutineBehaviour.Instance.StopCoroutine(routine);
        }

        /// <summary>
        /// Once per end of frame: runs and removes the end-of-frame callbacks, then fires the
        /// delayed ones that are due.
        /// </summary>
        private IEnumerator ProcessCoroutineEndFrame()
        {
            while (m_bInitialized)
            {
                yield return m_WaitForEndOfFrame;

                // The count is taken before the callbacks run, so entries they append are not
                // visited in this pass.
                int nLength = m_EndFrameCoroutineList.Count;
                if (nLength > 0)
                {
                    for (int i = 0; i < nLength; ++i)
                    {
                        CorEndFrameEntity entity = m_EndFrameCoroutineList[i];
                        if (entity.Callback != null)
                        {
                            entity.Callback();
                        }
                    }

                    // Only the callbacks run here go; any they added run at the next end of frame.
                    m_EndFrameCoroutineList.RemoveRange(0, nLength);
                }

                nLength = m_SecondsCoroutineList.Count;
                // Walking backwards lets RemoveAt drop entries without shifting ones still to be
                // visited. Entries that callbacks append land past i and wait for the next pass.
                for (int i = nLength - 1; i >= 0; --i)
                {
                    CorSecondsEntity entity = m_SecondsCoroutineList[i];
                    if (entity.NextTimePoint < Time.time)
                    {
                        if (entity.Callback != null)
                        {
                            entity.Callback();
                        }

                        m_SecondsCoroutineList.RemoveAt(i);
                    }
                }
            }
        }
    }
}
