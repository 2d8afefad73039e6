/*
 * Throws an arcing projectile at a player position captured earlier. FixTargetPosition stores that
 * position and clears canMove. Throw then spawns the projectile toward it and sets canMove again,
 * so CanMove reads false between aiming and release. Setup must come first, because
 * FixTargetPosition reads the stored player.
 */
using EnemyIsYou.Enemy;
using UnityEngine;

public class RangedEnemyAttackController : MonoBehaviour
{
    [SerializeField] private RangedProjectile projectilePrefab;
    [SerializeField] private Transform firePoint;
    [SerializeField] private int damage = 20;
    
    [SerializeField] private float minFlightTime = 0.3f;
    [SerializeField] private float maxFlightTime = 1f;
    
    [SerializeField] private float minArcHeight = 0.5f;
    [SerializeField] private float maxArcHeight = 3f;
    
    [SerializeField] private float maxArcDistance = 15f;

    private Transform player;
    private Vector3 targetPos;
    private bool canMove;
    
    public void Setup(Transform player) => this.player = player;
    
    public bool CanMove => canMove;
    public void ForceCanMove() => canMove = true;

    public void Throw()
    {
        Vector3 spawnPos = firePoint.position;
        float distance = Vector3.Distance(spawnPos, targetPos);
        
        // When the target sits on the fire point, nothing is thrown and canMove stays false until
        // ForceCanMove is called.
        if (distance < 0.01f) return;

        // For example, at 7.5 units with maxArcDistance 15, t is 0.5, which gives an arc height of
        // 1.75 and a flight time of 0.65.
        float t = Mathf.Clamp01(distance / maxArcDistance);
        
        float arcHeight = Mathf.Lerp(minArcHeight, maxArcHeight, t);
        float flightTime = Mathf.Lerp(minFlightTime, maxFlightTime, t);

        RangedProjectile projectile = Instantiate(projectilePrefab, spawnPos, Quaternion.identity);
        projectile.LaunchWithArc(targetPos, arcHeight, flightTime, damage);

        canMove = true;
    }
    
    public void FixTargetPosition()
    {
        targetPos = player.position;
        canMove = false;
    }
}
