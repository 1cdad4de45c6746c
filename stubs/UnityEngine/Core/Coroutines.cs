// Stand-in for the engine's coroutines and yield instructions (Coroutine, WaitForSeconds, WaitUntil…).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>Waits while keepWaiting is true; checked once a frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    /// <summary>A running coroutine: a stack of enumerators, resumed by the frame loop when its wait is over.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly IEnumerator _routine;
        private object _wait;
        private int _yieldFrame;
        private float _resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
            _stack.Push(routine);
        }

        internal bool Finished { get; private set; }

        internal bool Runs(IEnumerator routine) => ReferenceEquals(_routine, routine);

        internal void Stop()
        {
            Finished = true;
            _owner._coroutines.Remove(this);
        }

        internal bool Ready()
        {
            if (_owner._destroyed || !_owner.gameObject.activeInHierarchy)
            {
                Stop();
                return false;
            }
            if (_wait is WaitForEndOfFrame)
            {
                return EngineLoop.InEndOfFrame;
            }
            if (EngineLoop.InEndOfFrame || EngineLoop.FrameCount <= _yieldFrame)
            {
                return false;
            }
            switch (_wait)
            {
                case WaitForSeconds _:
                    return Time.time >= _resumeTime;
                case Coroutine other:
                    return other.Finished;
                // WaitForFixedUpdate has no case of its own and lands here, so the coroutine
                // resumes in the next frame's pass after Update; Unity resumes it right after the
                // next FixedUpdate.
                default:
                    return true;
            }
        }

        internal void Advance()
        {
            while (!Finished)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Stop();
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    if (nested is CustomYieldInstruction)
                    {
                        Wait(null);
                        return;
                    }
                    continue;
                }
                Wait(current);
                return;
            }
        }

        private void Wait(object instruction)
        {
            _wait = instruction;
            _yieldFrame = EngineLoop.FrameCount;
            if (instruction is WaitForSeconds seconds)
            {
                _resumeTime = Time.time + seconds._seconds;
            }
        }
    }
}
