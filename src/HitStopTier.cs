using System;
using UnityEngine;

/// <summary>
/// One hit stop level: damage reaching damageThreshold within accumulationWindow seconds slows
/// time along timeScaleCurve (time scale over 0..1 of slowdownDuration), then the tier waits out
/// its cooldown.
/// </summary>
[Serializable]
public class HitStopTier
{
    public string name;
    public float damageThreshold;
    public float accumulationWindow;
    public float cooldown;
    public float slowdownDuration;
    public AnimationCurve timeScaleCurve;
}
