/*
 * Plays a short scripted wake-up scene when GameManager enters the Cutscene state. It hides the
 * fire, then after one-second pauses swaps a separate figure from kneeling to standing, with
 * sounds and shakes. At the end it hides that figure and its shadow, shows the player sprite and
 * shadow, and switches the game to Playing. It subscribes in Start, so GameManager.instance must
 * already exist by then.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class Fire : MonoBehaviour
{
    [SerializeField] SpriteRenderer renderer;
    [SerializeField] Sprite kneelSprite;
    [SerializeField] Sprite standSprite;
    [SerializeField] SpriteRenderer fireRenderer;
    [SerializeField] SpriteRenderer playerRenderer;
    [SerializeField] SpriteRenderer shadowRenderer;
    [SerializeField] SpriteRenderer playerShadowRenderer;
    [SerializeField] AudioSource source;
    [SerializeField] AudioClip grunt;
    [SerializeField] AudioClip fireExtinguish;
    private void Start()
    {
        GameManager.instance.OnGameStateUpdate += StandUp;
    }

    public void StandUp(EGameState state)
    {
        if(state != EGameState.Cutscene)
            return;

        StartCoroutine(IStandUp());
    }

    private IEnumerator IStandUp()
    {
        fireRenderer.enabled = false;
        yield return new WaitForSeconds(1);
        source.PlayOneShot(fireExtinguish);
        // Shakes only along x, by up to 0.3 units for 0.3 seconds with vibrato 35.
        renderer.transform.DOShakePosition(0.3f, new Vector2(0.3f, 0), 35);
        renderer.sprite = kneelSprite;
        yield return new WaitForSeconds(1);
        source.PlayOneShot(grunt);
        renderer.sprite = standSprite;
        renderer.transform.DOShakePosition(0.3f, new Vector2(0.3f, 0), 35);
        yield return new WaitForSeconds(1);
        renderer.enabled = false;
        shadowRenderer.enabled = false;
        playerRenderer.enabled = true;
        playerShadowRenderer.enabled = true;
        // Switching to Playing hands control to the player; StandUp receives this update too and
        // ignores it because the state is not Cutscene.
        GameManager.instance.UpdateGameState(EGameState.Playing);
    }

}
