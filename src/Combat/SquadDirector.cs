/*
 * Takes over groups of freshly spawned enemies and marches them together to a rally point, keeping
 * each unit's offset from the group centre so the formation shape survives the march. While
 * marching, each unit's AI component is disabled and Update drives movement and the walk animation
 * itself. Units move by NavMesh, or by direct steering when off the mesh or stuck past a timeout.
 * When every member is in place the group is flagged arrived and its callback fires. It is then
 * handed back to the AI either at once or, with autoRelease off, when ReleaseAllUnreleased is
 * called.
 */
using System;
using System.Collections.Generic;
using Enemy;
using Movement;
using UnityEngine;

namespace Combat
{
    public class SquadDirector : MonoBehaviour
    {
        private const string Speed = "speed";
        
        [SerializeField] private float marchSpeed = 5f;
        [SerializeField] private float arrivalRadius = 1f;
        /// <summary>
        /// Seconds a unit may follow its NavMesh path before it is switched to direct steering.
        /// </summary>
        private const float MarchTimeout = 30f;
        
        /// <summary>
        /// Groups that are still marching, or that have arrived and are waiting in place for a
        /// manual release.
        /// </summary>
        private readonly List<SquadGroup> activeGroups = new();

        private class SquadMember
        {
            public BaseMovementController unit;
            public IEnemy brain;
            public Animator animator;
            /// <summary>
            /// Offset from the squad's average starting position; destination is rallyPoint plus
            /// this offset.
            /// </summary>
            public Vector3 offset;
            public Vector3 destination;
            public float marchStartTime;
        }

        private class SquadGroup
        {
            public Vector3 rallyPoint;
            public Transform playerTarget;
            public List<SquadMember> members;
            public Action onArrived;
            public bool arrived;
            public bool autoRelease = true;
        }

        public void MarchAll(List<BaseMovementController> squad, Vector3 rallyPoint, Transform playerTarget,
            Action onArrived = null, bool autoRelease = true)
        {
            // Example: units at x = 0 and x = 4 give a centre at x = 2 and offsets of −2 and +2,
            // so they also stand 4 apart around the rally point.
            Vector3 squadCenter = Vector3.zero;
            for (int i = 0; i < squad.Count; i++)
                squadCenter += squad[i].transform.position;
            squadCenter /= squad.Count;
    
            var group = new SquadGroup
            {
                rallyPoint = rallyPoint,
                playerTarget = playerTarget,
                onArrived = onArrived,
                autoRelease = autoRelease,
                members = new List<SquadMember>(squad.Count)
            };

            for (int i = 0; i < squad.Count; i++)
            {
                var unit = squad[i];
                unit.TryGetComponent(out IEnemy brain);
                (brain as MonoBehaviour)!.enabled = false;
                Animator anim = unit.GetComponentInChildren<Animator>();
                Vector3 offset = unit.transform.position - squadCenter;

                // Each unit switches to NavMesh pathing and is sent to its own spot at marchSpeed.
                unit.SwitchToNavMesh();
                Vector3 dest = rallyPoint + offset;
                unit.SetNavDestination(dest, marchSpeed);

                group.members.Add(new SquadMember
                {
                    unit = unit,
                    brain = brain,
                    animator = anim,
                    offset = offset,
                    destination = dest,
                    marchStartTime = Time.time
                });
            }

            activeGroups.Add(group);
        }
        
