// Stand-in for the Unity engine (UnityEngine): ParticleSystem with its modules, ParticleSystemRenderer.
// Written from the callers in src/. A plain holder: nothing is emitted or moved; the system keeps its settings,
// whether it plays, and the particles handed to SetParticles. Modules are views that write through to their system.
namespace UnityEngine
{
    /// <summary>
    /// Adds nothing to Renderer in this stub, whereas Unity's ParticleSystemRenderer has settings
    /// of its own, such as the render mode and the particle mesh.
    /// </summary>
    public class ParticleSystemRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
        }

        /// <summary>
        /// Holds only a max constant here; Unity's MinMaxCurve also has a curve mode, a min
        /// constant and min and max curves with a multiplier.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constantMax { get; set; }
        }

        // A constant colour is the max colour; the min colour is then black, as in Unity.
        public struct MinMaxGradient
        {
            Color m_ColorMin, m_ColorMax;

            internal MinMaxGradient(Color min, Color max) { m_ColorMin = min; m_ColorMax = max; }
            public MinMaxGradient(Color color) { m_ColorMin = new Color(0f, 0f, 0f, 1f); m_ColorMax = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }

            public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor { get { return system.startColorValue; } set { system.startColorValue = value; } }
            public int maxParticles { get { return system.maxParticlesValue; } set { system.maxParticlesValue = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public Vector3 scale { get { return system.shapeScale; } set { system.shapeScale = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem system;
            internal VelocityOverLifetimeModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get { return system.velocityEnabled; } set { system.velocityEnabled = value; } }
            public MinMaxCurve x { get { return system.velocityX; } set { system.velocityX = value; } }
            public MinMaxCurve y { get { return system.velocityY; } set { system.velocityY = value; } }
            public MinMaxCurve z { get { return system.velocityZ; } set { system.velocityZ = value; } }
        }

        // Unity's defaults for a new system.
        MinMaxGradient startColorValue = new MinMaxGradient(Color.white, Color.white);
        int maxParticlesValue = 1000;
        Vector3 shapeScale = Vector3.one;
        bool velocityEnabled;
        MinMaxCurve velocityX, velocityY, velocityZ;
        bool playing;
        Particle[] particles = new Particle[0];

        public MainModule main { get { return new MainModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        public bool isPlaying { get { return playing; } }

        // Play, Stop and Clear reach the child systems too unless told otherwise.
        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }
        public void Play(bool withChildren = true) { foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = true; }
        public void Stop(bool withChildren = true) { foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = false; }
        public void Clear(bool withChildren = true) { foreach (ParticleSystem ps in Systems(withChildren)) ps.particles = new Particle[0]; }

        public int GetParticles(Particle[] particles)
        {
            int count = System.Math.Min(particles.Length, this.particles.Length);
            System.Array.Copy(this.particles, particles, count);
            return count;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            int count = System.Math.Min(System.Math.Min(size, particles.Length), maxParticlesValue);
            this.particles = new Particle[System.Math.Max(count, 0)];
            System.Array.Copy(particles, this.particles, this.particles.Length);
        }
    }
}
