using System;
using UnityEngine;

namespace Combat
{
    /// <summary>
    /// Box extent of a spawn point, centered on its transform.
    /// </summary>
    [Serializable]
    public struct SpawnPointArea
    {
        public Vector3 size;
    }
}
