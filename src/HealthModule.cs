/*
 * Tracks a unit's hit points, shows a damage number for each hit, and raises a death event once
 * health reaches zero. A separate call then flashes the sprite, counts a kill for objects not
 * tagged Player, and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HealthModule : MonoBehaviour
{
    [SerializeField] private int _maxHealth;
    [SerializeField] private bool _spawnHitmarker = true;

    [Header("References")]
    [SerializeField] private Hitmarker _hitmarker;
    [SerializeField] private SpriteRenderer _renderer;

    private int currentHealth;
    public int CurrentHealth => currentHealth;
    public bool IsDead => currentHealth <= 0;

    private bool isDeadFlag;
    private bool handlingDeath;

    public delegate void DamageTaken(int damageAmount);
    public DamageTaken OnDamageTaken;

    public delegate void Death();
    public Death OnDeath;

    void Start()
    {
        currentHealth = _maxHealth;
    }

    public void TakeDamage(int damageAmount)
    {
        if (_spawnHitmarker)
        {
            Hitmarker hitMarker = Instantiate(_hitmarker, this.transform.position + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(0.3f, 0.5f)), Quaternion.identity);
            hitMarker.SetValue(damageAmount);
        }

        // The hitmarker spawns before this check, so hits on a dead unit still show numbers but
        // change nothing.
        if (isDeadFlag) return;
        
        currentHealth -= damageAmount;
        if (currentHealth <= 0)
        {
            // Fires only on the hit that crosses zero, and the flag then blocks all later damage.
            OnDeath?.Invoke();
            isDeadFlag = true;
        }

        OnDamageTaken?.Invoke(damageAmount);
    }

    public void HandleDeath()
    {
        if (handlingDeath) return;
        // The flag stops repeated calls from starting a second flash coroutine.
        StartCoroutine(IHandleDeath());
        handlingDeath = true;
    }

    private IEnumerator IHandleDeath()
    {
        // Twenty toggles at 0.02s each give about 0.4s of flicker.
        for (int i = 0; i < 20; i++)
        {
            _renderer.enabled = !_renderer.enabled;
            yield return new WaitForSeconds(0.02f);
        }
        _renderer.enabled = false;
        if (this.gameObject.tag != "Player") GameManager.instance.Kills++;
        Destroy(this.gameObject);
    }
}
