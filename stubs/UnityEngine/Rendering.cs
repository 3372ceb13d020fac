// Stand-in for the Unity engine (not Unity's code): Camera, LineRenderer, ParticleSystem, Shader, Material, Graphics, RenderTexture (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The first active, enabled camera.
        public static Camera main
        {
            get
            {
                // No tag is checked, whereas Unity returns only an enabled camera tagged
                // MainCamera.
                foreach (var cam in Host.FindAll<Camera>()) if (cam.isActiveAndEnabled) return cam;
                return null;
            }
        }
    }

    public class LineRenderer : Component
    {
        private Vector3[] positions = { Vector3.zero, Vector3.forward };
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public float widthMultiplier = 1f;
        public bool loop;

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, Math.Max(0, value)); }
        }
        public Vector3 GetPosition(int index) { return positions[index]; }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public int GetPositions(Vector3[] into)
        {
            int n = Math.Min(into.Length, positions.Length);
            Array.Copy(positions, into, n);
            return n;
        }
        /// <summary>
        /// Replaces the array and resizes positionCount to the input, whereas Unity keeps
        /// positionCount and sets only that many.
        /// </summary>
        public void SetPositions(Vector3[] from) { positions = (Vector3[])from.Clone(); }
    }

    public class ParticleSystem : Component
    {
        public float duration = 1f;      // seconds of game time it plays for
        public bool playOnAwake = true;
        internal MinMaxGradient startColorValue = new MinMaxGradient(Color.white);
        [NonSerialized] private bool playing;
        [NonSerialized] private double startedAt;

        public bool isPlaying { get { return playing && Time.timeD - startedAt < duration - 1e-6; } }
        public void Play(bool withChildren = true) { playing = true; startedAt = Time.timeD; }
        public void Stop(bool withChildren = true) { playing = false; }
        internal override void EngineAwake() { if (playOnAwake) Play(); }

        public MainModule main { get { return new MainModule(this); } }

        // A proxy: setting a value on a copy changes the system.
        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor
            {
                get { return system.startColorValue; }
                set { system.startColorValue = value; }
            }
        }

        public struct MinMaxGradient
        {
            /// <summary>
            /// Drops the color, so startColor never reads back the value that was set.
            /// </summary>
            public MinMaxGradient(Color color) { }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
    }

    public class Shader : Object
    {
        // A blank placeholder of that name.
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public void SetFloat(string property, float value) { floats[property] = value; }
        public float GetFloat(string property) { return floats.TryGetValue(property, out var v) ? v : 0f; }
    }

    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        internal static readonly RenderTexture Source = new RenderTexture();
        internal static readonly RenderTexture Destination = new RenderTexture();
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }
}
