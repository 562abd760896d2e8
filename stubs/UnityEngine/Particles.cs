// Stand-in for UnityEngine (Unity 3.5/4.0): legacy particles (ParticleEmitter, ParticleAnimator, ParticleRenderer), ParticleSystem, SkinnedCloth; particles live on the virtual clock, nothing is drawn; see README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Particles are simulated lazily: each query reads Time.time and advances the live list by the
    /// time elapsed since the last query, ageing and moving the particles and adding whole new
    /// ones. A fractional carry keeps the emission rate accurate over many short steps.
    /// </summary>
    public struct Particle
    {
        public Vector3 position, velocity;
        public float size, rotation, energy, startEnergy;
        public Color color;
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
        public float minSize = 0.1f, maxSize = 0.1f, minEnergy = 3f, maxEnergy = 3f, minEmission = 50f, maxEmission = 50f;
        public Vector3 worldVelocity, localVelocity, rndVelocity;
        List<Particle> live = new List<Particle>();
        float last = float.NaN, carry;
        static readonly System.Random rnd = new System.Random(1);   // the emitter's own, so UnityEngine.Random's sequence is the game's alone
        static float Range(float a, float b) { return a + (b - a) * (float)rnd.NextDouble(); }

        // Brings the particles up to the virtual clock: they move, age and die; while emit is on, new ones come at the emission rate.
        void Sync()
        {
            float now = Time.time;
            if (float.IsNaN(last)) last = now;
            if (now > last) Simulate(now - last);
            last = now;
        }
        public void Simulate(float deltaTime)
        {
            for (int i = live.Count - 1; i >= 0; i--)
            {
                Particle p = live[i];
                p.energy -= deltaTime;
                p.position += p.velocity * deltaTime;
                if (p.energy <= 0) live.RemoveAt(i); else live[i] = p;
            }
            if (emit)
            {
                carry += (minEmission + maxEmission) * 0.5f * deltaTime;
                int n = (int)carry; carry -= n;
                Add(n);
            }
        }
        void Add(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var v = worldVelocity + transform.rotation * localVelocity
                    + new Vector3(Range(-1f, 1f) * rndVelocity.x, Range(-1f, 1f) * rndVelocity.y, Range(-1f, 1f) * rndVelocity.z);
                float e = Range(minEnergy, maxEnergy);
                live.Add(new Particle { position = transform.position, velocity = v, size = Range(minSize, maxSize), energy = e, startEnergy = e, color = Color.white });
            }
        }
        public Particle[] particles { get { Sync(); return live.ToArray(); } set { Sync(); live = new List<Particle>(value); } }
        public int particleCount { get { Sync(); return live.Count; } }
        public void Emit() { Sync(); Add((int)Range(minEmission, maxEmission)); }
        public void Emit(int count) { Sync(); Add(count); }
        public void ClearParticles() { live.Clear(); }
    }

    public class ParticleAnimator : Component
    {
        /// <summary>
        /// These colours are never applied here and particles stay white, whereas Unity's
        /// ParticleAnimator blends through them over each particle's life.
        /// </summary>
        public Color[] colorAnimation = { Color.white, Color.white, Color.white, Color.white, Color.white };
        [SerializeField] bool destruct;
        // Unity destroys the object once its particles are gone: with emission off, that is when the longest-lived one dies.
        public bool autodestruct
        {
            get { return destruct; }
            set
            {
                destruct = value;
                var pe = GetComponent<ParticleEmitter>();
                if (!value || pe == null || pe.emit) return;
                float left = 0;
                foreach (var p in pe.particles) left = Math.Max(left, p.energy);
                Object.Destroy(gameObject, left);
            }
        }
    }

    public class ParticleRenderer : Renderer { }

    public class SkinnedCloth : Cloth { }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position, velocity;
            public float size, rotation, lifetime, startLifetime;
            public Color color;
        }

        public bool enableEmission = true;
        public float emissionRate = 10f, startSize = 1f, startSpeed = 5f, startLifetime = 5f;
        public Color startColor = Color.white;
        List<Particle> live = new List<Particle>();
        bool playing = true, started;
        float last, carry;

        // Brings the particles up to the virtual clock: they move, age and die; while playing with emission on, new ones come at the rate.
        void Sync()
        {
            float now = Time.time;
            if (!started) { started = true; last = now; }
            float dt = now - last;
            last = now;
            if (dt <= 0) return;
            for (int i = live.Count - 1; i >= 0; i--)
            {
                Particle p = live[i];
                p.lifetime -= dt;
                p.position += p.velocity * dt;
                if (p.lifetime <= 0) live.RemoveAt(i); else live[i] = p;
            }
            if (playing && enableEmission)
            {
                carry += emissionRate * dt;
                int n = (int)carry; carry -= n;
                Add(n);
            }
        }
        /// <summary>
        /// Every particle starts at the transform's position and heads along its forward axis at
        /// startSpeed, while Unity spreads particles by the system's emission shape.
        /// </summary>
        void Add(int count)
        {
            for (int i = 0; i < count; i++)
                live.Add(new Particle
                {
                    position = transform.position, velocity = transform.rotation * Vector3.forward * startSpeed, size = startSize,
                    lifetime = startLifetime, startLifetime = startLifetime, color = startColor
                });
        }
        public bool isPlaying { get { Sync(); return playing; } }
        public int particleCount { get { Sync(); return live.Count; } }
        public void Play() { Sync(); playing = true; }
        public void Stop() { Sync(); playing = false; }
        public void Clear() { Sync(); live.Clear(); }
        public void Emit(int count) { Sync(); Add(count); }
        public int GetParticles(Particle[] particles)
        {
            Sync();
            int n = Math.Min(particles.Length, live.Count);
            live.CopyTo(0, particles, 0, n);
            return n;
        }
        // Particles given a lifetime of zero or less are gone, as Unity drops them.
        public void SetParticles(Particle[] particles, int size)
        {
            Sync();
            live.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) if (particles[i].lifetime > 0) live.Add(particles[i]);
        }
    }
}
