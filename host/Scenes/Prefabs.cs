// Prefab templates kept outside the scenes: enemies, projectiles, souls, impacts, audio emitters.
using Animation;
using Assets._EnemyIsYou.Scripts.Enemy;
using Audio;
using Boss;
using Combat;
using Enemy;
using EnemyIsYou.Enemy;
using Movement;
using Player;
using UnityEngine;
using UnityEngine.AI;

namespace Host
{
    /// <summary>
    /// Holds one set of prefab templates, built lazily on first Current access and dropped on
    /// Engine.Resetting, so the next access after a reset rebuilds all of them.
    /// </summary>
    internal sealed class Prefabs
    {
        private static Prefabs s_current;

        static Prefabs()
        {
            // The static constructor runs once per type, so the handler is subscribed only once.
            Engine.Resetting += () => s_current = null;
        }

        /// <summary>
        /// ??= builds the instance only while s_current is null.
        /// </summary>
        public static Prefabs Current => s_current ??= new Prefabs();

        public readonly BaseMovementController Melee;
        public readonly BaseMovementController Ranged;
        public readonly RangedProjectile RangedShot;
        public readonly BossProjectile BossShot;
        public readonly BossArcProjectile BossShell;
        public readonly ImpulseProjectile Impulse;
        public readonly SoulProjectile Soul;
        public readonly ImpactEffect Impact;
        public readonly AudioEmitter Emitter;

        private Prefabs()
        {
            // Boss shots test this mask, which also includes the player, enemy and boss layers.
            int shotMask = Kit.Mask("Default", "Ground", "Obstacle", "Player", "Enemy", "Boss");

            GameObject go = Template("RangedProjectile", "Projectile");
            // A trigger sphere of radius 0.25.
            Kit.Sphere(go, 0.25f, true);
            RangedShot = go.Add<RangedProjectile>("knockbackForce", 8f);

            // No collider: it finds its hits by a ray along each frame's travel.
            go = Template("BossProjectile", "Projectile");
            BossShot = go.Add<BossProjectile>("speed", 20f, "maxLifetime", 6f, "mask", shotMask);

            go = Template("BossArcProjectile", "Projectile");
            // The shell's trigger sphere is 0.3; its area radius is 3 and it affects only the
            // Player and Enemy layers.
            Kit.Sphere(go, 0.3f, true);
            BossShell = go.Add<BossArcProjectile>("aoeRadius", 3f, "upwardForce", 0.4f, "knockbackForce", 6f,
                "mask", Kit.Mask("Player", "Enemy"));

            go = Template("ImpulseProjectile", "Projectile");
            Impulse = go.Add<ImpulseProjectile>("speed", 25f, "activationRadius", 1.5f);

            go = Template("Soul", "Projectile");
            // The Soul template carries both the homing mover and SoulProjectile on one object.
            go.Add<CurvedHomingProjectile>();
            Soul = go.Add<SoulProjectile>();

            go = Template("ImpactEffect", "Default");
            var particles = go.AddComponent<ParticleSystem>();
            // MainModule is a handle, so setting duration on this copy changes the particle system
            // itself.
            ParticleSystem.MainModule main = particles.main;
            main.duration = 0.5f;
            Impact = go.Add<ImpactEffect>("particles", particles, "soundType", SoundType.Impact);

            go = Template("AudioEmitter", "Default");
            var source = go.AddComponent<AudioSource>();
            Emitter = go.Add<AudioEmitter>("source", source);

            // Enemy() passes RangedShot to ranged enemies, so these two calls must come after the
            // projectile templates are built.
            Melee = Enemy("MeleeEnemy", false);
            Ranged = Enemy("RangedEnemy", true);
        }

        private static GameObject Template(string name, string layer)
        {
            GameObject go = Engine.NewPrefab(name);
            go.layer = LayerMask.NameToLayer(layer);
            return go;
        }

