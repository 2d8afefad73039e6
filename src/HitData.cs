/*
 * An immutable record of one hit, passed to TakeDamage. Only damage, direction and point are
 * required. Stun defaults to -1, rotation to false and knockback to 0, and ToString formats every
 * field for logs.
 */
using UnityEngine;

public readonly struct HitData
{
    public readonly int Damage;
    public readonly Vector3 Direction;
    public readonly Vector3 Point;
    public readonly bool IsRotate;
    public readonly float KnockbackForce;
    public readonly float StunDuration;

    public HitData(int damage, Vector3 direction, Vector3 point, float stunDuration = -1, bool isRotate = false, float knockbackForce = 0f)
    {
        Damage = damage;
        Direction = direction;
        Point = point;
        IsRotate = isRotate;
        KnockbackForce = knockbackForce;
        StunDuration = stunDuration;
    }
    
    public override string ToString()
    {
        return $"Damage {Damage}, Direction {Direction}, Point {Point}, Stun {StunDuration}, isRotate {IsRotate}, Force {KnockbackForce}";
    }
}
