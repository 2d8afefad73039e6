/*
 * Turns reported damage into short time-slowing hit stops. ReportDamage opens a window as long as
 * the longest tier window and keeps adding damage to it. TryTrigger starts the strongest tier that
 * meets its threshold, unless a stronger tier could still be reached. When the window runs out,
 * OnAccumulationEnd makes a last choice that ignores the windows. During a slowdown, Update drives
 * Time.timeScale along the tier's curve on unscaled time and cuts fixedDeltaTime to a tenth.
 * Damage reported in the meantime is queued and replayed when the slowdown ends. PauseTime and
 * ResumeTime tween the time scale on their own, outside the tier logic.
 */
using DG.Tweening;
using UnityEngine;
using Audio;

public class HitStopSystem : MonoBehaviour
{
    /// <summary>
    /// Scanned from the last entry to the first, so later entries count as higher tiers and take
    /// priority.
    /// </summary>
    [SerializeField] private HitStopTier[] tiers = new HitStopTier[3];

    /// <summary>
    /// One cooldown per tier, in unscaled seconds; it stays null when no tiers are set, and
    /// ReportDamage returns early in that case.
    /// </summary>
    private float[] cooldownTimers;

    private float accumulatedDamage;
    private float accumulationTimer;
    private bool isAccumulating;
    private int activeTierIndex = -1;

    private float slowdownTimer;
    private float slowdownDuration;
    private AnimationCurve activeCurve;

    /// <summary>
    /// Damage reported during a slowdown; EndSlowdown replays it as a new window.
    /// </summary>
    private int queuedDamage;
    private float maxAccumulationWindow;

    private Tween timeScaleTween;

    private bool isSlowing;
    private float fixedDeltaTime;

    [SerializeField] private float pauseDuration = 0.5f;
    [SerializeField] private Ease pauseEase = Ease.OutCubic;

    [SerializeField] private float resumeDuration = 0.3f;
    [SerializeField] private Ease resumeEase = Ease.OutCubic;
    public static HitStopSystem Instance { get; private set; }

