// Stand-in for the Unity engine: coroutines and yield instructions, advanced by PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase
        {
            Update,
            EndOfFrame
        }

        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingOn;
        private float _resumeTime;
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly string MethodName;
        internal Phase WaitingPhase = Phase.Update;
        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Owner = owner;
            Root = routine;
            MethodName = methodName;
            _stack.Push(routine);
        }

        internal void Finish()
        {
            Done = true;
            _stack.Clear();
        }

        internal bool ReadyToResume()
        {
            switch (_waitingOn)
            {
                case null:
                    return true;
                case WaitForSeconds _:
                case WaitForSecondsRealtime _:
                    return Time.time >= _resumeTime;
                case Coroutine inner:
                    return inner.Done;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case AsyncOperation operation:
                    return operation.isDone;
                // A yielded Task holds the routine until it completes, whereas Unity does not know
                // Task and resumes the routine on the next frame.
                case Task task:
                    return task.IsCompleted;
                default:
                    return true;
            }
        }

        /// <summary>Runs the routine to its next yield, entering nested enumerators.</summary>
        internal void MoveNext()
        {
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                // The routine may have stopped itself (its object deactivated or destroyed).
                if (Done) return;
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitingOn = current;
                WaitingPhase = current is WaitForEndOfFrame ? Phase.EndOfFrame : Phase.Update;
                if (current is WaitForSeconds seconds) _resumeTime = Time.time + seconds.Seconds;
                if (current is WaitForSecondsRealtime realtime) _resumeTime = Time.time + realtime.waitTime;
                return;
            }
            Done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        /// <summary>
        /// Never waits by itself here: ReadyToResume times it with Time.time and waitTime, so it
        /// follows scaled game time, whereas Unity waits for unscaled real time.
        /// </summary>
        public override bool keepWaiting => false;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => !_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        internal void Complete()
        {
            isDone = true;
        }
    }
}
