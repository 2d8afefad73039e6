/*
 * Persistent single UI controller that pairs screen kinds with GameScreen objects and shows or
 * hides them. The screen list comes from the serialized array or from RebuildScreens, which scans
 * the scene and keeps only screens whose exact type is in a fixed table. Show and GetScreen then
 * search that array in order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Persists across scene loads.
    /// Handles showing/hiding game screens.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        [SerializeField] private GameScreenEntry[] screens;

        /// <summary>
        /// Keys are exact runtime types, so a subclass of one of these screens gets no match and is
        /// skipped.
        /// </summary>
        private static readonly Dictionary<Type, GameScreenType> ScreenTypeMap = new()
        {
            { typeof(MainScreen),    GameScreenType.MainMenu      },
            { typeof(CharacterHUD),  GameScreenType.GameplayHUD    },
            { typeof(CutsceneView),  GameScreenType.Cutscene       },
            { typeof(LoseScreen),    GameScreenType.Lose           },
            { typeof(WinScreen),     GameScreenType.Win            },
        };

        public static UIManager Instance { get; private set; }

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public T GetScreen<T>(GameScreenType type) where T : GameScreen
        {
            // Returns the first entry of that kind, cast with as, so the result is null both when
            // nothing matches and when the screen is not a T.
            foreach (var entry in screens)
            {
                if (entry.type == type)
                    return entry.screen as T;
            }
            return null;
        }

        /// <summary>
        /// Show the specified screen. Pass hideAllOthers = false to allow multiple screens active at once.
        /// </summary>
        public void Show(GameScreenType type, bool hideAllOthers = true)
        {
            // Every entry of the requested kind gets Show, even if listed twice. With
            // hideAllOthers true, each other entry gets Hide.
            foreach (var entry in screens)
            {
                if (entry.type == type)
                    entry.screen.Show();
                else if (hideAllOthers)
                    entry.screen.Hide();
            }
        }

        public void RebuildScreens()
        {
            // Includes inactive objects, so screens on disabled GameObjects are found too.
            var found = FindObjectsByType<GameScreen>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            var list = new List<GameScreenEntry>(found.Length);
            foreach (var s in found)
            {
                if (ScreenTypeMap.TryGetValue(s.GetType(), out var type))
                    list.Add(new GameScreenEntry { type = type, screen = s });
            }
            // Replaces the whole array, dropping entries set in the Inspector.
            screens = list.ToArray();
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}
