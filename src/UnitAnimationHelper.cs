/*
 * Swaps the sprite on one SpriteRenderer. Each public method assigns one serialized sprite and
 * does nothing else, with no state or checks between calls. They take no parameters, a form Unity
 * animation events can call, so the order of frames is set by whoever calls them.
 */
using UnityEngine;

public class UnitAnimationHelper : MonoBehaviour
{
    /// <summary>
    /// Every setter writes to this renderer, so if it is unassigned every call throws.
    /// </summary>
    [SerializeField] private SpriteRenderer spriteRenderer;

    [SerializeField] private Sprite idleSprite;
    /// <summary>
    /// There are four walk frames, and nothing here cycles them, so a caller must pick 0 to 3 in
    /// turn.
    /// </summary>
    [SerializeField] private Sprite walkSprite0, walkSprite1, walkSprite2, walkSprite3;
    [SerializeField] private Sprite thrownSprite;
    [SerializeField] private Sprite leftPunchSprite, rightPunchSprite;
    [SerializeField] private Sprite grabSprite;
    [SerializeField] private Sprite landSprite, jumpSprite;
    [SerializeField] private Sprite airKickSprite, kneeSprite, highKickSprite;
    [SerializeField] private Sprite stunSprite, landStunSprite;
    [SerializeField] private Sprite preHeadbuttSprite, headbuttSprite, throwSprite, uppercutSprite;
    [SerializeField] private Sprite grabbedSprite;

    /// <summary>
    /// A sprite left empty in the inspector is set as null, and the renderer then shows nothing.
    /// </summary>
    public void SetIdleSprite() { spriteRenderer.sprite = idleSprite; }

    public void SetWalk0() { spriteRenderer.sprite = walkSprite0; }
    public void SetWalk1() { spriteRenderer.sprite = walkSprite1; }
    public void SetWalk2() { spriteRenderer.sprite = walkSprite2; }
    public void SetWalk3() { spriteRenderer.sprite = walkSprite3; }

    /// <summary>
    /// Each setter replaces whatever sprite the previous call set, and none restores the idle
    /// sprite on its own.
    /// </summary>
    public void SetThrownSprite() { spriteRenderer.sprite = thrownSprite; }

    public void SetLeftPunchSprite() { spriteRenderer.sprite = leftPunchSprite; }
    public void SetRightPunchSprite() { spriteRenderer.sprite = rightPunchSprite; }

    public void SetGrabSprite() { spriteRenderer.sprite = grabSprite; }

    public void SetLandSprite() { spriteRenderer.sprite = landSprite; }
    public void SetJumpSprite() { spriteRenderer.sprite = jumpSprite; }

    public void SetAirkickSprite() { spriteRenderer.sprite = airKickSprite; }
    public void SetKneeSprite() { spriteRenderer.sprite = kneeSprite; }
    public void SetHighkickSprite() { spriteRenderer.sprite = highKickSprite; }

    public void SetStunSprite() { spriteRenderer.sprite = stunSprite; }
    public void SetLandStunSprite() { spriteRenderer.sprite = landStunSprite; }

    public void SetPreHeadbuttSprite() { spriteRenderer.sprite = preHeadbuttSprite; }
    public void SetHeadbuttSprite() { spriteRenderer.sprite = headbuttSprite; }
    public void SetThrowSprite() { spriteRenderer.sprite = throwSprite; }
    public void SetUppercutSprite() { spriteRenderer.sprite = uppercutSprite; }

    public void SetGrabbedSprite() { spriteRenderer.sprite = grabbedSprite; }
}
