using UnityEngine;

[RequireComponent(typeof(FighterStateMachine))]
public class PlayerFighterDriver : MonoBehaviour
{
    [SerializeField] private KeyCode _lightAttackKeycode = KeyCode.Z, _jumpKeycode = KeyCode.X, _blockKeycode = KeyCode.C;

    private FighterStateMachine fighterModule;
    [SerializeField] private bool _canGrab;

    private void Awake()
    {
        fighterModule = GetComponent<FighterStateMachine>();
    }

    private void Update()
    {
        float xInput = Input.GetAxisRaw("Horizontal"), yInput = Input.GetAxisRaw("Vertical");
        fighterModule.Move(new Vector2(xInput, yInput));

        if (Input.GetKeyDown(_lightAttackKeycode))
        { 
            fighterModule.QueueAttack();
        }

        if (Input.GetKeyDown(_jumpKeycode))
        {
            fighterModule.QueueJump();
        }
    }
}
