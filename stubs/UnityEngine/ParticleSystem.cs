// Stand-in for the Unity engine's particle systems: nothing is emitted or drawn; a system is alive from
// Play for its main duration plus its start lifetime.
namespace UnityEngine {

    public class ParticleSystem : Component {

        private float duration = 5f;
        private float startLifetime = 5f;
        private double playedAt = double.NegativeInfinity;

        public MainModule main => new MainModule(this);

        public void Play(bool withChildren = true) {
            playedAt = Engine.time;
        }

        public bool IsAlive(bool withChildren = true) => Engine.time < playedAt + duration + startLifetime;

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
                set { system.startLifetime = value.constantMax; }
            }
        }

        public struct MinMaxCurve {

            public float constantMin;
            public float constantMax;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constantMin = constant, constantMax = constant };
        }
    }
}
