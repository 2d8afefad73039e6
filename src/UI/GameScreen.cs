/*
 * Abstract show/hide contract for screens, plus a serializable entry pairing a GameScreenType with
 * its screen.
 */
using System;
using UnityEngine;

namespace UI
{
    public abstract class GameScreen : MonoBehaviour
    {
        public abstract void Show();
        public abstract void Hide();
    }

    [Serializable]
    public class GameScreenEntry
    {
        public GameScreenType type;
        public GameScreen screen;
    }
}