    private void Awake()
    {
        // Keeps one instance across scenes; a later duplicate destroys its own GameObject.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        InitializeTiers();
        fixedDeltaTime = Time.fixedDeltaTime;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
            Time.timeScale = 1f;
        }
    }

    /// <summary>
    /// Precompute cooldown array and max accumulation window.
    /// </summary>
    private void InitializeTiers()
    {
        if (tiers == null || tiers.Length == 0) return;

        cooldownTimers = new float[tiers.Length];

        // Example: tier windows of 0.2, 0.5 and 1.0 give a shared window of 1.0 seconds.
        maxAccumulationWindow = 0f;
        for (int i = 0; i < tiers.Length; i++)
        {
            if (tiers[i].accumulationWindow > maxAccumulationWindow)
                maxAccumulationWindow = tiers[i].accumulationWindow;
        }
    }

    public void ReportDamage(int damage)
    {
        if (tiers == null || tiers.Length == 0) return;

        // No tier can start while one is running, so the damage waits in the queue.
        if (isSlowing)
        {
            queuedDamage += damage;
            return;
        }

        if (!isAccumulating)
        {
            isAccumulating = true;
            accumulatedDamage = damage;
            // The timer counts down from the longest window, so every tier can measure its elapsed
            // time from this single value.
            accumulationTimer = maxAccumulationWindow;
        }
        else
        {
            accumulatedDamage += damage;
        }

        TryTrigger();
    }

    /// <summary>
    /// Find the highest eligible tier.
    /// A tier is eligible when:
    ///   accumulatedDamage >= threshold  AND
    ///   elapsed <= accumulationWindow   AND
    ///   cooldown <= 0                   AND
    ///   no higher tier would still fit the current time window
    /// </summary>
    private void TryTrigger()
    {
        // Example: a window of 1.0 with 0.7 left gives 0.3 seconds since the first reported
        // damage.
        float elapsed = maxAccumulationWindow - accumulationTimer;

        int bestTier = -1;
        for (int i = tiers.Length - 1; i >= 0; i--)
        {
            var tier = tiers[i];

            if (accumulatedDamage < tier.damageThreshold) continue;
            if (elapsed > tier.accumulationWindow) continue;
            if (cooldownTimers[i] > 0f) continue;

            bool higherFits = false;
            // A lower tier waits while a stronger tier that is off cooldown still has its window
            // open. Example: windows 1.0, 0.5 and 0.2 with 35 damage at 0.1 seconds give no
            // trigger, because the top tier's 0.2-second window is still open; the same damage at
            // 0.3 seconds starts the middle tier.
            for (int j = tiers.Length - 1; j > i; j--)
            {
                if (cooldownTimers[j] > 0f) continue;
                if (elapsed < tiers[j].accumulationWindow)
                {
                    higherFits = true;
                    break;
                }
            }
            if (higherFits) continue;

            bestTier = i;
            break;
        }

        if (bestTier >= 0)
            StartSlowdown(bestTier);
    }

    private void OnAccumulationEnd()
    {
        isAccumulating = false;

        // The window is over, so only the threshold and the cooldown count and the highest passing
        // tier wins; otherwise the damage is dropped.
        int bestTier = -1;
        for (int i = tiers.Length - 1; i >= 0; i--)
        {
            var tier = tiers[i];
            if (accumulatedDamage < tier.damageThreshold) continue;
            if (cooldownTimers[i] > 0f) continue;
            bestTier = i;
            break;
        }

        if (bestTier >= 0)
        {
            StartSlowdown(bestTier);
        }
        else
        {
            accumulatedDamage = 0f;
        }
    }

    private void StartSlowdown(int tierIndex)
    {
        isAccumulating = false;
        isSlowing = true;
        activeTierIndex = tierIndex;

        var tier = tiers[tierIndex];
        // The cooldown starts when the slowdown starts, and it keeps running during the slowdown
        // because it ticks on unscaled time.
        cooldownTimers[tierIndex] = tier.cooldown;
        slowdownTimer = 0f;
        slowdownDuration = tier.slowdownDuration;
        activeCurve = tier.timeScaleCurve;

        accumulatedDamage = 0f;
        accumulationTimer = 0f;

        Debug.Log($"IMPACT TIER {tier.name}");
        
        fixedDeltaTime = Time.fixedDeltaTime;
        // Example: a fixed step of 0.02 becomes 0.002 for the duration of the slowdown; the saved
        // value is restored in EndSlowdown or in ResetState.
        Time.fixedDeltaTime *= 0.1f;
    }

    private void EndSlowdown()
    {
        Time.timeScale = 1f;
        isSlowing = false;
        activeTierIndex = -1;
        Time.fixedDeltaTime = fixedDeltaTime;

        AudioManager.Instance.SetHitStopEffect(0f);

        if (queuedDamage > 0)
        {
            int queued = queuedDamage;
            queuedDamage = 0;

            // accumulatedDamage was cleared in StartSlowdown, so the new window starts with only
            // the queued amount.
            accumulatedDamage += queued;
            isAccumulating = true;
            accumulationTimer = maxAccumulationWindow;
            TryTrigger();
        }
    }

    private void Update()
    {
        // Unscaled time is needed because this class lowers Time.timeScale itself; a scaled delta
        // would almost stop the slowdown timer.
        float dt = Time.unscaledDeltaTime;

        TickCooldowns(dt);

        if (isAccumulating)
        {
            accumulationTimer -= dt;
            if (accumulationTimer <= 0f)
            {
                accumulationTimer = 0f;
                OnAccumulationEnd();
            }
        }

        if (isSlowing)
        {
            slowdownTimer += dt;
            float t = Mathf.Clamp01(slowdownTimer / slowdownDuration);
            // The time scale never drops below 0.001. Example: with slowdownDuration 0.4, after
            // 0.1 unscaled seconds t is 0.25 and the audio effect is set to 0.75.
            Time.timeScale = Mathf.Max(activeCurve.Evaluate(t), 0.001f);
            AudioManager.Instance.SetHitStopEffect(1f - t);
            if (t >= 1f)
                EndSlowdown();
        }
    }

    private void TickCooldowns(float dt)
    {
        if (cooldownTimers == null) return;
        for (int i = 0; i < cooldownTimers.Length; i++)
        {
            if (cooldownTimers[i] > 0f)
                cooldownTimers[i] -= dt;
        }
    }

    /// <summary>
    /// Clears every timer, the queue and all cooldowns, and restores the fixed step only when a
    /// slowdown was changing it.
    /// </summary>
    public void ResetState()
    {
        isAccumulating = false;
        accumulatedDamage = 0f;
        accumulationTimer = 0f;
        if (isSlowing)
            Time.fixedDeltaTime = fixedDeltaTime;
        isSlowing = false;
        slowdownTimer = 0f;
        queuedDamage = 0;
        if (cooldownTimers != null)
        {
            for (int i = 0; i < cooldownTimers.Length; i++)
                cooldownTimers[i] = 0f;
        }
        Time.timeScale = 1f;

        AudioManager.Instance.SetHitStopEffect(0f);
    }

    public void SetTimeScale(float target, float duration, Ease ease)
    {
        // Killing the old tween leaves only one tween driving timeScale; SetUpdate(true) runs it
        // on unscaled time, so tweening toward 0 does not freeze it.
        timeScaleTween?.Kill();
        timeScaleTween = DOTween.To(() => Time.timeScale, x => Time.timeScale = x, target, duration)
                                .SetUpdate(true)
                                .SetEase(ease);
    }

    public void PauseTime() => SetTimeScale(0f, pauseDuration, pauseEase);

    public void ResumeTime() => SetTimeScale(1f, resumeDuration, resumeEase);
}
