/*
 * Passes keyboard input to the Fighter on the same object each frame, but only while the game
 * state is Playing.
 */
using DG.Tweening;
using UnityEngine;

public class InputDriver : MonoBehaviour
{
    private Fighter _fighter;
    private void Start()
    {
        _fighter = GetComponent<Fighter>();
    }

    private void Update()
    {
        if(GameManager.instance.CurrentGameState != EGameState.Playing)
            return;

        // GetAxisRaw skips Unity's input smoothing; J queues an attack and K queues a jump for the
        // Fighter to act on.
        float horizontal = Input.GetAxisRaw("Horizontal");
        float vertical = Input.GetAxisRaw("Vertical");

        _fighter.MoveInput = new Vector2(horizontal, vertical);

        if(Input.GetKeyDown(KeyCode.J))
            _fighter.QueueAttack();

        if(Input.GetKeyDown(KeyCode.K))
            _fighter.QueueJump();
    }
}
