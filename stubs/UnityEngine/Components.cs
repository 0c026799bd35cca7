// Stand-in for the Unity engine's built-in components and assets that keep state without
// drawing or playing anything: audio, cameras, lights, renderers and materials, particles,
// line and trail renderers, canvases, the Animator with parameters and IK goals.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip lasts one second unless this is set; Unity takes the length from the audio
        /// data.
        /// </summary>
        public float length = 1f;
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public AudioClip lastPlayed;
        float playingUntil = -1f;

        public bool isPlaying => Time.time < playingUntil;

        public void Play()
        {
            lastPlayed = clip;
            playingUntil = clip != null ? Time.time + clip.length : -1f;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        /// <summary>
        /// Only the clip is recorded; volumeScale is ignored, whereas Unity plays the clip scaled
        /// by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) => lastPlayed = clip;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Sprite : Object { }
    public class Avatar : Object { }
    public class RuntimeAnimatorController : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public Vector2 mainTextureOffset;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(string name) { this.name = name; }
        public Material(Material source)
        {
            name = source.name + " (Instance)";
            color = source.color;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
        public void SetFloat(string name, float value) => floats[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.clear;
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        bool instanced;

        public Material sharedMaterial
        {
            get => sharedMaterials.FirstOrDefault();
            set => sharedMaterials = new[] { value };
        }

        /// <summary>Reading gives this renderer its own copies, as the engine does.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m)).ToArray();
                }
                return sharedMaterials.ToArray();
            }
            set
            {
                instanced = true;
                sharedMaterials = value.ToArray();
            }
        }

        public Material material
        {
            get => materials.FirstOrDefault();
            set
            {
                Material[] m = materials;
                if (m.Length == 0) m = new Material[1];
                m[0] = value;
                materials = m;
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];
        public Gradient colorGradient = new Gradient();
        public void SetPositions(Vector3[] positions) => this.positions = positions.ToArray();
    }

    public class TrailRenderer : Renderer
    {
        public Gradient colorGradient = new Gradient();
    }

    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;
        public int timesPlayed;
        public void Play() => timesPlayed++;
    }

    public static class RenderSettings
    {
        public static float fogDensity = 0.01f;
        public static Material skybox;
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public Avatar avatar;
        public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public readonly Dictionary<AvatarIKGoal, (Vector3 position, Quaternion rotation, float positionWeight, float rotationWeight)> ik =
            new Dictionary<AvatarIKGoal, (Vector3, Quaternion, float, float)>();
        public string lastState;

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = "trigger";
        /// <summary>
        /// Only the state name is kept: the layer and start time are ignored and nothing plays,
        /// whereas Unity starts that state on that layer at that normalized time.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) => lastState = stateName;

        /// <summary>
        /// Goals are stored whenever set here; Unity applies IK goals only when they are set from
        /// OnAnimatorIK.
        /// </summary>
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { var g = Goal(goal); g.position = goalPosition; ik[goal] = g; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { var g = Goal(goal); g.rotation = goalRotation; ik[goal] = g; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { var g = Goal(goal); g.positionWeight = value; ik[goal] = g; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { var g = Goal(goal); g.rotationWeight = value; ik[goal] = g; }

        (Vector3 position, Quaternion rotation, float positionWeight, float rotationWeight) Goal(AvatarIKGoal goal) =>
            ik.TryGetValue(goal, out var g) ? g : (Vector3.zero, Quaternion.identity, 0f, 0f);
    }
}
