// Stand-in of the Unity engine for headless runs: coroutines and what they can wait for.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    // Counts unscaled time (the host's frames), not the wall clock.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float waitTime;
        private float until = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                // Never resets once it has elapsed, so a reused instance no longer waits; Unity's
                // resets its end time when done, so the same instance can be yielded again.
                if (until < 0f) until = Time.unscaledTime + waitTime;
                return Time.unscaledTime < until;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    /// <summary>
    /// Only isDone is kept; Unity's AsyncOperation also has progress, priority,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal string methodName;
        internal bool done;
        private object wait;
        private int waitFrame;
        private bool waitInEndOfFrame;
        private float waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // Runs to the next yield. As in the engine, every yield waits at least until the next frame, even one that is already over.
        internal void Step()
        {
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || done) { done = true; return; }
            wait = routine.Current;
            waitFrame = Time.frameCount;
            waitInEndOfFrame = Engine.inEndOfFrame;
            if (wait is WaitForSeconds w) waitUntil = Time.time + w.seconds;
            else if (wait is IEnumerator nested && !(wait is CustomYieldInstruction)) wait = owner.StartCoroutine(nested);
        }

        internal bool Ready(bool endOfFrame)
        {
            switch (wait)
            {
                case WaitForEndOfFrame _: return endOfFrame && (waitFrame < Time.frameCount || !waitInEndOfFrame);
                case Coroutine c: return c.done && waitFrame < Time.frameCount;
                case CustomYieldInstruction y: return !endOfFrame && waitFrame < Time.frameCount && !y.keepWaiting;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                case WaitForSeconds _: return !endOfFrame && waitFrame < Time.frameCount && Time.time >= waitUntil;
                default: return !endOfFrame && waitFrame < Time.frameCount; // null, 0 and anything else: next frame
            }
        }
    }
}
