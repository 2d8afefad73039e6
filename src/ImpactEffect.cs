/*
 * A pooled one-shot hit effect. Play places the effect at the hit point facing the surface normal,
 * plays its particles and sound, and after the particle duration (0.5 s without particles) gives
 * itself back to the pool set by SetPool, or destroys itself when no pool is set. Invoke uses
 * scaled time, so hit stops delay the return.
 */
using UnityEngine;
using Audio;
using UnityEngine.Pool;

[DisallowMultipleComponent]
public class ImpactEffect : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private ParticleSystem particles;
    [SerializeField] private SoundType soundType;

    private IObjectPool<ImpactEffect> pool;

    public void SetPool(IObjectPool<ImpactEffect> objectPool)
    {
        pool = objectPool;
    }

    public void Play(Vector3 position, Vector3 normal)
    {
        // Orient the effect to the surface normal
        transform.SetPositionAndRotation(position, Quaternion.LookRotation(normal == Vector3.zero ? Vector3.up : normal));

        if (particles != null)
            particles.Play();
        AudioManager.Instance.PlaySound(soundType, position);

        // Schedule return to pool after particles finish
        float duration = particles != null ? particles.main.duration : 0.5f;
        Invoke(nameof(ReturnToPool), duration);
    }

    private void ReturnToPool()
    {
        if (pool != null)
            pool.Release(this);
        else
            Destroy(gameObject);
    }
}
