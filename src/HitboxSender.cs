using UnityEngine;

/// <summary>
/// Only exists to find the parent class. Used in Fighter
/// </summary>
public class HitboxSender : MonoBehaviour
{
    
}
