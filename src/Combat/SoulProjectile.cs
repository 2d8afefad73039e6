/*
 * Wraps a curved homing projectile so that it hands itself back to its owner once it reaches the
 * target. The release callback must be set through SetPool before Launch. The arrival subscription
 * exists only while the object is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.Pool;

namespace Combat
{
    [RequireComponent(typeof(CurvedHomingProjectile))]
    public class SoulProjectile : MonoBehaviour
    {
        private CurvedHomingProjectile homing;
        private Action<SoulProjectile> onRelease;

        public void SetPool(Action<SoulProjectile> onRelease)
        {
            this.onRelease = onRelease;
        }

        public void Launch(Vector3 position, Transform target)
        {
            transform.position = position;
            homing.target = target;
            homing.RefreshBurstDirection();
            gameObject.SetActive(true);
        }

        private void Awake()
        {
            homing = GetComponent<CurvedHomingProjectile>();
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable stops a pooled object from piling up
            // duplicate handlers each time it is reused.
            homing.OnReachedTarget += OnReachedTarget;
        }

        private void OnDisable()
        {
            homing.OnReachedTarget -= OnReachedTarget;
        }

        private void OnReachedTarget() => onRelease?.Invoke(this);
    }
}