        /// <summary>
        /// Frees only groups that have arrived and are waiting for a manual release; groups still
        /// marching are left alone. Iterating backwards keeps the loop indices valid after
        /// RemoveAt.
        /// </summary>
        public void ReleaseAllUnreleased()
        {
            for (int i = activeGroups.Count - 1; i >= 0; i--)
            {
                var group = activeGroups[i];
                if (group.arrived && !group.autoRelease)
                {
                    ReleaseGroup(group);
                    activeGroups.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Aborts every group, whether marching or waiting, and hands each unit straight back to
        /// its AI, targeting the player or nothing if the unit is dead.
        /// </summary>
        public void StopAll()
        {
            for (int i = activeGroups.Count - 1; i >= 0; i--)
            {
                var group = activeGroups[i];
                for (int j = 0; j < group.members.Count; j++)
                {
                    var m = group.members[j];
                    m.unit.Stop();
                    if (m.brain != null)
                        (m.brain as MonoBehaviour)!.enabled = true;
                    m.brain?.SetPlayerTarget(m.brain.IsDead ? null : group.playerTarget);
                }
            }
            activeGroups.Clear();
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            for (int g = activeGroups.Count - 1; g >= 0; g--)
            {
                var group = activeGroups[g];

                // An arrived group still in the list stays here until ReleaseAllUnreleased, unless
                // autoRelease is set.
                if (group.arrived)
                {
                    if (group.autoRelease)
                    {
                        ReleaseGroup(group);
                        activeGroups.RemoveAt(g);
                    }
                    continue;
                }

                bool allArrived = TickGroup(group, dt);

                if (allArrived)
                {
                    group.arrived = true;
                    // Nav movement is stopped, units leave the NavMesh, and speed is zeroed before
                    // the callback, so the walk animation stops while the group waits.
                    for (int i = 0; i < group.members.Count; i++)
                    {
                        var m = group.members[i];
                        m.unit.StopNavMovement();
                        m.unit.SwitchFromNavMesh();
                        m.animator.SetFloat(Speed, 0f);
                    }
                    // The callback runs before any automatic release, in the same frame the last
                    // unit arrives.
                    group.onArrived?.Invoke();
                    
                    if (group.autoRelease)
                    {
                        ReleaseGroup(group);
                        activeGroups.RemoveAt(g);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when every member counts as arrived this frame. On the NavMesh that
        /// means the agent's own reached check; off it, being within arrivalRadius of the spot. A
        /// unit that times out reports false on that frame and is measured by distance on later
        /// frames, since it is then off the NavMesh.
        /// </summary>
        private bool TickGroup(SquadGroup group, float dt)
        {
            bool allArrived = true;

            for (int i = 0; i < group.members.Count; i++)
            {
                var m = group.members[i];
                m.unit.Tick(dt);
                // Animation speed is set to marchSpeed for every member each frame, including
                // those already in place.
                m.animator.SetFloat(Speed, marchSpeed);

                float elapsed = Time.time - m.marchStartTime;

                if (m.unit.IsNavMeshActive)
                {
                    if (!m.unit.HasReachedDestination)
                    {
                        // After the timeout a stuck unit leaves the NavMesh and is pushed
                        // straight toward its spot until it is within the arrival radius.
                        if (elapsed > MarchTimeout)
                        {
                            m.unit.SwitchFromNavMesh();
                            Vector3 target = m.destination;
                            // The target takes the unit's own height, so steering stays
                            // horizontal.
                            target.y = m.unit.transform.position.y;
                            m.unit.MoveTowards(target, marchSpeed);
                            m.unit.Tick(dt);
                            allArrived = false;
                        }
                        else
                        {
                            allArrived = false;
                        }
                    }
                }
                else
                {
                    Vector3 target = m.destination;
                    target.y = m.unit.transform.position.y;
                    m.unit.MoveTowards(target, marchSpeed);
                    m.unit.Tick(dt);

                    // Height is matched as well, so vertical offset never blocks arrival. Example:
                    // with arrivalRadius 1, a unit 0.8 from its spot counts as arrived, while one
                    // at 1.2 keeps the group marching.
                    float dist = Vector3.Distance(m.unit.transform.position, target);
                    if (dist > arrivalRadius)
                    {
                        allArrived = false;
                    }
                }
            }

            return allArrived;
        }

        /// <summary>
        /// Stops each unit, re-enables its AI, and points it back at the player.
        /// </summary>
        private void ReleaseGroup(SquadGroup group)
        {
            for (int i = 0; i < group.members.Count; i++)
            {
                var m = group.members[i];
                m.unit.Stop();
                (m.brain as MonoBehaviour)!.enabled = true;
                // Dead units get no target, as in StopAll.
                m.brain.SetPlayerTarget(m.brain.IsDead ? null : group.playerTarget);
            }
        }
    }
}
