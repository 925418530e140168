// Stand-in for UnityEngine.ParticleSystem (its modules, MinMaxCurve, MinMaxGradient, Burst),
// ParticleSystemRenderer (added with each ParticleSystem, as in Unity) and their enums. The
// modules are views onto their system, as in Unity: a value set through a copy of a module stays
// on the system. Play, Stop, Clear and Emit keep the playing state and a particle count; no
// particles are simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12, Rectangle = 18 }

    public enum ParticleSystemShapeMultiModeValue { Random = 0, Loop = 1, PingPong = 2, BurstSpread = 3 }

    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        // ---- values that vary: a constant, two constants, or a curve ----

        [Serializable]
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode m_Mode;
            private float m_ConstantMin;
            private float m_ConstantMax;
            private float m_CurveMultiplier;
            private AnimationCurve m_CurveMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = 0f; m_ConstantMax = constant; m_CurveMultiplier = 0f; m_CurveMax = null;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; m_CurveMultiplier = 0f; m_CurveMax = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                m_Mode = ParticleSystemCurveMode.Curve; m_ConstantMin = 0f; m_ConstantMax = 0f; m_CurveMultiplier = multiplier; m_CurveMax = curve;
            }

            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            internal bool IsTwoConstants => m_Mode == ParticleSystemCurveMode.TwoConstants;
            public float curveMultiplier { get => m_CurveMultiplier; set => m_CurveMultiplier = value; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            private ParticleSystemGradientMode m_Mode;
            private Color m_ColorMin;
            private Color m_ColorMax;
            private Gradient m_GradientMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color; m_ColorMin = Color.black; m_ColorMax = color; m_GradientMax = null;
            }

            public MinMaxGradient(Color min, Color max)
            {
                m_Mode = ParticleSystemGradientMode.TwoColors; m_ColorMin = min; m_ColorMax = max; m_GradientMax = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                m_Mode = ParticleSystemGradientMode.Gradient; m_ColorMin = Color.black; m_ColorMax = Color.black; m_GradientMax = gradient;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        [Serializable]
        public struct Burst
        {
            private float m_Time;
            private MinMaxCurve m_Count;

            public Burst(float time, short count) { m_Time = time; m_Count = new MinMaxCurve(count); }
            public Burst(float time, short minCount, short maxCount) { m_Time = time; m_Count = new MinMaxCurve(minCount, maxCount); }
            public Burst(float time, MinMaxCurve count) { m_Time = time; m_Count = count; }

            public float time { get => m_Time; set => m_Time = value; }
            public MinMaxCurve count { get => m_Count; set => m_Count = value; }
            public short minCount
            {
                get => (short)(m_Count.IsTwoConstants ? m_Count.constantMin : m_Count.constant);
                set => m_Count = new MinMaxCurve(value, maxCount);
            }
            public short maxCount
            {
                get => (short)m_Count.constantMax;
                set => m_Count = new MinMaxCurve(minCount, value);
            }
        }

        // ---- the system's values, which the module views read and write ----

        [Serializable]
        private sealed class Data
        {
            public float duration = 5f;
            public bool loop = true;
            public bool playOnAwake = true;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxGradient startColor = Color.white;
            public MinMaxCurve gravityModifier = 0f;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;

            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f;
            public MinMaxCurve rateOverDistance = 0f;
            public List<Burst> bursts = new List<Burst>();

            public bool shapeEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f;
            public float radiusThickness = 1f;
            public float angle = 25f;
            public float length = 5f;
            public Vector3 scale = Vector3.one;
            public ParticleSystemShapeMultiModeValue arcMode;

            public bool velocityEnabled;
            public MinMaxCurve velX = 0f, velY = 0f, velZ = 0f, orbitalZ = 0f, radial = 0f, speedModifier = 1f;

            public bool noiseEnabled;
            public MinMaxCurve noiseStrength = 1f;
            public float noiseFrequency = 0.5f;
            public MinMaxCurve noiseScrollSpeed = 0f;

            public bool trailsEnabled;
            public float trailsRatio = 1f;
            public MinMaxCurve trailsLifetime = 1f;
            public float trailsMinVertexDistance = 0.2f;
            public bool trailsWorldSpace;
            public bool trailsDieWithParticles = true;
            public MinMaxCurve trailsWidth = 1f;

            public bool colorEnabled;
            public MinMaxGradient colorOverLifetime = Color.white;

            public bool sizeEnabled;
            public MinMaxCurve sizeOverLifetime = 1f;
        }

        private Data d = new Data();
        [NonSerialized] private bool m_Playing;
        [NonSerialized] private bool m_Emitting;
        [NonSerialized] private int m_Count;

        public struct MainModule
        {
            private readonly Data d;
            internal MainModule(ParticleSystem ps) { d = ps.d; }

            public float duration { get => d.duration; set => d.duration = value; }
            public bool loop { get => d.loop; set => d.loop = value; }
            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public MinMaxCurve startSpeed { get => d.startSpeed; set => d.startSpeed = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
            public MinMaxCurve gravityModifier { get => d.gravityModifier; set => d.gravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => d.scalingMode; set => d.scalingMode = value; }
        }

        public struct EmissionModule
        {
            private readonly Data d;
            internal EmissionModule(ParticleSystem ps) { d = ps.d; }

            public bool enabled { get => d.emissionEnabled; set => d.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => d.rateOverTime; set => d.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => d.rateOverTime.constant; set { MinMaxCurve c = d.rateOverTime; c.constant = value; d.rateOverTime = c; } }
            public MinMaxCurve rateOverDistance { get => d.rateOverDistance; set => d.rateOverDistance = value; }
            public float rateOverDistanceMultiplier { get => d.rateOverDistance.constant; set { MinMaxCurve c = d.rateOverDistance; c.constant = value; d.rateOverDistance = c; } }
            public int burstCount { get => d.bursts.Count; set { while (d.bursts.Count > value) d.bursts.RemoveAt(d.bursts.Count - 1); while (d.bursts.Count < value) d.bursts.Add(new Burst(0f, 30)); } }

            public void SetBursts(Burst[] bursts) { d.bursts = new List<Burst>(bursts ?? new Burst[0]); }
            public void SetBursts(Burst[] bursts, int size) { d.bursts = new List<Burst>(bursts ?? new Burst[0]); burstCount = size; }
            public int GetBursts(Burst[] bursts)
            {
                int n = Math.Min(bursts.Length, d.bursts.Count);
                for (int i = 0; i < n; i++) bursts[i] = d.bursts[i];
                return n;
            }
            public Burst GetBurst(int index) => d.bursts[index];
            public void SetBurst(int index, Burst burst) { d.bursts[index] = burst; }
        }

        public struct ShapeModule
        {
            private readonly Data d;
            internal ShapeModule(ParticleSystem ps) { d = ps.d; }

            public bool enabled { get => d.shapeEnabled; set => d.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => d.shapeType; set => d.shapeType = value; }
            public float radius { get => d.radius; set => d.radius = value; }
            public float radiusThickness { get => d.radiusThickness; set => d.radiusThickness = value; }
            public float angle { get => d.angle; set => d.angle = value; }
            public float length { get => d.length; set => d.length = value; }
            public Vector3 scale { get => d.scale; set => d.scale = value; }
            public ParticleSystemShapeMultiModeValue arcMode { get => d.arcMode; set => d.arcMode = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly Data d;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { d = ps.d; }

            public bool enabled { get => d.velocityEnabled; set => d.velocityEnabled = value; }
            public MinMaxCurve x { get => d.velX; set => d.velX = value; }
            public MinMaxCurve y { get => d.velY; set => d.velY = value; }
            public MinMaxCurve z { get => d.velZ; set => d.velZ = value; }
            public float xMultiplier { get => d.velX.constant; set { MinMaxCurve c = d.velX; c.constant = value; d.velX = c; } }
            public float yMultiplier { get => d.velY.constant; set { MinMaxCurve c = d.velY; c.constant = value; d.velY = c; } }
            public float zMultiplier { get => d.velZ.constant; set { MinMaxCurve c = d.velZ; c.constant = value; d.velZ = c; } }
            public MinMaxCurve orbitalZ { get => d.orbitalZ; set => d.orbitalZ = value; }
            public MinMaxCurve radial { get => d.radial; set => d.radial = value; }
            public MinMaxCurve speedModifier { get => d.speedModifier; set => d.speedModifier = value; }
        }

        public struct NoiseModule
        {
            private readonly Data d;
            internal NoiseModule(ParticleSystem ps) { d = ps.d; }

            public bool enabled { get => d.noiseEnabled; set => d.noiseEnabled = value; }
            public MinMaxCurve strength { get => d.noiseStrength; set => d.noiseStrength = value; }
            public float frequency { get => d.noiseFrequency; set => d.noiseFrequency = value; }
            public MinMaxCurve scrollSpeed { get => d.noiseScrollSpeed; set => d.noiseScrollSpeed = value; }
        }

        public struct TrailModule
        {
            private readonly Data d;
            internal TrailModule(ParticleSystem ps) { d = ps.d; }

            public bool enabled { get => d.trailsEnabled; set => d.trailsEnabled = value; }
            public float ratio { get => d.trailsRatio; set => d.trailsRatio = value; }
            public MinMaxCurve lifetime { get => d.trailsLifetime; set => d.trailsLifetime = value; }
            public float minVertexDistance { get => d.trailsMinVertexDistance; set => d.trailsMinVertexDistance = value; }
            public bool worldSpace { get => d.trailsWorldSpace; set => d.trailsWorldSpace = value; }
            public bool dieWithParticles { get => d.trailsDieWithParticles; set => d.trailsDieWithParticles = value; }
            public MinMaxCurve widthOverTrail { get => d.trailsWidth; set => d.trailsWidth = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly Data d;
            internal ColorOverLifetimeModule(ParticleSystem ps) { d = ps.d; }

            public bool enabled { get => d.colorEnabled; set => d.colorEnabled = value; }
            public MinMaxGradient color { get => d.colorOverLifetime; set => d.colorOverLifetime = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly Data d;
            internal SizeOverLifetimeModule(ParticleSystem ps) { d = ps.d; }

            public bool enabled { get => d.sizeEnabled; set => d.sizeEnabled = value; }
            public MinMaxCurve size { get => d.sizeOverLifetime; set => d.sizeOverLifetime = value; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public TrailModule trails => new TrailModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        // ---- playing ----

        public bool isPlaying => m_Playing;

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || gameObject == null) return new[] { this };
            return gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) { ps.m_Playing = true; ps.m_Emitting = true; }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Emitting = false;
                ps.m_Playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Count = 0;
            }
        }

        public void Clear() => Clear(true);

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Count = 0;
        }

        public void Emit(int count)
        {
            // Emitted particles have no lifetime in this stub: the count drops only on Clear or on
            // Stop with StopEmittingAndClear, so IsAlive stays true after a Stop with
            // StopEmitting. In Unity, emitted particles die when their start lifetime runs out,
            // and the system then stops being alive.
            m_Count = Math.Min(d.maxParticles, m_Count + Math.Max(0, count));
        }

        public bool IsAlive() => IsAlive(true);

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                if (ps.m_Playing || ps.m_Count > 0) return true;
            return false;
        }

        // Unity starts a system with playOnAwake when it is enabled.
        private void OnEnable()
        {
            if (d.playOnAwake) { m_Playing = true; m_Emitting = true; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Material trailMaterial { get; set; }
        public bool allowRoll { get; set; } = true;
    }
}
