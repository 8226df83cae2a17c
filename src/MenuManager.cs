/*
 * Runs the title screen, the in-game HUD, the pause panel and the end-of-game stats using DOTween
 * animations. Start resets the panels, plays the title intro and subscribes to GameManager state
 * changes. Cutscene slides the title out and the HUD in, then starts gameplay. EndState reveals
 * the stats one by one and then allows any key to restart. Each frame, Update checks for restart
 * and pause, then refreshes the health bubbles and the two-digit timer from the player's
 * HealthModule and GameManager.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    [SerializeField] private GameObject UIHolder;
    [SerializeField] private GameObject menuHolder;
    [SerializeField] private GameObject pauseHolder;
    [SerializeField] private RectTransform timerHolder;
    [SerializeField] private RectTransform hitsHolder;
    [SerializeField] private RectTransform rumbleJackHolder;
    [SerializeField] private GameObject rumbleText;
    [SerializeField] private GameObject jackText;
    [SerializeField] private TextMeshProUGUI pressToStartText;
    [SerializeField] private AudioSource source;
    [SerializeField] private AudioClip slamClip;
    [SerializeField] private Canvas canvas;

    [Header("Final Stats")]
    [SerializeField] private GameObject statMenu;
    [SerializeField] private TextMeshProUGUI killsText;
    [SerializeField] private TextMeshProUGUI maxComboText;
    [SerializeField] private TextMeshProUGUI totalHitsText;
    [SerializeField] private TextMeshProUGUI mountainThrowsText;
    [SerializeField] private TextMeshProUGUI pressAnyKey;

    /// <summary>
    /// isGameplay gates pausing and timer updates; isMenu and isPaused are only set in this file.
    /// </summary>
    private bool isGameplay;
    private bool isMenu;
    private bool isPaused;

    [SerializeField] private GameObject timerMain;
    [SerializeField] private GameObject tensPlace;
    [SerializeField] private GameObject onesPlace;



    /// <summary>
    /// Index 0 shows the ones digit of the timer and index 1 the tens digit.
    /// </summary>
    public List<Image> spriteFieds;

    public Sprite bubble;
    public Sprite pop;
    public Sprite dead;

    [SerializeField] private Image bubble1;
    [SerializeField] private Image bubble2;
    [SerializeField] private Image bubble3;
    [SerializeField] private Image bubble4;
    [SerializeField] private Image bubble5;

    /// <summary>
    /// Each flag marks a bubble as already popped, so its coroutine starts only once even though
    /// UpdateBubbles runs every frame.
    /// </summary>
    public bool is5 = false;
    public bool is4 = false;
    public bool is3 = false;
    public bool is2 = false;
    public bool is1 = false;
    public GameObject player;
    public int currentHealth;

    private void Start()
    {
        ResetMenus();
        StartCoroutine(IMenu());
        player = GameObject.FindGameObjectWithTag("Player");
        // GameManager.instance must already exist when this Start runs.
        GameManager.instance.OnGameStateUpdate += GameStateUpdated;
    }

    private void GameStateUpdated(EGameState state)
    {
        if (state == EGameState.Cutscene)
        {
            StartCoroutine(IHideRumbleJack());
        }

        if (state == EGameState.EndState)
        {
            StartCoroutine(IEndState());
        }
    }

    /// <summary>
    /// Set only at the end of IEndState, so a key press during the stats reveal does nothing.
    /// </summary>
    private bool allowRestart = false;

    /// <summary>
    /// After 1 s, the stat panel appears with every line hidden. Each stat line then appears 0.6 s
    /// after the previous one with a slam sound, ending with the restart prompt about 4 s after
    /// EndState.
    /// </summary>
    private IEnumerator IEndState()
    {
        yield return new WaitForSeconds(1);
        source.PlayOneShot(slamClip);
        statMenu.SetActive(true);
        
        killsText.gameObject.SetActive(false);
        maxComboText.gameObject.SetActive(false);
        totalHitsText.gameObject.SetActive(false);
        mountainThrowsText.gameObject.SetActive(false);
        pressAnyKey.gameObject.SetActive(false);
        
        yield return new WaitForSeconds(0.6f);
        
        killsText.gameObject.SetActive(true);
        killsText.text = "Kills: " + GameManager.instance.Kills;
        source.PlayOneShot(slamClip);
        yield return new WaitForSeconds(0.6f);
        
        maxComboText.gameObject.SetActive(true);
        maxComboText.text = "Max Combo: " + GameManager.instance.MaxCombo;
        source.PlayOneShot(slamClip);
        yield return new WaitForSeconds(0.6f);
        
        totalHitsText.gameObject.SetActive(true);
        totalHitsText.text = "Total Hits: " + GameManager.instance.Hits;
        source.PlayOneShot(slamClip);
        yield return new WaitForSeconds(0.6f);
        
        mountainThrowsText.gameObject.SetActive(true);
        mountainThrowsText.text = "Mountain Throws: " + GameManager.instance.MountainTosses;
        source.PlayOneShot(slamClip);
        yield return new WaitForSeconds(0.6f);

        pressAnyKey.gameObject.SetActive(true);
        source.PlayOneShot(slamClip);
        allowRestart = true;

    }

    private IEnumerator IHideRumbleJack()
    {
        // Moves the title above the top edge of the canvas and the prompt below the bottom edge
        // over 1.5 s.
        rumbleJackHolder.DOMoveY(canvas.pixelRect.height + rumbleJackHolder.rect.height, 1.5f).SetEase(Ease.InOutQuad);
        pressToStartText.rectTransform.DOMoveY(-canvas.pixelRect.height-20, 1.5f).SetEase(Ease.InOutQuad);

        yield return new WaitForSeconds(1.5f);

        Vector2 timerPos = timerHolder.position;
        Vector2 hitsPos = hitsHolder.position;

        // Each HUD holder is first pushed up by its own height, then tweened back to its saved
        // position, so it slides in from above.
        timerHolder.position = new Vector2(timerPos.x, timerPos.y + timerHolder.rect.height);
        hitsHolder.position = new Vector2(hitsPos.x, hitsPos.y + hitsHolder.rect.height);

        menuHolder.SetActive(false);
        UIHolder.SetActive(true);

        timerHolder.DOMoveY(timerPos.y, 1.5f).SetEase(Ease.OutQuad);
        hitsHolder.DOMoveY(hitsPos.y,1.5f).SetEase(Ease.OutQuad);

        // Called as the HUD tweens start, without waiting for them to finish.
        StartGame();

    }
    /// <summary>
    /// Hides both title words for 2 s. Each word then pops in at twice its size, scales back down
    /// in 0.1 s and shakes with a slam sound, one second apart. The start prompt appears a second
    /// after that.
    /// </summary>
    private IEnumerator IMenu()
    {
        rumbleText.gameObject.SetActive(false);
        jackText.gameObject.SetActive(false);
        pressToStartText.enabled = false;
        yield return new WaitForSeconds(2);

        // Captured from rumbleText and reused for jackText, so both words end at rumbleText's
        // scale.
        Vector2 originSize = rumbleText.transform.localScale;
        rumbleText.SetActive(true);
        rumbleText.transform.localScale = new Vector3(2,2);
        rumbleText.transform.DOScale(originSize, 0.1f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.1f);
        rumbleText.transform.DOShakePosition(0.3f, 16f,35,90,false, true);
        source.PlayOneShot(slamClip);

        yield return new WaitForSeconds(1f);
        jackText.SetActive(true);
        jackText.transform.localScale = new Vector3(2, 2);
        jackText.transform.DOScale(originSize, 0.1f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.1f);
        rumbleText.transform.DOShakePosition(0.2f, 5f, 35,90,false, true);
        jackText.transform.DOShakePosition(0.3f, 16f, 35, 90, false, true);
        source.PlayOneShot(slamClip);

        yield return new WaitForSeconds(1f);
        pressToStartText.enabled = true;
    }

    private void Update()
    {
        if (allowRestart && Input.anyKey)
        {
            // Restarts by reloading the active scene by its build index.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        // Escape only pauses; PauseGame clears isGameplay, so another press does nothing until
        // UnpauseGame runs.
        if (isGameplay && Input.GetKeyDown(KeyCode.Escape))
        {
            PauseGame();
        }

        UpdateBubbles();
        UpdateTimer();


    }

    public void ResetMenus()
    {
        UIHolder.SetActive(false);
        menuHolder.SetActive(true);
        pauseHolder.SetActive(false);

        isMenu = true;
        isGameplay = false;
        isPaused = false;
    }

    public void StartGame()
    {
        isMenu = false;
        isGameplay = true;
    }

    public void PauseGame()
    {
        Debug.Log("pause");
        isGameplay = false;
        isPaused = true;
        UIHolder.SetActive(false);
        pauseHolder.SetActive(true);
        // With timeScale at 0, WaitForSeconds in coroutines stops advancing until UnpauseGame
        // restores it to 1.
        Time.timeScale = 0;

    }

    public void UnpauseGame()
    {
        Debug.Log("unpaused");
        isGameplay = true;
        isPaused = false;
        UIHolder.SetActive(true);
        pauseHolder.SetActive(false);
        Time.timeScale = 1;

    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void UpdateTimer()
    {
        if (isGameplay)
        {
            // Splits the timer into digits: 47 gives 7 for the ones and 4 for the tens.
            spriteFieds[0].sprite = spriteNumbers[GameManager.instance.Timer % 10];
            spriteFieds[1].sprite = spriteNumbers[GameManager.instance.Timer / 10];
        }
    }

    public void UpdateBubbles()
    {
        currentHealth = player.GetComponent<HealthModule>().CurrentHealth;

        // The thresholds are fixed at 4 down to 0, one bubble per health point. At health 3,
        // bubbles 5 and 4 are popped. A drop of several points starts several pops in the same
        // frame.
        if (currentHealth <= 4 & !is5)
        {
            StartCoroutine(Bubble5());
        }
        if (currentHealth <= 3 & !is4)
        {
            StartCoroutine(Bubble4());
        }
        if (currentHealth <= 2 & !is3)
        {
            StartCoroutine(Bubble3());
        }
        if (currentHealth <= 1 & !is2)
        {
            StartCoroutine(Bubble2());
        }
        if (currentHealth <= 0 & !is1)
        {
            StartCoroutine(Bubble1());
        }
    }

    private IEnumerator Bubble5()
    {
        // The flag is set before the wait so the next frame does not start this again. The bubble
        // shows the pop sprite for 0.2 s, then the dead sprite.
        is5 = true;

        bubble5.sprite = pop;
        yield return new WaitForSeconds(0.2f);
        bubble5.sprite = dead;

    }

    private IEnumerator Bubble4()
    {
        is4 = true;
        bubble4.sprite = pop;
        yield return new WaitForSeconds(0.2f);
        bubble4.sprite = dead;

    }

    private IEnumerator Bubble3()
    {
        is3 = true;
        bubble3.sprite = pop;
        yield return new WaitForSeconds(0.2f);
        bubble3.sprite = dead;

    }

    private IEnumerator Bubble2()
    {
        is2 = true;
        bubble2.sprite = pop;
        yield return new WaitForSeconds(0.2f);
        bubble2.sprite = dead;

    }

    private IEnumerator Bubble1()
    {
        is1 = true;
        bubble1.sprite = pop;
        yield return new WaitForSeconds(0.2f);
        bubble1.sprite = dead;

    }

    /// <summary>
    /// Indexed by digit 0–9 in UpdateTimer.
    /// </summary>
    public Sprite[] spriteNumbers = new Sprite[10];

}
