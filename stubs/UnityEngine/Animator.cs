// Stand-in for Unity's Animator: triggers and bools, and the animation events of its clips. The
// host gives a clip as (time, function) pairs for a trigger, or for the animator's enabling (null),
// and each function is sent to the animator's GameObject as a message when the clip reaches it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, (float time, string function)[]> clips = new Dictionary<string, (float, string)[]>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        (float time, string function)[] playing;
        float clipTime;

        public void AddClip(string trigger, params (float time, string function)[] events) => clips[trigger ?? string.Empty] = events;

        public void SetTrigger(string name)
        {
            Engine.Screen($"{this.name} > {name}");
            Play(name);
        }

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;

        void OnEnable() => Play(string.Empty);

        void Play(string clip)
        {
            if (clips.TryGetValue(clip, out var events))
            {
                playing = events;
                clipTime = 0;
            }
        }

        void Update()
        {
            if (playing == null)
                return;

            var events = playing;
            float from = clipTime;
            clipTime += Time.deltaTime;
            if (clipTime > events.Max(e => e.time))
                playing = null;

            foreach (var (time, function) in events)
                if (time >= from && time < clipTime)
                    gameObject.SendMessage(function);
        }
    }
}
