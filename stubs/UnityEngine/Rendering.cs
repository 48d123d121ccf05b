// Stand-in for the Unity engine: the rendering and effect components that the scripts switch on and off, and
// assets (materials, shaders, textures). Nothing is drawn here; each keeps the state it is given.
namespace UnityEngine
{
    public class ScriptableObject : Object { }

    public class Texture : Object { }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Clear() { isPlaying = false; }
    }

    public class ParticleEmitter : Component
    {
        public bool emit { get; set; } = true;
        public int particleCount { get; private set; }
        public void ClearParticles() { particleCount = 0; }
    }
}
