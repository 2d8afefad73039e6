/*
 * Gives an in-game debug overlay whose canvas starts hidden and is toggled with F12, with controls
 * that change game and save state directly. Start wires the listeners. Picking a level writes it
 * into the save and reloads the active scene, and deleting the save also reloads it. The static
 * targeting methods find every live enemy and the boss and point them at the player's brain or at
 * nothing, and LoseState calls ClearPlayerTargets on defeat.
 */
using System.Linq;
using Boss;
using Enemy;
using EnemyIsYou.Enemy;
using EnemyIsYou.Save;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EnemyIsYou.Debugging
{
    public class DebugPanel : MonoBehaviour
    {
        [SerializeField] private GameObject panelRoot;
        [SerializeField] private Toggle godModeToggle;
        [SerializeField] private TMP_Dropdown levelDropdown;
        [SerializeField] private Button killPlayerButton;
        [SerializeField] private Button killAllEnemiesButton;
        [SerializeField] private Button deleteSaveButton;
        [SerializeField] private Button clearPlayerTargetButton;
        [SerializeField] private Button setPlayerTargetButton;
        
        public Canvas canvas;
        
        /// <summary>
        /// Static, so any code can read it without a panel reference and it keeps its value across
        /// scene reloads; here only the god mode toggle writes it.
        /// </summary>
        public static bool IsInvincible { get; set; }

        /// <summary>
        /// Only the canvas is disabled, not the GameObject, so Update keeps running and can still
        /// catch F12.
        /// </summary>
        private void Awake()
        {
            canvas.enabled = false;
        }

        private void Start()
        {
            godModeToggle.onValueChanged.AddListener(OnGodModeToggled);
            levelDropdown.onValueChanged.AddListener(OnLevelChanged);
            var level = SaveDataProvider.Instance.CurrentSave.ReachedLevel;
            // Shows the stored level index, clamped to the dropdown range, as OnLevelChanged stores
            // the index as is.
            levelDropdown.SetValueWithoutNotify(Mathf.Clamp(level, 0, levelDropdown.options.Count - 1));
            
            killPlayerButton.onClick.AddListener(OnKillPlayerClicked);
            killAllEnemiesButton.onClick.AddListener(OnKillAllEnemiesClicked);
            deleteSaveButton.onClick.AddListener(OnDeleteSaveClicked);
            clearPlayerTargetButton.onClick.AddListener(() => ClearPlayerTargets());
            setPlayerTargetButton.onClick.AddListener(() => SetPlayerTargets());
        }

        private void Update()
        {
            // Keyboard.current is null when no keyboard is present, so this check keeps the toggle
            // from throwing.
            if (Keyboard.current != null &&
                Keyboard.current.f12Key.wasPressedThisFrame)
            {
                canvas.enabled = !canvas.enabled;
            }
        }

        private void OnGodModeToggled(bool value)
        {
            IsInvincible = value;
        }
        
        public static void ClearPlayerTargets()
        {
            var player = PlayerFeature.Instance.Brain.transform;

            // Unity cannot search a scene for an interface type, so every MonoBehaviour is fetched
            // and then filtered to IEnemy; each call scans the whole scene.
            var enemies = Object
                .FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None)
                .OfType<global::Enemy.IEnemy>();

            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead)
                {
                    enemy.SetPlayerTarget(null);
                }
            }

            // The boss is retargeted through its own singleton, and the checks skip it when none
            // exists or it is dead.
            if (BossBrain.Instance != null && !BossBrain.Instance.IsDead)
            {
                BossBrain.Instance.SetPlayerTarget(null);
            }
        }

        public static void SetPlayerTargets()
        {
            var brain = PlayerFeature.Instance.Brain;
            // Skips retargeting when the player's brain is missing or destroyed.
            if (brain == null) return;
            var player = brain.transform;

            var enemies = Object
                .FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None)
                .OfType<global::Enemy.IEnemy>();

            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead)
                {
                    enemy.SetPlayerTarget(player);
                }
            }

            if (BossBrain.Instance != null && !BossBrain.Instance.IsDead)
            {
                BossBrain.Instance.SetPlayerTarget(player);
            }
        }

        private void OnKillPlayerClicked()
        {
            // Kills the player by dealing 9999 damage through the normal health path; it does
            // nothing when there is no player feature.
            if (PlayerFeature.Instance != null)
                PlayerFeature.Instance.Health.ApplyDamage(9999);
        }

        private void OnKillAllEnemiesClicked()
        {
            // Kill returns early for enemies already at zero health, so dead enemies do not raise
            // OnDeath again.
            var enemies = Object.FindObjectsByType<EnemyHealth>(FindObjectsSortMode.None);
            foreach (var enemy in enemies)
                enemy.Kill();
        }

        private void OnDeleteSaveClicked()
        {
            SaveDataProvider.Instance.Reset();
            
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
        
        private void OnLevelChanged(int index)
        {
            var newLevel = index;

            // SetValueWithoutNotify in Start keeps the initial value from reaching this method,
            // and this check skips the save and reload when the chosen index already matches the
            // save.
            if (SaveDataProvider.Instance.CurrentSave.ReachedLevel == newLevel)
                return;

            SaveDataProvider.Instance.CurrentSave.ReachedLevel = newLevel;
            SaveDataProvider.Instance.Save();

            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }
}
