/*
 * Turns keyboard input into commands for the attached FighterStateMachine each frame: movement
 * from the raw axes, and attack and jump on key press.
 */
using UnityEngine;

[RequireComponent(typeof(FighterStateMachine))]
public class PlayerFighterDriver : MonoBehaviour
{
    [SerializeField] private KeyCode _lightAttackKeycode = KeyCode.Z, _jumpKeycode = KeyCode.X, _blockKeycode = KeyCode.C;

    private FighterStateMachine fighterStateMachine;
    [SerializeField] private bool _canGrab;

    private void Awake()
    {
        fighterStateMachine = GetComponent<FighterStateMachine>();
    }

    private void Update()
    {
        float xInput = Input.GetAxisRaw("Horizontal"), yInput = Input.GetAxisRaw("Vertical");
        // Raw axes are -1, 0 or 1 on keys, and Move is sent every frame, including when input is
        // zero.
        fighterStateMachine.Move(new Vector2(xInput, yInput));

        if (Input.GetKeyDown(_lightAttackKeycode))
        { 
            fighterStateMachine.QueueAttack();
        }

        if (Input.GetKeyDown(_jumpKeycode))
        {
            fighterStateMachine.QueueJump();
        }
    }
}
