// Stand-in for UnityEngine.ParticleSystem (its modules, MinMaxCurve, MinMaxGradient, Burst),
// ParticleSystemRenderer and their enums. They hold the values code sets and reads; no
// particles are simulated or drawn.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12, Rectangle = 18 }

    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
        }

        public struct MinMaxGradient
        {
        }

        public struct Burst
        {
        }

        public struct MainModule
        {
        }

        public struct EmissionModule
        {
        }

        public struct ShapeModule
        {
        }

        public struct VelocityOverLifetimeModule
        {
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
