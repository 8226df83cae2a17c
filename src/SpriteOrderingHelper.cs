/*
 * Sets draw order from height while grounded, so y 1.234 gives -1234 and lower units draw in
 * front.
 */
using UnityEngine;

public class SpriteOrderingHelper : MonoBehaviour
{
    private Fighter fighter;
    [SerializeField] private SpriteRenderer _renderer;

    void Start()
    {
        fighter = GetComponent<Fighter>();
    }

    void LateUpdate()
    {
        if (fighter.IsGrounded) _renderer.sortingOrder = -(int)(transform.position.y * 1000);
    }
}
