// The `screen` command: what a player would see, compactly, from the game's own public members.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Boss;
using EnemyIsYou;
using EnemyIsYou.Enemy;
using Esper.FeelSpeak.UI.UGUI;
using Systems;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds a text snapshot of the game: a header, then the canvases, the dialogue, the camera
    /// and music, and the world, in that order.
    /// </summary>
    public static class ScreenPrinter
    {
        /// <summary>
        /// The same printout, captured as a string instead of written to a stream.
        /// </summary>
        public static string Text()
        {
            var writer = new StringWriter();
            Print(writer);
            return writer.ToString();
        }

        public static void Print(TextWriter output)
        {
            // Prints "-" when the bootstrap or its state machine is missing.
            string state = GameBootstrap.Instance != null && GameBootstrap.Instance.StateMachine != null
                ? GameBootstrap.Instance.StateMachine.CurrentState.ToString()
                : "-";
            // The time is derived from the frame count: with a FrameTime of 0.02, frame 300 reads
            // "6 s".
            output.WriteLine($"screen at {Num(Engine.FrameCount * Engine.FrameTime)} s (frame {Engine.FrameCount}), time scale {Num(Time.timeScale)}, game state {state}");
            PrintCanvases(output);
            PrintDialogue(output);
            PrintCameraAndMusic(output);
            PrintWorld(output);
        }

        // UI

        private static void PrintCanvases(TextWriter output)
        {
            // Each element goes under its nearest Canvas; canvases print in scene order.
            List<Canvas> canvases = Engine.Components<Canvas>().Where(UiQuery.IsVisible).ToList();
            // Only visible canvases get a list, so Add silently drops any element whose nearest
            // canvas is hidden or missing.
            var lines = canvases.ToDictionary(c => c, c => new List<string>());

            void Add(Component element, string line)
            {
                // Uses the nearest canvas, so a nested canvas prints as its own section rather
                // than inside its parent's.
                Canvas canvas = UiQuery.CanvasOf(element);
                if (canvas != null && lines.TryGetValue(canvas, out List<string> list)) list.Add(line);
            }

            // Button labels print with their button, and the dialogue line on its own line.
            var labelled = new HashSet<TextMeshProUGUI>();
            // The running dialogue label is marked as already shown, so it is not printed again as
            // a loose text line; PrintDialogue prints it instead.
            DialogueBox box = DialogueBox.Instance;
            if (box != null && box.IsDialogueRunning && box.textLabel != null) labelled.Add(box.textLabel);
            foreach (Button button in UiQuery.Visible<Button>())
            {
                string line = "button " + button.name;
                // Takes the first child label that is not blank.
                TextMeshProUGUI label = button.GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault(t => !string.IsNullOrWhiteSpace(t.text));
                if (label != null)
                {
                    labelled.Add(label);
                    // The label is left out when it has the same letters and digits as the name,
                    // so a button "Start Game" labelled "START GAME!" prints only its name.
                    if (!SameWords(label.text, button.name)) line += $" \"{OneLine(label.text)}\"";
                }
                // A button that is visible but not usable gets the "(disabled)" mark.
                if (!UiQuery.IsUsable(button)) line += " (disabled)";
                Add(button, line);
            }
            foreach (Slider slider in UiQuery.Visible<Slider>())
            {
                Add(slider, $"slider {slider.name} = {Num(slider.value)}{Disabled(slider)}");
            }
            foreach (Toggle toggle in UiQuery.Visible<Toggle>())
            {
                Add(toggle, $"toggle {toggle.name} {(toggle.isOn ? "on" : "off")}{Disabled(toggle)}");
            }
            foreach (TMP_Dropdown dropdown in UiQuery.Visible<TMP_Dropdown>())
            {
                string option = dropdown.options != null && dropdown.value >= 0 && dropdown.value < dropdown.options.Count
                    ? $" \"{dropdown.options[dropdown.value].text}\""
                    : "";
                // Every text inside the dropdown, the caption and the item labels alike, is kept
                // out of the loose text lines.
                foreach (TextMeshProUGUI t in dropdown.GetComponentsInChildren<TextMeshProUGUI>()) labelled.Add(t);
                Add(dropdown, $"dropdown {dropdown.name} = {dropdown.value}{option}{Disabled(dropdown)}");
            }
            foreach (Image image in UiQuery.Visible<Image>())
            {
                // Only partly filled images are printed, so full bars and plain images stay
                // silent; a fill of 0.75 prints "fill Bar = 0.75".
                if (image.enabled && image.fillAmount < 0.999f) Add(image, $"fill {image.name} = {Num(image.fillAmount)}");
            }
            // A row of images lit one by one (the loading cells) shows how many are lit.
            foreach (var row in UiQuery.Visible<Image>().Where(i => i.GetComponent<Selectable>() == null).GroupBy(i => i.transform.parent).Where(g => g.Count() > 2))
            {
                // Visible images that are not part of a Selectable are grouped by parent, and
                // groups of three or more are reported; 5 cells with 3 enabled print "3/5 shown".
                // The visibility check ignores the image's own enabled flag, so disabled cells
                // still count toward the total. The line goes under the canvas of the group's
                // first image.
                Add(row.First(), $"images {row.Key.name}: {row.Count(i => i.enabled)}/{row.Count()} shown");
            }
            foreach (TextMeshProUGUI text in UiQuery.Visible<TextMeshProUGUI>())
            {
                // Only texts not shown as a label elsewhere that are enabled and not blank are
                // printed.
                if (!labelled.Contains(text) && text.enabled && !string.IsNullOrWhiteSpace(text.text))
                {
                    Add(text, $"text {text.name}: \"{OneLine(text.text)}\"");
                }
            }

            foreach (Canvas canvas in canvases)
            {
                // A canvas with nothing to report prints no heading.
                if (lines[canvas].Count == 0) continue;
                float alpha = UiQuery.Alpha(canvas.transform);
                // The canvas fade is the product of its CanvasGroup alphas and is shown only below
                // 0.999.
                string fade = alpha < 0.999f ? $" (alpha {Num(alpha)})" : "";
                output.WriteLine($"canvas {canvas.name}{fade}");
                foreach (string line in lines[canvas]) output.WriteLine("  " + line);
            }
        }

        private static string Disabled(Behaviour control) => UiQuery.IsUsable(control) ? "" : " (disabled)";

        private static void PrintDialogue(TextWriter output)
        {
            DialogueBox box = DialogueBox.Instance;
            if (box == null || !box.IsDialogueRunning) return;
            // A null current text prints as empty quotes.
            output.WriteLine($"dialogue: \"{OneLine(box.CurrentText ?? "")}\"");
        }

        private static void PrintCameraAndMusic(TextWriter output)
        {
            CinemachineCamera active = CinemachineCamera.Active;
            Camera main = Camera.main;
            // An active virtual camera is named on its own; without one, the main camera's name
            // and position are printed.
            string camera = active != null ? active.name
                : main != null ? $"{main.name} at {Vec(main.transform.position)} (no virtual camera)"
                : "none";
            output.WriteLine("camera: " + camera);

            // Only enabled, playing, looping sources with a clip count as music; a clip playing on
            // two sources is listed twice.
            List<string> music = Engine.Components<AudioSource>()
                .Where(s => s.enabled && s.isPlaying && s.loop && s.clip != null)
                .Select(s => s.clip.name)
                .ToList();
            output.WriteLine("music: " + (music.Count > 0 ? string.Join(", ", music) : "none"));
        }

        // World

        private static void PrintWorld(TextWriter output)
        {
            global::Player.PlayerFeature player = WorldQuery.Feature();
            if (player != null)
            {
                global::Player.Health health = player.Health;
                // The health part is left out when the player has no Health component.
                string life = health == null ? "" : $", health {health.Current}/{health.Max}{(health.IsDead ? " dead" : "")}";
                output.WriteLine($"player at {Vec(player.transform.position)}{life}");
            }

            foreach (EnemyHealth enemy in Engine.Components<EnemyHealth>())
            {
                // Enemies with zero or less health are not listed.
                if (enemy.CurrentHealth <= 0) continue;
                // The type comes from the brain component attached, and "enemy" is printed when
                // neither brain is present.
                string type = enemy.GetComponent<global::Enemy.MeleeEnemyBrain>() != null ? "melee"
                    : enemy.GetComponent<global::Enemy.RangedEnemyBrain>() != null ? "ranged"
                    : "enemy";
                output.WriteLine($"enemy {enemy.name} ({type}) at {Vec(enemy.transform.position)}, health {enemy.CurrentHealth}/{enemy.MaxHealth}");
            }

            foreach (BossBrain boss in Engine.Components<BossBrain>())
            {
                global::Player.Health health = boss.Health;
                string life = health == null ? "" : $", health {health.Current}/{health.Max}";
                // A boss is listed even after death, marked ", dead".
                output.WriteLine($"boss {boss.name} at {Vec(boss.transform.position)}{life}, {boss.CurrentPhase}{(boss.IsDead ? ", dead" : "")}");
            }

            List<string> gates = Engine.Components<LevelGate>(true)
                .Where(g => !string.IsNullOrEmpty(g.Name))
                .Select(g => $"{g.Name} {GateState(g)}")
                .ToList();
            // Gates with an empty name are left out, and no line is printed when none remain.
            if (gates.Count > 0) output.WriteLine("gates: " + string.Join(", ", gates));
        }

        /// <summary>Raised or lowered by which of its two private end positions the gate stands at.</summary>
        private static string GateState(LevelGate gate)
        {
            Vector3 position = gate.transform.position;
            // Both end positions are read from the gate's fields by name through Wire.
            float toRaised = Vector3.Distance(position, (Vector3)Wire.Get(gate, "raisedPosition"));
            float toLowered = Vector3.Distance(position, (Vector3)Wire.Get(gate, "loweredPosition"));
            string nearer = toRaised <= toLowered ? "raised" : "lowered";
            // Within 0.01 of the nearer end the gate reports that end; otherwise it is moving, so
            // 0.5 from raised and 3 from lowered gives "moving (nearer raised)". A tie counts as
            // raised.
            return Mathf.Min(toRaised, toLowered) > 0.01f ? $"moving (nearer {nearer})" : nearer;
        }

        // Formatting

        private static string Num(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        private static string Vec(Vector3 v) => $"({Coord(v.x)}, {Coord(v.y)}, {Coord(v.z)})";

        private static string Coord(float value)
        {
            // Rounds to one decimal: -0.04 rounds to a negative zero, which equals 0 and is
            // replaced by a positive zero.
            double rounded = Math.Round(value, 1);
            if (rounded == 0) rounded = 0; // no "-0.0"
            return rounded.ToString("0.0", CultureInfo.InvariantCulture);
        }

        private static string OneLine(string text) =>
            string.Join(" / ", text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)).Trim();

        private static bool SameWords(string a, string b)
        {
            // Keeps only letters and digits, lowered, so spacing, punctuation and case do not
            // matter.
            static string Squash(string s) => new string(s.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
            return Squash(a) == Squash(b);
        }
    }
}
