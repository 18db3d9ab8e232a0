/*
 * MonoBehaviour that survives scene loads, runs queued callbacks on the Unity main thread and
 * passes application pause and resume on to the advertisement.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BELLERIA.Advertisement
{
    public class FDAdvertisementBehav : MonoBehaviour
    {
        public delegate void FDOperationOnMainThread();
        public IFDAdvertisement Advertisement;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        private bool m_HasTask = false;

        /// <summary>
        /// Guarded by locking the queue itself; m_HasTask lets Update skip the lock when nothing is
        /// queued.
        /// </summary>
        private Queue<FDOperationOnMainThread> m_TasksOnUnityMainThread = new Queue<FDOperationOnMainThread>();

        private void Update()
        {
            if (m_HasTask)
            {
                lock (m_TasksOnUnityMainThread)
                {
                    // Runs one task per frame inside the lock. A task that calls
                    // ExecuteOnUnityMainThread re-enters the same lock on the same thread, which a
                    // C# lock allows.
                    FDOperationOnMainThread operation = m_TasksOnUnityMainThread.Dequeue();
                    operation();
                    m_HasTask = m_TasksOnUnityMainThread.Count > 0;
                }
            }
        }

        public void ExecuteOnUnityMainThread(FDOperationOnMainThread task)
        {
            lock (m_TasksOnUnityMainThread)
            {
                m_TasksOnUnityMainThread.Enqueue(task);
                m_HasTask = true;
            }
        }

        private void OnApplicationPause(bool isPaused)
        {
            if (isPaused)
            {
                Advertisement.Pause();
            }
            else
            {
                Advertisement.Resume();
            }
        }
    }
}
