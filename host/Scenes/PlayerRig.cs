// The player object of scene 1: body, brain, abilities, and the visual that carries the Animator.
using Animation;
using Movement;
using Player;
using UnityEngine;
using UnityEngine.AI;

namespace Host
{
    /// <summary>
    /// Every reference between components is passed by serialized field name through Kit.Add, which
    /// fills fields with Wire, so a renamed field fails here with MissingFieldException rather than
    /// leaving a null. Components are added in order, so each value is built before it is handed
    /// on.
    /// </summary>
    internal static class PlayerRig
    {
        /// <summary>
        /// Root (pivot at the feet): controller, body, brain, feature, damage, dash charges, catch,
        /// look highlight and the turret gate. Visual: Animator, its wrapper and the attack, which
        /// the attack state's Throw event calls.
        /// </summary>
        public static GameObject Build(Vector3 position)
        {
            // The controller's centre is height × 0.5, so with height 2 it sits at (0, 1, 0) and
            // the body spans y 0 to 2 above the root.
            GameObject root = Kit.Root("Player", position, LayerMask.NameToLayer("Player"));
            CharacterController cc = Kit.Controller(root, 0.5f, 2f);
            root.AddComponent<Rigidbody>();
            var agent = root.AddComponent<NavMeshAgent>();
            // The agent starts disabled and is only handed to the movement controller as its
            // navMeshAgent.
            agent.enabled = false;

            GameObject visual = Kit.Child(root, "Visual");
            GameObject throwPoint = Kit.Child(visual, "ThrowPoint", new Vector3(0f, 1.5f, 0.8f));
            GameObject staff = Kit.Child(visual, "Staff", new Vector3(0.4f, 1f, 0.3f));
            GameObject hold = Kit.Child(visual, "HoldPoint", new Vector3(0f, 0.2f, 2.2f));
            GameObject trail = Kit.Child(visual, "Trail");
            trail.SetActive(false);
            GameObject target = Kit.Child(root, "TurretTarget", new Vector3(0f, 1.2f, 0f));
            GameObject marker = Kit.Child(root, "LookMarker");
            marker.SetActive(false);
            // The proxy capsule copies the controller's size (radius 0.5, height 2, centre y 1).
            GameObject proxy = Kit.Child(root, "CollisionProxy");
            var capsule = proxy.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 2f;
            capsule.center = new Vector3(0f, 1f, 0f);

            // The Animator sits on the visual, so the Throw event 0.15 s into the 0.4 s attack
            // goes to the visual's components, where PlayerAttackController is added next.
            Animator animator = Kit.Animator(visual, "idle")
                .State("attack", 0.4f, PlayerAnimatorController.AttackTrigger, (0.15f, "Throw"));
            var anim = visual.Add<PlayerAnimatorController>("animator", animator);
            // Reading Prefabs.Current here builds every prefab template the first time it is used.
            var attack = visual.Add<PlayerAttackController>("spawnPoint", throwPoint.transform,
                "projectilePrefab", Prefabs.Current.Impulse, "mask", Kit.Mask("Trap", "Enemy", "Boss"));

            // The masks are ints; Wire turns an int into a LayerMask when the field is one.
            var movement = root.Add<BaseMovementController>("visual", visual.transform, "collisionProxy", proxy,
                "cc", cc, "navMeshAgent", agent, "groundMask", Kit.Mask("Ground", "Obstacle"));
            // Add reuses a component that is already on the object, so these never create
            // duplicates.
            var receiver = root.Add<PlayerDamageReceiver>();
            var dash = root.Add<DashCharges>();
            var gate = root.Add<TurretGate>();
            var catching = root.Add<CatchAbility>("enemyMask", Kit.Mask("Enemy"), "holdPoint", hold.transform);
            var look = root.Add<PlayerLookHighlight>("enemyMask", Kit.Mask("Enemy"), "marker", marker);
            var brain = root.Add<PlayerBrain>("movement", movement, "damageReceiver", receiver,
                "attackController", attack, "animController", anim, "visual", visual.transform,
                "dashCharges", dash, "catchAbility", catching, "lookHighlight", look,
                "pushPower", 12f, "objectsMask", Kit.Mask("Enemy"), "turretGate", gate,
                "TurretTarget", target, "Staff", staff, "Trails", new[] { trail });
            // Wire.Make creates a Health object with 3000 of 3000 health and stores it in the
            // feature's health field.
            root.Add<PlayerFeature>("brain", brain, "movement", movement, "damageReceiver", receiver,
                "health", Wire.Make(typeof(Health), "maxHealth", 3000, "currentHealth", 3000),
                "attack", attack, "catchAbility", catching, "animator", anim, "dashCharges", dash);
            return root;
        }
    }
}
