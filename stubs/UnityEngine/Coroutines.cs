// Stand-in for the Unity engine (not Unity's code): coroutines and what they can wait for.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        private object waitFor;
        private int yieldFrame;
        private double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal void Stop()
        {
            done = true;
            if (waitFor is Coroutine child && !child.done) child.Stop();
        }

        // Records what the routine yielded; a nested IEnumerator starts at once and is waited for.
        internal void Wait(object yielded)
        {
            yieldFrame = Time.frameCount;
            waitFor = yielded is IEnumerator nested ? Host.StartCoroutine(owner, nested) : yielded;
            if (yielded is WaitForSeconds w) resumeAt = Time.timeD + w.seconds;
        }

        // Never in the frame it yielded; then as the yielded object says.
        internal bool Ready()
        {
            if (Time.frameCount <= yieldFrame) return false;
            if (waitFor is WaitForSeconds) return Time.timeD >= resumeAt - 1e-6;
            if (waitFor is Coroutine c) return c.done;
            if (waitFor is AsyncOperation op) return op.isDone;
            return true;
        }
    }
}
