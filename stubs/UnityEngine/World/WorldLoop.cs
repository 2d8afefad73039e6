// Stand-in plumbing for Unity's world systems: hooks physics, animators, agents, audio and particles to the frame loop.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Subscribes the world stand-ins to the engine's frame events once (Reset keeps subscriptions)
    /// and clears their statics when the engine resets.
    /// </summary>
    internal static class WorldLoop
    {
        private static bool s_hooked;

        internal static void Hook()
        {
            if (s_hooked)
            {
                return;
            }
            s_hooked = true;
            Engine.FixedStepped += Physics.Step;
            Engine.Updated += OnUpdated;
            Engine.Resetting += OnResetting;
        }

        private static void OnUpdated()
        {
            float dt = Time.deltaTime;
            foreach (var a in Live<Animator>())
            {
                a.Tick(dt);
            }
            foreach (var agent in Live<AI.NavMeshAgent>())
            {
                agent.Tick(dt);
            }
            foreach (var ps in Live<ParticleSystem>())
            {
                ps.Tick(dt);
            }
            float unscaled = Time.unscaledDeltaTime;
            foreach (var source in Live<AudioSource>())
            {
                source.Tick(unscaled);
            }
        }

        private static void OnResetting()
        {
            Physics.ResetStatics();
            EventSystems.EventSystem.current = null;
        }

        /// <summary>A snapshot of the live components of a type, so callbacks may create or destroy objects.</summary>
        internal static List<T> Live<T>() where T : Component => new List<T>(Engine.Components<T>());
    }
}
