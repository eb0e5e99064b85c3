using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Starts the task without awaiting it; a failure is logged instead of being lost.
        /// </summary>
        public static async void SafeFireAndForget(this Task task)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
