/*
 * Runs the match flow. A global instance holds the current game state, reports each change through
 * a delegate, counts down a round timer and keeps tally fields for stats. Update moves from the
 * menu to the cutscene on a key press after a start delay, and ends the match when the player is
 * gone or time runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum EGameState
{
    MainMenu = 0,
    Cutscene = 1,
    Playing = 2,
    EndState = 3
}

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// The first instance to wake becomes the shared reference, and later ones leave it as it is.
    /// </summary>
    public static GameManager instance;

    private EGameState currentGameState;
    public EGameState CurrentGameState => currentGameState;

    public delegate void GameStateUpdate(EGameState state);
    public GameStateUpdate OnGameStateUpdate;

    [SerializeField] private float delayBeforeStarting = 5.0f;
    private float delay;

    public int Timer = 99;

    public int Kills;
    public int MaxCombo;
    public int Hits;
    public int DamageDealt;
    public float MountainTosses;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    void Start()
    {
        // Menu input is accepted only after this time. For example, Start at 2s with a 5s delay
        // gives 7s.
        delay = Time.time + delayBeforeStarting;
        Timer = 99;
    }

    public void UpdateGameState(EGameState state)
    {
        currentGameState = state;
        OnGameStateUpdate.Invoke(currentGameState);

        if (state == EGameState.Playing) InvokeRepeating("UpdateTimer", 0, 1);
    }

    public void UpdateTimer()
    {
        // Stops at zero so the counter never goes below it.
        if (Timer == 0) return;

        Timer--;
    }

    public void Update()
    {
        if (currentGameState == EGameState.MainMenu)
        {
            if(Input.anyKey && Time.time > delay) UpdateGameState(EGameState.Cutscene);
        }

        // && binds tighter than ||, so both conditions require the state not to be EndState yet,
        // and the switch happens only once.
        if (GameObject.FindWithTag("Player") == null && currentGameState != EGameState.EndState || (currentGameState != EGameState.EndState && Timer <= 0))
        {
            UpdateGameState(EGameState.EndState);
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        }
    }

    public void ImpactFrame(float impactFrameDuration)
    {
        StartCoroutine(IImpactFrame(impactFrameDuration));
    }

    private IEnumerator IImpactFrame(float impactFrameDuration)
    {
        // Scaled time is frozen here, so the wait must use real time or it would never finish.
        Time.timeScale = 0;
        yield return new WaitForSecondsRealtime(impactFrameDuration);
        Time.timeScale = 1;
    }
}
