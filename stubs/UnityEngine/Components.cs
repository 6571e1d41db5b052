// Plain stand-in for Unity's built-in components (Camera, Renderers, Animator, Animation, ParticleSystem,
// AudioSource, Canvas, CanvasGroup, 2D colliders) and the immediate-mode GUI/Gizmos calls, written for this port.
// Nothing is drawn or heard; each keeps its state, and timed ones (Animator state time, ParticleSystem,
// AudioSource) advance with the frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds the state of Unity's components as plain fields and properties. Cameras map points
    /// through an orthographic view sized from the target texture or, without one, the screen.
    /// Renderers copy their materials on first access. Animator time grows by its own Update step,
    /// while Animation, ParticleSystem and AudioSource decide whether they are playing by comparing
    /// Time.TimeExact with a start or end time. Calls that would draw in Unity take their arguments
    /// and do nothing.
    /// </summary>
    public class Camera : Behaviour
    {
        public float depth { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>Nothing is drawn.</summary>
        public void Render()
        {
        }

        private int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        private int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        public float aspect
        {
            get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
        }

        /// <summary>Orthographic mapping around the camera's transform.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            // Only an orthographic projection is modelled: a perspective camera in Unity scales by
            // distance from the camera, which this mapping never does, and z stays the local
            // depth.
            Vector3 local = transform.InverseTransformPoint(position);
            float halfHeight = orthographicSize;
            float halfWidth = orthographicSize * aspect;
            return new Vector3(local.x / (2f * halfWidth) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographicSize;
            float halfWidth = orthographicSize * aspect;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.TransformPoint(local);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }
    }

    public class Renderer : Component
    {
        [SerializeField]
        private Material[] m_Materials = new Material[0];
        private bool _instanced;

        public bool enabled { get; set; } = true;

        /// <summary>Like Unity, the first read gives this renderer its own copies of the materials.</summary>
        public Material material
        {
            get
            {
                Instance();
                return m_Materials.Length > 0 ? m_Materials[0] : null;
            }
            set
            {
                m_Materials = new[] { value };
                _instanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = (Material[])value.Clone();
                _instanced = true;
            }
        }

        private void Instance()
        {
            if (_instanced)
            {
                return;
            }
            _instanced = true;
            for (int i = 0; i < m_Materials.Length; i++)
            {
                if (m_Materials[i] != null)
                {
                    string n = m_Materials[i].name;
                    m_Materials[i] = new Material(m_Materials[i]);
                    m_Materials[i].name = n + " (Instance)";
                }
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public class TrailRenderer : Renderer
    {
        [SerializeField]
        private float m_StartWidth = 1f;

        [SerializeField]
        private float m_EndWidth = 1f;

        public float startWidth
        {
            get { return m_StartWidth; }
            set { m_StartWidth = value; }
        }

        public float endWidth
        {
            get { return m_EndWidth; }
            set { m_EndWidth = value; }
        }
    }

    public struct AnimatorStateInfo
    {
        internal int Hash;
        internal float Time;

        public int shortNameHash
        {
            get { return Hash; }
        }

        public int fullPathHash
        {
            get { return Hash; }
        }

        public float normalizedTime
        {
            get { return Time; }
        }
    }

    /// <summary>No state machine: triggers, bools, ints and floats are recorded; the current state is the one last
    /// given to Play (hash 0 at first) and its normalized time runs at one per second times speed.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly HashSet<int> _triggers = new HashSet<int>();
        private int _state;
        private float _stateTime;

        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint crc = 0xFFFFFFFF;
                foreach (char ch in name ?? string.Empty)
                {
                    crc ^= ch;
                    for (int k = 0; k < 8; k++)
                    {
                        crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                    }
                }
                return (int)~crc;
            }
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { _triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { _triggers.Remove(id); }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { _bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }

        /// <summary>Also true for a trigger that is set.</summary>
        public bool GetBool(int id)
        {
            bool b;
            return (_bools.TryGetValue(id, out b) && b) || _triggers.Contains(id);
        }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { _ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }

        public int GetInteger(int id)
        {
            int v;
            return _ints.TryGetValue(id, out v) ? v : 0;
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { _floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }

        public float GetFloat(int id)
        {
            float v;
            return _floats.TryGetValue(id, out v) ? v : 0f;
        }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }

        /// <summary>
        /// The layer argument is ignored here, while Unity plays the state on the given layer, or
        /// on the first layer holding it for -1.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            _state = stateNameHash;
            _stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        /// <summary>
        /// layerIndex is ignored: every layer reports the one state last given to Play, while Unity
        /// keeps a separate current state for each layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { Hash = _state, Time = _stateTime };
        }

        public void Update(float deltaTime)
        {
            _stateTime += deltaTime * speed;
        }

        private void Update()
        {
            Update(Time.deltaTime);
        }
    }

    /// <summary>Legacy animation: Play starts it; it counts as playing for one second.</summary>
    public class Animation : Behaviour
    {
        private double _playingUntil = -1;

        public AnimationClip clip { get; set; }

        public bool isPlaying
        {
            get { return Time.TimeExact < _playingUntil; }
        }

        /// <summary>
        /// Always returns true, even with no clip, where Unity returns false because nothing can be
        /// played; with no clip it counts as playing for one second.
        /// </summary>
        public bool Play()
        {
            _playingUntil = Time.TimeExact + (clip != null ? clip.length : 1f);
            return true;
        }

        public void Stop()
        {
            _playingUntil = -1;
        }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }

    /// <summary>Play starts it; a non-looping system stops by itself after main.duration.</summary>
    public class ParticleSystem : Component
    {
        [SerializeField]
        private bool m_Loop = true;

        [SerializeField]
        private float m_Duration = 5f;

        [SerializeField]
        private bool m_PlayOnAwake = true;

        private double _startedAt = -1;
        private bool _playing;

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool loop
            {
                get { return _system.m_Loop; }
                set { _system.m_Loop = value; }
            }

            public float duration
            {
                get { return _system.m_Duration; }
                set { _system.m_Duration = value; }
            }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public bool isPlaying
        {
            get { return _playing && !Finished; }
        }

        public bool isStopped
        {
            get { return !_playing || Finished; }
        }

        private bool Finished
        {
            get { return _playing && !m_Loop && Time.TimeExact - _startedAt >= m_Duration - 1e-5; }
        }

        internal override void OnHierarchyActivated()
        {
            bool first = !Awoken;
            base.OnHierarchyActivated();
            if (first && m_PlayOnAwake)
            {
                Play();
            }
        }

        /// <summary>Starts this system and those below it (a playing one keeps its start time).</summary>
        public void Play()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (!ps._playing || ps.Finished)
                {
                    ps._startedAt = Time.TimeExact;
                }
                ps._playing = true;
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                ps._playing = false;
            }
        }
    }

    /// <summary>Play starts the clip; it counts as playing for the clip's length unless it loops.</summary>
    public class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip m_Clip;

        private double _playingUntil = -1;
        private bool _playing;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public bool loop { get; set; }
        public UnityEngine.Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>The last clip given to PlayOneShot.</summary>
        public AudioClip LastOneShot { get; private set; }

        public bool isPlaying
        {
            get { return _playing && (loop || Time.TimeExact < _playingUntil); }
        }

        public void Play()
        {
            _playing = m_Clip != null;
            _playingUntil = Time.TimeExact + (m_Clip != null ? m_Clip.length : 0f);
        }

        public void Stop()
        {
            _playing = false;
        }

        /// <summary>
        /// Only records the clip: Unity plays it alongside the source, while here nothing sounds
        /// and isPlaying stays as it was.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
            LastOneShot = clip;
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public class CanvasGroup : Component
    {
        [SerializeField]
        private float m_Alpha = 1f;

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private bool m_BlocksRaycasts = true;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    /// <summary>World bounds of its points (plus offset) through the transform.</summary>
    public class PolygonCollider2D : Collider2D
    {
        [SerializeField]
        private Vector2[] m_Points = new Vector2[0];

        public Vector2[] points
        {
            get { return (Vector2[])m_Points.Clone(); }
            set { m_Points = (Vector2[])value.Clone(); }
        }

        public override Bounds bounds
        {
            get
            {
                if (m_Points.Length == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds b = new Bounds(transform.TransformPoint(m_Points[0] + offset), Vector3.zero);
                foreach (Vector2 p in m_Points)
                {
                    b.Encapsulate(transform.TransformPoint(p + offset));
                }
                return b;
            }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Draws nothing here; Unity draws the sphere in the Scene view.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }

    public class GUIStyle
    {
    }

    /// <summary>Immediate-mode GUI: nothing is drawn; calls are accepted.</summary>
    public class GUI
    {
        public static Color contentColor { get; set; } = Color.white;

        public static void BeginGroup(Rect position)
        {
        }

        public static void EndGroup()
        {
        }

        public static void Box(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0,
        All = -1,
        AnchoredPositionX = 2,
        AnchoredPositionY = 4,
        AnchoredPositionZ = 8,
        Rotation = 16,
        ScaleX = 32,
        ScaleY = 64,
        ScaleZ = 128,
        AnchorMinX = 256,
        AnchorMinY = 512,
        AnchorMaxX = 1024,
        AnchorMaxY = 2048,
        SizeDeltaX = 4096,
        SizeDeltaY = 8192,
        PivotX = 16384,
        PivotY = 32768,
        AnchoredPosition = 6,
        AnchoredPosition3D = 14,
        Scale = 224,
        AnchorMin = 768,
        AnchorMax = 3072,
        Anchors = 3840,
        SizeDelta = 12288,
        Pivot = 49152
    }

    /// <summary>Records which properties a driver holds; nothing is locked here.</summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
        }

        public void Clear()
        {
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : UnityEngine.Object
    {
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Imported by the game but not called; the namespace is declared here.</summary>
    public static class Assert
    {
    }
}
