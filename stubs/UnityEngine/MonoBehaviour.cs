// Stand-in for the Unity engine's MonoBehaviour and its coroutines: a yield of null waits a frame,
// WaitForSeconds waits on the frame clock, a yielded IEnumerator runs to its end first, a Coroutine is
// waited for, and a CustomYieldInstruction waits while keepWaiting.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

    public class MonoBehaviour : Behaviour {

        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (!gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!", this);
                return null;
            }
            Coroutine coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) {
            if (routine != null) {
                routine.done = true;
            }
        }

        public void StopAllCoroutines() {
            foreach (Coroutine coroutine in coroutines) {
                coroutine.done = true;
            }
            coroutines.Clear();
        }

        internal void ResumeCoroutines() {
            foreach (Coroutine coroutine in coroutines.ToArray()) {
                if (!coroutine.done && coroutine.Ready) {
                    coroutine.Resume();
                }
            }
            coroutines.RemoveAll(coroutine => coroutine.done);
        }
    }

    public class YieldInstruction {
    }

    public sealed class WaitForSeconds : YieldInstruction {

        internal readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    /// <summary>Waits on the frame clock too, as the host steps no other time.</summary>
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction {

        private readonly double until;

        public WaitForSecondsRealtime(float time) {
            until = Engine.time + time;
        }

        public override bool keepWaiting => Engine.time < until - 0.00001;
    }

    public abstract class CustomYieldInstruction : IEnumerator {

        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset() {
        }
    }

    public sealed class Coroutine : YieldInstruction {

        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private object waitingFor;
        private int yieldFrame;
        private double yieldTime;
        internal bool done;

        internal Coroutine(IEnumerator routine) {
            routines.Push(routine);
        }

        /// <summary>True when the yield it stopped at, in an earlier frame, is over.</summary>
        internal bool Ready {
            get {
                if (yieldFrame == Engine.frame) {
                    return false;
                }
                if (waitingFor is WaitForSeconds wait) {
                    return Engine.time - yieldTime >= wait.seconds - 0.00001;
                }
                return !(waitingFor is Coroutine other) || other.done;
            }
        }

        /// <summary>Runs the routine to its next yield; a yielded IEnumerator runs at once, in place.</summary>
        internal void Resume() {
            while (routines.Count > 0) {
                IEnumerator routine = routines.Peek();
                bool moved;
                try {
                    moved = routine.MoveNext();
                } catch (Exception exception) {
                    Engine.LogException(exception);
                    done = true;
                    return;
                }
                if (done) {
                    return;
                }
                if (!moved) {
                    routines.Pop();
                    continue;
                }
                if (routine.Current is IEnumerator nested) {
                    routines.Push(nested);
                    continue;
                }
                waitingFor = routine.Current;
                yieldFrame = Engine.frame;
                yieldTime = Engine.time;
                return;
            }
            done = true;
        }
    }
}
