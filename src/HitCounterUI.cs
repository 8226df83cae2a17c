/*
 * Shows a growing "N hits" label while the player's combo runs, then the combo's total damage for
 * 1.5 seconds after it ends. It finds the player Fighter by the Player tag in Start and subscribes
 * to its counter events. UpdateHitCounter and the ShowDamageTotal coroutine share the label, the
 * current scale and the pending reset coroutine, so a new hit cancels a pending damage display and
 * restarts the scale from 1.
 */
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HitCounterUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _hitText;
    [SerializeField] private float _maxSize = 4;
    [SerializeField] private float _sizeIteration = 0.5f;

    private float size = 1;
    private Fighter playerReference;
    private Coroutine currentResetCoroutine;

    private int damageThisCombo;
    private void Start()
    {
        playerReference = GameObject.FindWithTag("Player").GetComponent<Fighter>();
        _hitText.enabled = false;
        playerReference.OnHitCounterChanged += UpdateHitCounter;
        playerReference.OnHitCounterReset += ResetHitCounter;
    }

    public void UpdateHitCounter(int hitCounter)
    {
        // A single hit shows nothing; the label first appears on the second hit.
        if(hitCounter <= 1)
            return;

        if(currentResetCoroutine != null)
        {
            StopCoroutine(currentResetCoroutine);
            currentResetCoroutine = null;
            Reset();
        }
        _hitText.enabled = true;
        _hitText.text = $"{hitCounter} hits";
        // With the defaults, hits 2 through 7 give scales 1.5, 2, 2.5, 3, 3.5 and 4, and later
        // hits stay at 4.
        size += _sizeIteration;
        if (size > _maxSize)
            size = _maxSize;

        // The label starts 0.2 larger and tweens down to size; DOKill(true) completes earlier
        // tweens first, and SetUpdate(..., true) runs these tweens independently of
        // Time.timeScale.
        _hitText.transform.localScale = new Vector3(size + 0.2f, size + 0.2f);
        _hitText.transform.DOKill(true);
        _hitText.transform.DOScale(size, 0.3f).SetEase(Ease.OutQuad).SetUpdate(UpdateType.Normal, true);
        _hitText.transform.DOShakeRotation(0.5f, new Vector3(0, 0, 8), 25).SetUpdate(UpdateType.Normal, true);
    }

    public void ResetHitCounter()
    {
        // The total is read when the reset event fires and shown by the coroutine.
        damageThisCombo = playerReference.TotalDamageThisCombo;
        currentResetCoroutine = StartCoroutine(ShowDamageTotal());
    }

    private IEnumerator ShowDamageTotal()
    {
        _hitText.transform.DOKill(true);
        _hitText.transform.DOScale(new Vector3(1f, 1f), 0.3f).SetEase(Ease.OutQuad);
        _hitText.text = $"{damageThisCombo} damage";
        yield return new WaitForSeconds(1.5f);
        Reset();
        currentResetCoroutine = null;
    }

    public void Reset()
    {
        _hitText.enabled = false;
        size = 1;
        _hitText.transform.localScale = new Vector3(size, size);
    }
}
