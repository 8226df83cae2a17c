/*
 * Keeps a live list of the 2D trigger colliders that are overlapping this object and whose layer
 * is in the hit mask; other code reads the list through Hits.
 */
using UnityEngine;
using System.Collections.Generic;
public class HitDetector : MonoBehaviour
{
    [SerializeField] private LayerMask _hitLayer;
    private List<Collider2D> hits = new List<Collider2D>();
    public List<Collider2D> Hits { get { return hits; } }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The layer index becomes a bit: for example, layer 8 gives 256, and the collider is kept
        // only if bit 8 is set in the mask.
        if (((1 << collision.gameObject.layer) & _hitLayer) == 0)
            return;

        hits.Add(collision);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        hits.Remove(collision);
    }
}
