using UnityEngine;
using System;
using System.Collections.Generic;

namespace AudienceNetwork
{
    public class AdHandler : MonoBehaviour
    {
        // Queue for callbacks to be executed on the main thread
        static readonly Queue<Action> executeOnMainThreadQueue = new Queue<Action>();

        public AdHandler ()
        {
        }

        /// <summary>
        /// Schedules the action to execute on the next Unity Main Thread Update cycle
        /// </summary>
        public void executeOnMainThread(Action action)
        {
            lock (executeOnMainThreadQueue)
            {
                executeOnMainThreadQueue.Enqueue(action);
            }
        }

        /// <summary>
        /// The queue is static, so any active handler drains actions queued through every handler;
        /// actions queued while draining also run this frame.
        /// </summary>
        void Update ()
        {
            // Manage main thread queue on each cycle
            while (executeOnMainThreadQueue.Count > 0)
            {
                Action action;
                lock (executeOnMainThreadQueue)
                {
                    action = executeOnMainThreadQueue.Dequeue();
                }
                // Execute Action on Main Thread
                action();
            }
        }

        public void removeFromParent()
        {
            // Destroys only this component; its GameObject stays.
            Destroy(this);
        }
    }
}
