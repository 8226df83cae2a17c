using TMPro;
using UnityEngine;

/// <summary>
/// Damage number spawned by HealthModule at each hit
/// </summary>
public class Hitmarker : MonoBehaviour
{
    [SerializeField] private TextMeshPro _text;
    [SerializeField] private float _lifetime = 0.6f;

    public void SetValue(int value)
    {
        _text.text = value.ToString();
        Destroy(gameObject, _lifetime);
    }
}
