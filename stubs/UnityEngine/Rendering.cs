// Stand-in for the engine (Unity): rendering-side state without drawing — Renderer (and the mesh
// renderer), Material, Shader, Sprite, Light, ParticleSystem (plays over game time) and Animator
// (state name hashes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            Shader s = new Shader();
            s.name = name ?? "";
            return s;
        }
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        private Shader m_Shader;
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = "";
            colors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
    }

    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material m_Material;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }

        /// <summary>Gives the renderer a material of its own (only ever set by the code).</summary>
        public Material material { set { m_Material = value; } }
    }

    public class MeshRenderer : Renderer { }

    public enum LightShadows { None = 0, Hard = 1 }

    public class Light : Behaviour
    {
        private LightShadows m_Shadows = LightShadows.None;
        private float m_Intensity = 1f;

        public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
    }

    /// <summary>A particle effect: playing from Play until Stop or until its duration has passed.</summary>
    public class ParticleSystem : Component
    {
        private const float Duration = 1f;

        [NonSerialized] private bool playing;
        [NonSerialized] private float startedAt;

        public bool isPlaying
        {
            get
            {
                if (!playing) return false;
                if (Time.time - startedAt >= Duration) { playing = false; return false; }
                return true;
            }
        }
        public bool isStopped { get { return !isPlaying; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            playing = true;
            startedAt = Time.time;
            if (withChildren) ForChildren(ps => ps.Play(false));
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            playing = false;
            if (withChildren) ForChildren(ps => ps.Stop(false));
        }

        private void ForChildren(Action<ParticleSystem> action)
        {
            Transform tr = transform;
            if (tr == null) return;
            foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (!ReferenceEquals(ps, this)) action(ps);
            }
        }

        internal override void EngineOnDisable()
        {
            playing = false;
        }
    }

    /// <summary>Plays states by name hash; nothing is animated here.</summary>
    public class Animator : Behaviour
    {
        /// <summary>A stable 32-bit hash of a state or parameter name.</summary>
        public static int StringToHash(string name)
        {
            // CRC-32 of the UTF-8 bytes.
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public void Play(int stateNameHash) { }
    }
}
