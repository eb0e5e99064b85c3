using System.Collections.Generic;

namespace Extensions {
    public static class QueueExtensions {
        /// <summary>
        /// Drains q2 into q1 in order, leaving q2 empty; returns q1.
        /// </summary>
        public static Queue<T> EnqueueQueue<T>(this Queue<T> q1, Queue<T> q2) {
            while (q2.Count > 0) q1.Enqueue(q2.Dequeue());

            return q1;
        }

        /// <summary>
        /// Joins the items' ToString() values front to back with "," and no spaces; an empty queue
        /// gives "".
        /// </summary>
        public static string ToCommaSeparatedString<T>(this Queue<T> queue) {
            return string.Join(",", queue);
        }
    }
}
