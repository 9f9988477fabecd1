// Stand-in for the Unity engine's coroutines (UnityEngine): Coroutine handles, WaitForSeconds and WaitForSecondsRealtime. Unity itself is not rebuilt; just what this project's code calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal bool done;
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly int _frame = Time.frameCount;
        private double _until;
        private bool _realtime;

        private Coroutine(MonoBehaviour owner)
        {
            this.owner = owner;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }

            var coroutine = new Coroutine(owner);
            coroutine._stack.Push(routine);
            coroutine.Advance();
            if (!coroutine.done)
            {
                Engine.Coroutines.Add(coroutine);
            }

            return coroutine;
        }

        // Once a frame after Update: resumes when its wait is over; started this frame (appended during the pass too) means not yet.
        internal static void StepAll()
        {
            for (int i = 0; i < Engine.Coroutines.Count; i++)
            {
                var coroutine = Engine.Coroutines[i];
                if (coroutine.done || coroutine._frame == Time.frameCount)
                {
                    continue;
                }

                var owner = coroutine.owner;
                if (owner.destroyed || !owner.gameObject.activeInHierarchy)
                {
                    coroutine.done = true;
                }
                else if ((coroutine._realtime ? Time.unscaledTimeAsDouble : Time.timeAsDouble) >= coroutine._until)
                {
                    coroutine.Advance();
                }
            }
        }

        // Runs until the next wait; a yielded IEnumerator runs nested.
        private void Advance()
        {
            try
            {
                while (!done)
                {
                    var top = _stack.Peek();
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        done = _stack.Count == 0;
                        continue;
                    }

                    var current = top.Current;
                    if (current is IEnumerator nested)
                    {
                        _stack.Push(nested);
                        continue;
                    }

                    _realtime = current is WaitForSecondsRealtime;
                    // Any other yielded value, such as null or another Coroutine handle, sets no
                    // wait and resumes on the next frame's pass; Unity instead holds a routine
                    // that yields a Coroutine until that one finishes.
                    _until = current is WaitForSeconds scaled ? Time.timeAsDouble + scaled.seconds
                        : current is WaitForSecondsRealtime real ? Time.unscaledTimeAsDouble + real.seconds : 0d;
                    return;
                }
            }
            catch (Exception e)
            {
                done = true;
                Engine.Report(e);
            }
        }
    }

    /// <summary>Waits on scaled time: never ends while timeScale is 0.</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Waits on unscaled time.</summary>
    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }
}
