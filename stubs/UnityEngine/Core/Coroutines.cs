// Stand-in for the Unity engine's coroutine yield types.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal int frame;
        internal Func<bool> wait;
        internal Coroutine child, parent;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Unlike Unity's AsyncOperation, this one has no progress, priority or completed event; only
    /// isDone can be read.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool done;
        public bool isDone { get { return done; } }
        public bool allowSceneActivation { get; set; } = true;
        internal void Complete()
        {
            done = true;
        }
    }
}