        /// <summary>
        /// Root: body, brain, health, soul drop and the thrown-enemy flight (off until a throw).
        /// Visual: the Animator with its wrapper and the attack, which its events call.
        /// </summary>
        private BaseMovementController Enemy(string name, bool ranged)
        {
            GameObject root = Template(name, "Enemy");
            // Height 1.8 puts the controller's centre at 0.9, which the proxy capsule below
            // matches.
            Kit.Controller(root, 0.4f, 1.8f);
            root.AddComponent<Rigidbody>();
            var agent = root.AddComponent<NavMeshAgent>();
            agent.enabled = false;

            GameObject visual = Kit.Child(root, "Visual");
            GameObject proxy = Kit.Child(root, "CollisionProxy");
            var capsule = proxy.AddComponent<CapsuleCollider>();
            capsule.radius = 0.4f;
            capsule.height = 1.8f;
            capsule.center = new Vector3(0f, 0.9f, 0f);

            var movement = root.Add<BaseMovementController>("visual", visual.transform, "collisionProxy", proxy,
                "cc", root.GetComponent<CharacterController>(), "navMeshAgent", agent,
                "groundMask", Kit.Mask("Ground", "Obstacle"));
            int hp = ranged ? GameAssets.RangedHp : GameAssets.MeleeHp;
            var health = root.Add<EnemyHealth>("maxHealth", hp, "currentHealth", hp);
            // DeadLayerSetter goes on the visual because that is where the Animator sends the die
            // clip's Apply event.
            visual.Add<DeadLayerSetter>("deadMask", Kit.Mask("Dead"));

            Animator animator = Kit.Animator(visual, "idle");
            // The death clip holds its last pose and ends by moving the visual to the dead layer.
            animator.AddState("die", 1f, MeleeEnemyAnimatorController.DieTrigger, loop: true);
            animator.AddEvent("die", 0.9f, "Apply");
            if (ranged)
            {
                // The ranged attack lasts 0.9 s and fires Throw halfway, at 0.45 s; the 0.3 s hit
                // state has no events.
                animator.State("attack", 0.9f, RangedEnemyAnimatorController.AttackTrigger, (0.45f, "Throw"))
                    .State("hit", 0.3f, RangedEnemyAnimatorController.HitTrigger);
                GameObject firePoint = Kit.Child(visual, "FirePoint", new Vector3(0f, 1.4f, 0.9f));
                // The same damage, 100, is set on both the attack controller and the brain.
                var attack = visual.Add<RangedEnemyAttackController>("projectilePrefab", RangedShot,
                    "firePoint", firePoint.transform, "damage", 100);
                var wrapper = visual.Add<RangedEnemyAnimatorController>("animator", animator);
                root.Add<RangedEnemyBrain>("movement", movement, "health", health, "animator", wrapper,
                    "attackController", attack, "damage", 100);
            }
            else
            {
                // In the 1 s melee attack, AttackPreparationStart fires at 0.05 s and Hit at 0.55
                // s, and the visual's MeleeAttackController receives both.
                animator.State("attack", 1f, MeleeEnemyAnimatorController.AttackTrigger,
                        (0.05f, "AttackPreparationStart"), (0.55f, "Hit"))
                    .State("hit", 0.35f, MeleeEnemyAnimatorController.HitTrigger);
                // Melee hits deal 80 and only test the Player layer.
                var attack = visual.Add<MeleeAttackController>("attackDamage", 80, "attackLayer", Kit.Mask("Player"));
                var wrapper = visual.Add<MeleeEnemyAnimatorController>("animator", animator);
                root.Add<MeleeEnemyBrain>("movement", movement, "health", health, "animator", wrapper,
                    "attackController", attack);
            }

            root.Add<EnemySoulDrop>("health", health);
            // The thrown enemy stops on enemies, the boss or obstacles, and only the Boss layer is
            // passed as its target mask.
            var flight = root.Add<CaughtEnemyProjectile>("movement", movement, "health", health,
                "hitMask", Kit.Mask("Enemy", "Boss", "Obstacle"), "targetLayerMask", Kit.Mask("Boss"));
            // Enabled by CatchAbility only for the throw.
            flight.enabled = false;
            // The movement controller is what the Melee and Ranged fields keep as the handle to
            // each enemy template.
            return movement;
        }
    }
}
