// Stand-in for the engine (Unity): rendering-side state without drawing — Renderer (and mesh /
// skinned / particle renderers), Material, Shader, Sprite, Light, ParticleSystem (plays over
// game time) and Animator (the current state, by name hash).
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
        private Dictionary<string, float> floats = new Dictionary<string, float>();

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
            floats = new Dictionary<string, float>(source.floats);
        }

        internal Material Copy()
        {
            return new Material(this);
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public int renderQueue { get; set; } = -1;

        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
        public Color GetColor(string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f); }
        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public float GetFloat(string propertyName) { float f; return floats.TryGetValue(propertyName, out f) ? f : 0f; }
        public bool HasProperty(string propertyName)
        {
            return colors.ContainsKey(propertyName) || floats.ContainsKey(propertyName);
        }
    }

    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material[] m_Materials = new Material[0];
        [NonSerialized] private bool instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
        }

        /// <summary>This renderer's own copy of its material (made on first use, as the engine does).</summary>
        public Material material
        {
            get
            {
                MakeInstances();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                instanced = true;
            }
        }

        public Material[] materials
        {
            get { MakeInstances(); return sharedMaterials; }
            set { sharedMaterials = value; instanced = true; }
        }

        private void MakeInstances()
        {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < m_Materials.Length; i++)
            {
                if (m_Materials[i] != null)
                {
                    Material copy = m_Materials[i].Copy();
                    copy.name = m_Materials[i].name + " (Instance)";
                    m_Materials[i] = copy;
                }
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        private LightType m_Type = LightType.Point;
        private LightShadows m_Shadows = LightShadows.None;
        private float m_Intensity = 1f;
        private Color m_Color = Color.white;
        private float m_Range = 10f;
        private float m_SpotAngle = 30f;

        public LightType type { get { return m_Type; } set { m_Type = value; } }
        public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
        public float spotAngle { get { return m_SpotAngle; } set { m_SpotAngle = value; } }
        public float shadowStrength { get; set; } = 1f;
    }

    /// <summary>A particle effect: playing from Play until Stop or, when not looping, until its duration has passed.</summary>
    public class ParticleSystem : Component
    {
        private float m_Duration = 1f;
        private bool m_Loop;
        private bool m_PlayOnAwake;
        private Color m_StartColor = Color.white;
        private float m_StartSize = 1f;
        private float m_StartSpeed = 5f;
        private float m_StartLifetime = 5f;
        private float m_PlaybackSpeed = 1f;

        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;
        [NonSerialized] private float startedAt;
        [NonSerialized] private float pausedAt;

        public float duration { get { return m_Duration; } set { m_Duration = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        /// <summary>Off by default here (the engine's default is on): set it to make the effect play when its object activates.</summary>
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public float startSize { get { return m_StartSize; } set { m_StartSize = value; } }
        public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
        public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
        public float playbackSpeed { get { return m_PlaybackSpeed; } set { m_PlaybackSpeed = value; } }
        public bool enableEmission { get; set; } = true;
        public int particleCount { get { return isPlaying ? 1 : 0; } }

        public bool isPlaying
        {
            get
            {
                if (!playing || paused) return false;
                if (m_Loop) return true;
                float speed = m_PlaybackSpeed <= 0f ? 1e-6f : m_PlaybackSpeed;
                if ((Time.time - startedAt) * speed >= m_Duration) { playing = false; return false; }
                return true;
            }
        }
        public bool isPaused { get { return playing && paused; } }
        public bool isStopped { get { return !isPlaying && !isPaused; } }
        public bool isEmitting { get { return isPlaying; } }
        public float time { get { return playing ? (paused ? pausedAt : Time.time) - startedAt : 0f; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            playing = true;
            paused = false;
            startedAt = Time.time;
            if (withChildren) ForChildren(ps => ps.Play(false));
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            playing = false;
            paused = false;
            if (withChildren) ForChildren(ps => ps.Stop(false));
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            if (playing && !paused) { paused = true; pausedAt = Time.time; }
            if (withChildren) ForChildren(ps => ps.Pause(false));
        }

        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
        public void Simulate(float t) { }

        private void ForChildren(Action<ParticleSystem> action)
        {
            Transform tr = transform;
            if (tr == null) return;
            foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (!ReferenceEquals(ps, this)) action(ps);
            }
        }

        internal override void EngineOnEnable()
        {
            if (m_PlayOnAwake) Play(false);
        }

        internal override void EngineOnDisable()
        {
            playing = false;
            paused = false;
        }
    }

    public struct AnimatorStateInfo
    {
        internal int hash;
        public int nameHash { get { return hash; } }
        public int shortNameHash { get { return hash; } }
        public int fullPathHash { get { return hash; } }
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) { return Animator.StringToHash(name) == hash; }
    }

    /// <summary>Keeps the state last played (by name hash).</summary>
    public class Animator : Behaviour
    {
        private int m_DefaultState;
        [NonSerialized] private int currentState;
        [NonSerialized] private bool statePlayed;

        public float speed { get; set; } = 1f;

        /// <summary>The state the animator starts in (a name hash).</summary>
        public int defaultStateHash { get { return m_DefaultState; } set { m_DefaultState = value; } }
        /// <summary>The name hash of the state last played (or the default one).</summary>
        public int currentStateHash { get { return statePlayed ? currentState : m_DefaultState; } }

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

        public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            currentState = stateNameHash;
            statePlayed = true;
        }

        public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
        public void CrossFade(int stateNameHash, float transitionDuration) { Play(stateNameHash); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.hash = currentStateHash;
            return info;
        }

    }
}
