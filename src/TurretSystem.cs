/*
 * Singleton that tracks how many turrets in the scene are active. On Awake it finds every
 * TurretController, including inactive ones, and registers each. Registering subscribes to the
 * turret's Activated and Deactivated events, which move ActiveCount up or down, raise
 * ActiveCountChanged, and raise AllTurretsDeactivated once the count reaches zero. SetPlayer
 * passes the player's GameObject to every registered turret.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TurretSystem : MonoBehaviour
{
    public static TurretSystem Instance { get; private set; }

    public int ActiveCount { get; private set; }

    public event Action<int> ActiveCountChanged;
    public event Action AllTurretsDeactivated;

    // ─── Lifecycle ────────────────────────────────────────────────
    private void Awake()
    {
        // A second instance destroys its own GameObject and skips discovery, so the first instance
        // keeps the singleton role.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DiscoverAllTurrets();
    }

    public void SetPlayer(Transform player)
    {
        _player = player;

        // Only turrets registered at the time of this call receive the player; Register does not
        // call SetEnemy.
        foreach (var turret in _turrets)
            turret.SetEnemy(_player.gameObject);
    }

    private void OnDestroy()
    {
        // Only the instance that holds the singleton clears it, so a destroyed duplicate leaves
        // Instance in place.
        if (Instance == this)
            Instance = null;
    }

    // ─── Registration ─────────────────────────────────────────────
    private void DiscoverAllTurrets()
    {
        // FindObjectsInactive.Include also finds disabled turrets; with SortMode.None the
        // registration order is unspecified.
        var found = FindObjectsByType<Selvero.TurretSystem.TurretController>(
            FindObjectsInactive.Include, FindObjectsSortMode.None);

        foreach (var turret in found)
            Register(turret);
    }

    public void Register(Selvero.TurretSystem.TurretController turret)
    {
        // Null and duplicate turrets are ignored, so each turret's handlers are attached only
        // once.
        if (turret == null || _turrets.Contains(turret))
            return;

        _turrets.Add(turret);
        // A new turret counts as inactive whatever its current state; only its events change
        // ActiveCount.
        _activeStates[turret] = false;

        Action onActivated = () => OnTurretActivated(turret);
        Action onDeactivated = () => OnTurretDeactivated(turret);

        // The exact delegate instances are kept because each lambda is a new object, and
        // unsubscribing needs the same instance.
        _activatedHandlers[turret] = onActivated;
        _deactivatedHandlers[turret] = onDeactivated;

        turret.Activated += onActivated;
        turret.Deactivated += onDeactivated;
    }

    public void Unregister(Selvero.TurretSystem.TurretController turret)
    {
        if (turret == null || !_turrets.Contains(turret))
            return;
        
        if (_activatedHandlers.TryGetValue(turret, out var actHandler))
            turret.Activated -= actHandler;
        
        if (_deactivatedHandlers.TryGetValue(turret, out var deactHandler))
            turret.Deactivated -= deactHandler;

        // Removing an active turret lowers the count first: with 2 active, ActiveCountChanged(1)
        // is raised.
        if (_activeStates.TryGetValue(turret, out bool wasActive) && wasActive)
        {
            ActiveCount--;
            ActiveCountChanged?.Invoke(ActiveCount);

            if (ActiveCount <= 0)
                AllTurretsDeactivated?.Invoke();
        }

        _turrets.Remove(turret);
        _activeStates.Remove(turret);
        _activatedHandlers.Remove(turret);
        _deactivatedHandlers.Remove(turret);
    }

    // ─── Private ──────────────────────────────────────────────────
    private void OnTurretActivated(Turret.Activable turret)
    {
        // Events from unknown turrets and repeated activations are ignored, so the count never
        // goes up twice for one turret.
        if (!_activeStates.ContainsKey(turret) || _activeStates[turret])
            return;

        _activeStates[turret] = true;
        ActiveCount++;
        ActiveCountChanged?.Invoke(ActiveCount);
    }

    private void OnTurretDeactivated(Turret.Activable turret)
    {
        if (!_activeStates.ContainsKey(turret) || !_activeStates[turret])
            return;

        _activeStates[turret] = false;
        ActiveCount--;
        ActiveCountChanged?.Invoke(ActiveCount);

        // With ActiveCount 1, a deactivation raises ActiveCountChanged(0) and then
        // AllTurretsDeactivated.
        if (ActiveCount <= 0)
            AllTurretsDeactivated?.Invoke();
    }

    // ─── Fields ───────────────────────────────────────────────────
    private readonly List<Selvero.TurretSystem.TurretController> _turrets = new(16);
    private readonly Dictionary<Turret.Activable, bool> _activeStates = new();
    private readonly Dictionary<Turret.Activable, Action> _activatedHandlers = new();
    private readonly Dictionary<Turret.Activable, Action> _deactivatedHandlers = new();
    private Transform _player;
}
