// Finds the game's actors in the loaded scenes for the commands and the screen printout.
using System.Linq;
using Player;
using UnityEngine;

namespace Host
{
    internal static class WorldQuery
    {
        public static PlayerFeature Feature()
        {
            PlayerFeature feature = global::Player.PlayerFeature.Instance;
            return feature != null ? feature : Engine.Components<PlayerFeature>().FirstOrDefault();
        }

        /// <summary>The player's transform: the PlayerFeature, else the PlayerBrain.</summary>
        public static Transform Player()
        {
            PlayerFeature feature = Feature();
            if (feature != null) return feature.transform;
            Movement.PlayerBrain brain = Engine.Components<Movement.PlayerBrain>().FirstOrDefault();
            return brain != null ? brain.transform : null;
        }
    }
}
