// Stand-in for the Unity engine: legacy Animation. Nothing is drawn; a playing state only advances its time each
// frame until its clip's length, so that code waiting for an animation to end waits as long as it would in Unity.
// Placeholder art carries no clips: Play then returns false and nothing plays.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        internal AnimationClip m_clip;
        internal bool m_playing;
        public string name { get; internal set; }
        public float length { get { return m_clip.length; } }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> m_states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool isPlaying { get { return m_states.Any(s => s.m_playing); } }
        public AnimationState this[string name] { get { return m_states.FirstOrDefault(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            m_states.Add(new AnimationState { m_clip = clip, name = newName, wrapMode = clip.wrapMode });
            if (this.clip == null) this.clip = clip;
        }

        public bool Play() { return clip != null && Play(m_states.First(s => s.m_clip == clip).name); }

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            foreach (AnimationState s in m_states) s.m_playing = false;
            state.m_playing = true;
            if (state.speed >= 0 && state.time >= state.length) state.time = 0;
            return true;
        }

        internal override void Tick(float deltaTime)
        {
            foreach (AnimationState s in m_states.Where(s => s.m_playing))
            {
                s.time += deltaTime * s.speed;
                bool ended = s.speed >= 0 ? s.time >= s.length : s.time <= 0;
                if (ended && (s.wrapMode == WrapMode.Loop || s.m_clip.wrapMode == WrapMode.Loop)) s.time = s.speed >= 0 ? 0 : s.length;
                else if (ended) s.m_playing = false;
            }
        }

        public IEnumerator GetEnumerator() { return m_states.ToList().GetEnumerator(); }
    }
}
