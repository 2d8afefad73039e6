using UnityEngine;

public class CurvedHomingProjectile : MonoBehaviour
{
    // Событие при достижении цели
    public event System.Action OnReachedTarget;

    [Header("Цель")]
    public Transform target;

    [Header("Движение")]
    public float speed = 15f;
    public float rotationSmoothness = 8f;

    [Header("Рывок при старте (Burst)")]
    [Tooltip("Сила начального рывка")]
    public float burstStrength = 12f;
    
    [Tooltip("Сколько длится фаза рывка (секунды)")]
    public float burstDuration = 0.25f;

    [Tooltip("Куда дёрнется снаряд в первые мгновения")]
    public BurstDirection burstType;

    /// <summary>
    /// Chooses the initial sideways push before homing takes over.
    /// </summary>
    public enum BurstDirection
    {
        AwayFromTarget,     // Назад — улетает от цели, потом разворачивается
        RandomPerpendicular, // В сторону — промахивается боком и возвращается
        Random3D,           // Совсем рандом — случайное направление
    }

    [Tooltip("Кривая затухания рывка: X=время(0→1), Y=сила(1→0)")]
    public AnimationCurve burstCurve = new AnimationCurve(
        new Keyframe(0, 1, 0, -4),
        new Keyframe(1, 0, -1, 0)
    );

    [Header("Изгибы (Wobble)")]
    public float wobbleAmplitude = 2f;
    public float wobbleFrequency = 3f;
    public float wobbleFadeDistance = 4f;

    [Header("Уничтожение")]
    public float destroyDistance = 0.3f;

    private Vector3 burstDir;
    private float startTime;

    /// <summary>Пересчитать направление рывка на текущую позицию цели (без сброса таймера).</summary>
    public void RefreshBurstDirection()
    {
        if (target != null)
        {
            Vector3 toTarget = (target.position - transform.position).normalized;
            burstDir = CalculateBurstDirection(toTarget);
        }
    }

    /// <summary>
    /// Without a target, a random burst direction is chosen. Update does nothing until a target is
    /// assigned.
    /// </summary>
    private void OnEnable()
    {
        startTime = Time.time;
        if (target != null)
        {
            Vector3 toTarget = (target.position - transform.position).normalized;
            burstDir = CalculateBurstDirection(toTarget);
        }
        else
        {
            burstDir = Random.onUnitSphere;
        }
    }

    private Vector3 CalculateBurstDirection(Vector3 toTarget)
    {
        switch (burstType)
        {
            case BurstDirection.AwayFromTarget:
                // Летит ОТ цели, с небольшим уходом в бок
                Vector3 away = -toTarget;
                Vector3 perp1 = GetPerpendicular(toTarget);
                // A sideways tilt of up to half a unit around the away vector, which varies paths
                // between shots.
                float dev1 = Random.Range(-0.5f, 0.5f);
                return (away + perp1 * dev1).normalized;
                
            case BurstDirection.RandomPerpendicular:
                // Дёргается строго в боковую сторону (перпендикулярно)
                return GetPerpendicular(toTarget) * (Random.value > 0.5f ? 1f : -1f);
            
            case BurstDirection.Random3D:
                // Полный рандом
                return Random.onUnitSphere;

            default:
                return -toTarget;
        }
    }

    /// <summary>Найти произвольный перпендикуляр к вектору</summary>
    private Vector3 GetPerpendicular(Vector3 dir)
    {
        // Crossing with up gives no result when dir is vertical, so right is used instead.
        Vector3 perp = Vector3.Cross(dir, Vector3.up);
        if (perp.sqrMagnitude < 0.01f)
            perp = Vector3.Cross(dir, Vector3.right);
        return perp.normalized;
    }

    private void Update()
    {
        // Keeps the target in the perpendicular calculation even after the burst ends, so shots at
        // different distances converge.
        if (target == null) return;

        Vector3 targetPos = target.position;
        float distToTarget = Vector3.Distance(transform.position, targetPos);

        // 1. Уничтожение
        if (distToTarget <= destroyDistance)
        {
            OnReachedTarget?.Invoke();
            gameObject.SetActive(false);
            return;
        }

        // ========== Вычисляем давление BURST с КРИВОЙ ==========
        float elapsed = Time.time - startTime;
        // 0 to 1 over burstDuration, then held at 1. For example, with 0.25 s at 0.1 s elapsed
        // this gives 0.4.
        float rawTime = Mathf.Clamp01(elapsed / burstDuration);
        float burstPressure = burstCurve.Evaluate(rawTime);
        Vector3 burstPush = burstStrength * burstPressure * burstDir;

        // ========== TRACKING (основное движение к цели) ==========
        Vector3 toTarget = (targetPos - transform.position).normalized;

        // ========== WOBBLE ==========
        Vector3 sideways = Vector3.Cross(toTarget, Vector3.up).normalized;
        if (sideways.sqrMagnitude < 0.1f)
            sideways = Vector3.Cross(toTarget, Vector3.forward).normalized;

        // Wobble shrinks near the target. For example, with a fade distance of 4 the wobble is at
        // half amplitude at 2 units away and zero on contact.
        float distFade = Mathf.Clamp01(distToTarget / wobbleFadeDistance);
        float wobbleOffset = Mathf.Sin(elapsed * wobbleFrequency) * wobbleAmplitude * distFade;

        Vector3 adjustedTarget = targetPos + (sideways * wobbleOffset);
        Vector3 trackDir = (adjustedTarget - transform.position).normalized;

        // ========== Комбинируем Tracking + Burst (с кривой затухания!) ==========
        // trackWeight: минимум 0.15 чтобы снаряд ALWAYS хоть немного двигался к цели
        float trackWeight = 1f - burstPressure;
        // Keeps a minimum pull toward the target even at the strongest burst, so the shot cannot
        // fly off forever.
        trackWeight = Mathf.Max(trackWeight, 0.15f);  // Никогда не меньше 15%

        float dt = Time.deltaTime;
        // Normalized, so speed is constant and the burst only bends the direction.
        Vector3 finalDir = (trackDir * trackWeight + burstPush).normalized;

        // Движение
        transform.position += speed * dt * finalDir;

        // Поворот — во время рывка вдвое быстрее (для виража из стороны в сторону)
        if (finalDir.sqrMagnitude > 0.001f)
        {
            // Плавный переход: при старте быстрый, потом замедляется до базового
            float currentSmooth = Mathf.Lerp(rotationSmoothness * 2f, rotationSmoothness, rawTime);
            Quaternion targetRot = Quaternion.LookRotation(finalDir);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, currentSmooth * dt);
        }
    }
}
