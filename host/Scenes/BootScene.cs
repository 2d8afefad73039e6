// Scene 0: Bootstrapp with the scenario list, the loading screen and the persistent singletons.
using Assets._EnemyIsYou.Scripts.Inputs;
using Audio;
using EnemyIsYou;
using Esper.FeelSpeak.UI.UGUI;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds the boot scene's objects in code and gives each component its references by member
    /// name.
    /// </summary>
    internal static class BootScene
    {
        public static void Build()
        {
            GameAssets assets = GameAssets.Current;

            // The dialogue box rides on Bootstrapp's root, which Bootstrapp keeps across loads.
            GameObject boot = Kit.Root("Bootstrapp");
            // Every Add call takes its arguments as pairs of a member name and its value. Here the
            // scenario list goes into Bootstrapp's "Scenarios".
            boot.Add<Bootstrapp>("Scenarios", assets.Scenarios);
            GameObject box = Kit.Canvas(boot, "DialogueBox", out _, out _);
            GameObject panel = Kit.Ui(box, "DialoguePanel");
            var line = Kit.Text(panel, "Line", "");
            Button next = Kit.Button(panel, "Continue");
            // The panel, label and button built just above become DialogueBox's references, so
            // they must exist before this Add.
            box.Add<DialogueBox>("panel", panel, "textLabel", line, "continueButton", next);

            // The canvas is created with a null parent, so it is not under Bootstrapp's root like
            // the dialogue box.
            GameObject loading = Kit.Canvas(null, "LoadingScreen", out Canvas canvas, out CanvasGroup group);
            Kit.Text(loading, "Title", "Loading...");
            GameObject row = Kit.Ui(loading, "Cells");
            // There are 33 cells named Cell1 to Cell33, so index i holds Cell{i+1}. Each cell
            // starts disabled, and the array goes to LoadingScreen in that order.
            var cells = new Image[33];
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i] = Kit.Image(row, $"Cell{i + 1}");
                cells[i].enabled = false;
            }
            loading.Add<LoadingScreen>("canvas", canvas, "canvasGroup", group, "cells", cells);

            Kit.Root("InputManager").Add<InputManager>();

            Audio();
            Kit.Root("HitStopSystem").Add<HitStopSystem>("tiers", assets.Tiers);

            // This call reuses canvas and group. Their loading-screen values were already handed
            // over on the line that adds LoadingScreen.
            GameObject tooltip = Kit.Canvas(null, "TooltipPopUp", out canvas, out group);
            Image overlay = Kit.Image(tooltip, "Overlay");
            GameObject container = Kit.Ui(tooltip, "Container");
            var label = Kit.Text(container, "Message", "");
            Button ok = Kit.Button(container, "OK");
            // TooltipPopUp takes the container as a Transform, while the other references are
            // passed as they are.
            tooltip.Add<TooltipPopUp>("canvas", canvas, "canvasGroup", group, "overlay", overlay,
                "container", container.transform, "label", label, "closeButton", ok);
        }

        /// <summary>The AudioManager with its music source, tracks and pooled sound emitters.</summary>
        public static void Audio()
        {
            GameAssets assets = GameAssets.Current;
            GameObject audio = Kit.Root("AudioManager");
            // The music source sits on the AudioManager object itself and loops. It is routed to
            // the music mixer group, while the sounds use SoundsGroup.
            var music = audio.AddComponent<AudioSource>();
            music.loop = true;
            music.outputAudioMixerGroup = assets.MusicGroup;
            var manager = audio.Add<AudioManager>("mixer", assets.Mixer, "musicSource", music,
                "musicTracks", assets.Music, "emitterPrefab", Prefabs.Current.Emitter);
            // Each Sound result becomes one item of the manager's "sounds" list. Only Impact gets
            // a pitch range, from 0.9 to 1.1; the others stay at 1.
            Wire.Items(manager, "sounds",
                Sound(SoundType.UIHover, assets.Hover, 0.6f),
                Sound(SoundType.UIClick, assets.Click, 0.8f),
                Sound(SoundType.Impact, assets.Impact, 1f, 0.9f, 1.1f));
        }

        /// <summary>
        /// Returns one list item as name/value pairs for "type" and "config". With the defaults,
        /// PitchMin and PitchMax are both 1, so the pitch never varies.
        /// </summary>
        private static object[] Sound(SoundType type, AudioClip clip, float volume, float pitchMin = 1f, float pitchMax = 1f)
        {
            var config = new AudioConfig
            {
                Clip = clip,
                MixerGroup = GameAssets.Current.SoundsGroup,
                Volume = volume,
                PitchMin = pitchMin,
                PitchMax = pitchMax,
            };
            return new object[] { "type", type, "config", config };
        }
    }
}
