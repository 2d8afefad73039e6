// The typed commands of the host: one a line, `#` starts a comment; time passes only in wait, tap and click.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Turns typed lines into actions on the running game and writes an echo of each command, its
    /// results and any command error to the output. The Ended flag is shared by Run, Execute,
    /// ReportQuit and the quit command.
    /// </summary>
    public sealed class Commands
    {
        /// <summary>
        /// Receives the echo, the results and the error lines, and is flushed after every executed
        /// line.
        /// </summary>
        private readonly TextWriter output;

        public Commands(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>True once `quit`, the end of input or Application.Quit ended the session.</summary>
        public bool Ended { get; private set; }

        /// <summary>Runs every line of the input until the session ends.</summary>
        public void Run(TextReader input)
        {
            string line;
            // Ended is checked before each read, so a `quit` or an application quit stops reading
            // at once and later lines stay unread.
            while (!Ended && (line = input.ReadLine()) != null)
            {
                Execute(line);
            }
            // The end of input also ends the session, so a later Execute returns false without
            // running anything.
            Ended = true;
        }

        /// <summary>Runs one line; returns false once the session has ended.</summary>
        public bool Execute(string line)
        {
            if (Ended) return false;

            // Everything from the first '#' is dropped, so "tap w # jump" runs "tap w"; a '#' can
            // therefore never be part of an argument or a name.
            int hash = line.IndexOf('#');
            string text = (hash >= 0 ? line.Substring(0, hash) : line).Trim();
            // Blank and comment-only lines are neither echoed nor run, and the session goes on.
            if (text.Length == 0) return true;

            // The cleaned command is echoed before its own output, so each result in the
            // transcript follows the command that caused it.
            output.WriteLine("> " + text);
            // A null separator splits on any whitespace and empty entries are removed, so "wait
            // 2" gives ["wait", "2"]; parts is never empty because text is not blank.
            string[] parts = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] args = parts.Skip(1).ToArray();
            try
            {
                // Only the verb is lowered here; each argument parser decides for itself whether
                // case matters.
                Dispatch(parts[0].ToLowerInvariant(), args);
            }
            catch (CommandException e)
            {
                // A CommandException is a mistake in the typed line: it is printed and the session
                // continues.
                output.WriteLine("error: " + e.Message);
            }
            catch (Exception e)
            {
                // Any other failure goes to the Unity log instead of the output, and the line
                // still counts as done.
                Debug.LogException(e);
            }
            output.Flush();

            // The frames a command ran may have asked the application to quit; that is reported
            // once here, and it ends the session.
            if (!Ended && Engine.QuitRequested) ReportQuit();
            return !Ended;
        }

        /// <summary>
        /// Also called from Program when the game quits during boot, before any command has run.
        /// </summary>
        public void ReportQuit()
        {
            output.WriteLine("The application quit (Application.Quit).");
            output.Flush();
            Ended = true;
        }

        private void Dispatch(string verb, string[] args)
        {
            switch (verb)
            {
                case "wait":
                    // The only command besides tap and click that lets game time pass.
                    Wait(ParseFloat(Arg(args, 0, "seconds")));
                    break;
                case "press":
                    Devices.SetKey(Key(args), true);
                    break;
                case "release":
                    Devices.SetKey(Key(args), false);
                    break;
                case "tap":
                    // The key is down for one frame and up for the next, so the game sees the
                    // press and the release in separate frames; two frames pass in all.
                    string key = Key(args);
                    Devices.SetKey(key, true);
                    Frames(1);
                    Devices.SetKey(key, false);
                    Frames(1);
                    break;
                case "mouse":
                    // Takes screen coordinates, the same kind of values that aim computes from the
                    // camera.
                    Devices.SetPointer(new Vector2(ParseFloat(Arg(args, 0, "X")), ParseFloat(Arg(args, 1, "Y"))));
                    break;
                case "aim":
                    // X and Z are world coordinates on the horizontal plane at the player's
                    // height.
                    Aim(ParseFloat(Arg(args, 0, "X")), ParseFloat(Arg(args, 1, "Z")));
                    break;
                case "click":
                    // Works like tap, for a mouse button: one frame down, then one frame up.
                    string button = MouseButton(args);
                    Devices.SetButton(button, true);
                    Frames(1);
                    Devices.SetButton(button, false);
                    Frames(1);
                    break;
                case "hold":
                    // hold and drop only change the button state, and no frame passes until a
                    // later wait, tap or click.
                    Devices.SetButton(MouseButton(args), true);
                    break;
                case "drop":
                    Devices.SetButton(MouseButton(args), false);
                    break;
                case "ui":
                    // All the arguments are joined, so a button name may contain spaces.
                    ClickButton(Rest(args, 0, "NAME"));
                    break;
                case "slider":
                    SetSlider(args);
                    break;
                case "toggle":
                    SetToggle(args);
                    break;
                case "dropdown":
                    SetDropdown(args);
                    break;
                case "screen":
                    ScreenPrinter.Print(output);
                    break;
                case "quit":
                    output.WriteLine("bye");
                    Ended = true;
                    break;
                default:
                    throw new CommandException($"unknown command '{verb}' (wait, press, release, tap, mouse, aim, click, hold, drop, ui, slider, toggle, dropdown, screen, quit)");
            }
        }

        // Time

        private void Wait(float seconds)
        {
            // Zero is allowed and runs no frames.
            if (seconds < 0f) throw new CommandException("wait needs a positive number of seconds");
            // Rounds to the nearest whole frame, with midpoints going to the even number: with a
            // FrameTime of 0.02, "wait 1" runs 50 frames, and 2.5 frames round to 2.
            Frames((int)Math.Round(seconds / Engine.FrameTime));
        }

        /// <summary>Runs frames, stopping early once the application asked to quit.</summary>
        private static void Frames(int count)
        {
            // The quit request is checked before every step, so no frame runs after it. A step
            // that throws is logged and the remaining frames still run.
            for (int i = 0; i < count && !Engine.QuitRequested; i++)
            {
                try
                {
                    Engine.Step();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // Devices

        private static string Key(string[] args)
        {
            // Lowered, so key names match in any case; the error lists every accepted name.
            string name = Arg(args, 0, "KEY").ToLowerInvariant();
            if (!Devices.HasKey(name))
            {
                throw new CommandException($"unknown key '{name}' (keys: {string.Join(" ", Devices.KeyNames)})");
            }
            return name;
        }

        private static string MouseButton(string[] args)
        {
            string name = Arg(args, 0, "left|right").ToLowerInvariant();
            // Only "left" and "right" reach Devices, in lowercase.
            if (name != "left" && name != "right") throw new CommandException("the mouse button is left or right");
            return name;
        }

        private void Aim(float x, float z)
        {
            // The player is needed only for its height, which sets the plane the point lies on.
            Transform player = WorldQuery.Player();
            if (player == null) throw new CommandException("no player in the scene");
            Camera cam = Camera.main;
            if (cam == null) throw new CommandException("no main camera");

            // The z of a screen point is its depth in front of the camera; a value of zero or less
            // means the point is not in view, and its x and y would be meaningless.
            Vector3 screen = cam.WorldToScreenPoint(new Vector3(x, player.position.y, z));
            if (screen.z <= 0f) throw new CommandException("that point is behind the camera");
            Devices.SetPointer(new Vector2(screen.x, screen.y));
            output.WriteLine($"pointer at ({Num(screen.x)}, {Num(screen.y)})");
        }

        // UI

        private void ClickButton(string name)
        {
            // Usable buttons are searched first; if none matches, visible buttons are checked only
            // to tell "not interactable" apart from "absent" in the error. When several buttons
            // share a name, the first one in Engine.Components order wins.
            List<Button> clickable = UiQuery.Usable<Button>().ToList();
            Button button = clickable.FirstOrDefault(b => UiQuery.Named(b, name));
            if (button == null)
            {
                Button shown = UiQuery.Visible<Button>().FirstOrDefault(b => UiQuery.Named(b, name));
                string why = shown != null ? $"button '{shown.name}' is not interactable" : $"no clickable button '{name}'";
                throw new CommandException($"{why}; clickable: {Names(clickable)}");
            }

            // The events go straight to the button object without a raycast, so the pointer
            // position and any overlay in front of the button make no difference.
            GameObject target = button.gameObject;
            output.WriteLine($"clicked {UiQuery.Path(target.transform)}");

            var data = new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
            };
            // The events go in the order of a real press: enter, down, up, then click. A uGUI
            // Button runs its onClick from OnPointerClick.
            Send<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
        }

        /// <summary>Sends one pointer event to every enabled component of the object, as Unity's event system does.</summary>
        private static void Send<T>(GameObject target, Action<T> call) where T : class
        {
            // A null target receives no events.
            if (target == null) return;
            foreach (Component component in target.GetComponents<Component>())
            {
                // Skips null component slots and every component that does not implement the
                // handler type.
                if (component == null || !(component is T handler)) continue;
                // Disabled behaviours are skipped; components that are not Behaviours have no
                // enabled flag and always receive the event.
                if (component is Behaviour behaviour && !behaviour.enabled) continue;
                try
                {
                    // An exception in one handler is logged, so the remaining handlers still get
                    // the event.
                    call(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private void SetSlider(string[] args)
        {
            // The value is the last argument and the name is everything before it, so "slider
            // Music Volume 0.5" sets "Music Volume" to 0.5. The number is parsed before the
            // search, so a bad value is reported first.
            float value = ParseFloat(Arg(args, args.Length - 1, "V"));
            Slider slider = FindControl<Slider>(Rest(args, 0, "NAME", 1), "slider");
            // The Slider.value setter clamps to the slider's range and rounds when the slider
            // takes whole numbers, so 5 on a 0..1 slider prints 1; the setter also raises
            // onValueChanged when the value changes.
            slider.value = value;
            output.WriteLine($"slider {slider.name} = {Num(slider.value)}");
        }

        private void SetToggle(string[] args)
        {
            // Same layout as slider: the name first, then on or off as the last argument, in any
            // case.
            string state = Arg(args, args.Length - 1, "on|off").ToLowerInvariant();
            if (state != "on" && state != "off") throw new CommandException("toggle needs on or off");
            Toggle toggle = FindControl<Toggle>(Rest(args, 0, "NAME", 1), "toggle");
            // Setting Toggle.isOn raises onValueChanged when the state changes.
            toggle.isOn = state == "on";
            output.WriteLine($"toggle {toggle.name} {(toggle.isOn ? "on" : "off")}");
        }

        private void SetDropdown(string[] args)
        {
            string indexText = Arg(args, args.Length - 1, "I");
            // Only an integer is accepted, so "1.0" is rejected.
            if (!int.TryParse(indexText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index))
            {
                throw new CommandException($"'{indexText}' is not a whole number");
            }
            TMP_Dropdown dropdown = FindControl<TMP_Dropdown>(Rest(args, 0, "NAME", 1), "dropdown");
            // The range is checked only when an options list exists: 3 options allow 0..2, and an
            // empty list rejects every index.
            if (dropdown.options != null && (index < 0 || index >= dropdown.options.Count))
            {
                throw new CommandException($"dropdown {dropdown.name} has options 0..{dropdown.options.Count - 1}");
            }
            dropdown.value = index;
            // The option text is shown only when the value read back lies inside the list.
            string option = dropdown.options != null && dropdown.value < dropdown.options.Count
                ? $" \"{dropdown.options[dropdown.value].text}\""
                : "";
            output.WriteLine($"dropdown {dropdown.name} = {dropdown.value}{option}");
        }

        /// <summary>
        /// Searches usable controls first and visible ones only for the error message, the same way
        /// as for buttons; Behaviour is required so that IsUsable can check the enabled flag.
        /// </summary>
        private static T FindControl<T>(string name, string kind) where T : Behaviour
        {
            List<T> usable = UiQuery.Usable<T>().ToList();
            T found = usable.FirstOrDefault(c => UiQuery.Named(c, name));
            if (found != null) return found;
            T shown = UiQuery.Visible<T>().FirstOrDefault(c => UiQuery.Named(c, name));
            string why = shown != null ? $"{kind} '{shown.name}' is not interactable" : $"no usable {kind} '{name}'";
            throw new CommandException($"{why}; usable: {Names(usable)}");
        }

        // Parsing

        private static string Arg(string[] args, int index, string what)
        {
            // A negative index covers the "last argument" lookups on an empty list: "slider" alone
            // asks for index -1 and reports "missing V".
            if (index < 0 || index >= args.Length) throw new CommandException($"missing {what}");
            return args[index];
        }

        /// <summary>The arguments from start on, joined by spaces, leaving the last `keep` ones out.</summary>
        private static string Rest(string[] args, int start, string what, int keep = 0)
        {
            // With ["Music", "Volume", "0.5"], start 0 and keep 1 give count 2 and "Music Volume";
            // a lone value gives count 0 and "missing NAME". Repeated spaces inside a name become
            // one space, because the split dropped empty entries.
            int count = args.Length - start - keep;
            if (count <= 0) throw new CommandException($"missing {what}");
            return string.Join(" ", args.Skip(start).Take(count));
        }

        private static float ParseFloat(string text)
        {
            // The invariant culture always makes '.' the decimal point; the Float style allows a
            // sign and an exponent but not thousands separators.
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                throw new CommandException($"'{text}' is not a number");
            }
            return value;
        }

        private static string Names<T>(IEnumerable<T> items) where T : Component
        {
            // Distinct lists a repeated name only once.
            string names = string.Join(", ", items.Select(i => i.name).Distinct());
            return names.Length == 0 ? "(none)" : names;
        }

        /// <summary>
        /// Shows at most two decimals and drops trailing zeros: 3.14159 becomes "3.14" and 2
        /// becomes "2".
        /// </summary>
        internal static string Num(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>
        /// Marks errors in the typed line itself, which Execute prints as "error: ..." instead of
        /// logging them.
        /// </summary>
        private sealed class CommandException : Exception
        {
            public CommandException(string message) : base(message)
            {
            }
        }
    }
}
