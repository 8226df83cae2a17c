/*
 * When any Fighter enters this trigger, it counts as both a kill and a mountain toss in
 * GameManager, and its object is destroyed.
 */
using UnityEngine;

public class KillPlane : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        Fighter fighter;
        if (collision.gameObject.TryGetComponent(out fighter))
        {
            GameManager.instance.Kills++;
            GameManager.instance.MountainTosses++;
            Destroy(fighter.gameObject);
        }
    }
}
