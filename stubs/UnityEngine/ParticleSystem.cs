// Stand-in for the Unity engine's particle systems: nothing is emitted or drawn. A system is alive from
// Play for its main duration plus its start lifetime (until Stop when it loops), and for the start
// lifetime after Emit; the module settings are kept as plain values.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public enum ParticleSystemRenderMode { Billboard }

    public enum ParticleSystemRenderSpace { View }

    public enum ParticleSystemScalingMode { Hierarchy }

    public enum ParticleSystemShapeType { Box, Circle }

    public enum ParticleSystemSimulationSpace { Local, World }

    public enum ParticleSystemStopAction { None }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystemRenderer : Renderer {

        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
    }

    public class ParticleSystem : Component {

        private readonly Dictionary<string, object> settings = new Dictionary<string, object>();
        private float duration = 5f;
        private float startLifetime = 5f;
        private bool loop;
        private double aliveUntil = double.NegativeInfinity;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        /// <summary>
        /// withChildren is ignored in this stub, as it is in Stop, Simulate and IsAlive; in Unity
        /// it also acts on the particle systems of the children.
        /// </summary>
        public void Play(bool withChildren = true) {
            aliveUntil = loop ? double.PositiveInfinity : Math.Max(aliveUntil, Engine.time + duration + startLifetime);
        }

        /// <summary>StopEmitting lets the particles out live their lifetime; StopEmittingAndClear removes them.</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) {
            // Both arguments must be passed to this stub, unlike Unity, where they default to true
            // and StopEmitting.
            double end = stopBehavior == ParticleSystemStopBehavior.StopEmitting ? Engine.time + startLifetime : Engine.time;
            aliveUntil = Math.Min(aliveUntil, end);
        }

        public void Emit(int count) {
            if (count > 0) {
                aliveUntil = Math.Max(aliveUntil, Engine.time + startLifetime);
            }
        }

        /// <summary>Runs the system t seconds on, from a fresh start when restart is set.</summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep) {
            // All four arguments are required here, while Unity defaults withChildren, restart and
            // fixedTimeStep to true; Unity also leaves the system paused after Simulate, and this
            // stub keeps no paused state.
            if (restart) {
                aliveUntil = loop ? double.PositiveInfinity : Engine.time + duration + startLifetime - t;
            } else if (!double.IsInfinity(aliveUntil)) {
                aliveUntil -= t;
            }
        }

        public bool IsAlive(bool withChildren = true) => Engine.time < aliveUntil;

        private void Set(string setting, object value) => settings[setting] = value;

        public struct MainModule {

            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) {
                this.system = system;
            }

            public float duration {
                get { return system.duration; }
                set { system.duration = value; }
            }

            public MinMaxCurve startLifetime {
                get { return system.startLifetime; }
                // Only constantMax is kept, so a range of 2 to 4 reads back as 4 to 4, unlike
                // Unity, which keeps both ends of the range.
                set { system.startLifetime = value.constantMax; }
            }

            public bool loop {
                get { return system.loop; }
                set { system.loop = value; }
            }

            /// <summary>
            /// These settings have no getters in this stub, unlike Unity, where each can be read
            /// back; the values are only stored in the settings dictionary.
            /// </summary>
            public bool playOnAwake { set { system.Set("playOnAwake", value); } }
            public MinMaxCurve startSize { set { system.Set("startSize", value); } }
            public MinMaxCurve startSpeed { set { system.Set("startSpeed", value); } }
            public MinMaxCurve gravityModifier { set { system.Set("gravityModifier", value); } }
            public MinMaxGradient startColor { set { system.Set("startColor", value); } }
            public int maxParticles { set { system.Set("maxParticles", value); } }
            public ParticleSystemScalingMode scalingMode { set { system.Set("scalingMode", value); } }
            public ParticleSystemSimulationSpace simulationSpace { set { system.Set("simulationSpace", value); } }
            public ParticleSystemStopAction stopAction { set { system.Set("stopAction", value); } }
        }

        public struct EmissionModule {

            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) {
                this.system = system;
            }

            public bool enabled { set { system.Set("emission.enabled", value); } }
            public MinMaxCurve rateOverTime { set { system.Set("emission.rateOverTime", value); } }

            public void SetBursts(Burst[] bursts) => system.Set("emission.bursts", bursts);
        }

        public struct ShapeModule {

            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) {
                this.system = system;
            }

            public bool enabled { set { system.Set("shape.enabled", value); } }
            public ParticleSystemShapeType shapeType { set { system.Set("shape.shapeType", value); } }
            public float radius { set { system.Set("shape.radius", value); } }
            public Vector3 scale { set { system.Set("shape.scale", value); } }
        }

        public struct VelocityOverLifetimeModule {

            private readonly ParticleSystem system;

            internal VelocityOverLifetimeModule(ParticleSystem system) {
                this.system = system;
            }

            public bool enabled { set { system.Set("velocity.enabled", value); } }
            public ParticleSystemSimulationSpace space { set { system.Set("velocity.space", value); } }
            public MinMaxCurve x { set { system.Set("velocity.x", value); } }
            public MinMaxCurve y { set { system.Set("velocity.y", value); } }
            public MinMaxCurve z { set { system.Set("velocity.z", value); } }
        }

        public struct MinMaxCurve {

            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float min, float max) {
                constantMin = min;
                constantMax = max;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant, constant);
        }

        public struct MinMaxGradient {

            public Color color;

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }

        public struct Burst {

            public float time;
            public short count;

            public Burst(float time, short count) {
                this.time = time;
                this.count = count;
            }
        }
    }
}
