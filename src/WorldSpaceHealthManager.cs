/*
 * Shows a five-bubble health bar above a character whenever the health in its HealthModule drops,
 * and hides it again after a delay. Update compares current health with the last value seen; a
 * drop records the time and makes the bar visible. While the bar is visible, UpdateBubbles pops
 * one bubble per fifth of maxHealth lost, and HideHealth decides when to hide it. Objects on layer
 * 6 get no bar.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WorldSpaceHealthManager : MonoBehaviour
{
    public Sprite bubble;
    public Sprite pop;
    public Sprite dead;

    [SerializeField] private Image bubble1;
    [SerializeField] private Image bubble2;
    [SerializeField] private Image bubble3;
    [SerializeField] private Image bubble4;
    [SerializeField] private Image bubble5;
    [SerializeField] private GameObject canvas;

    /// <summary>
    /// Sets the thresholds and the starting tempHealth. If the HealthModule starts lower than this
    /// value, the first Update counts the difference as a hit.
    /// </summary>
    public int maxHealth = 50;
    
    public bool is5 = false;
    public bool is4 = false;
    public bool is3 = false;
    public bool is2 = false;
    public bool is1 = false;
    private bool isVisible;
    private bool isTime;
    public float hideThreshold = 3;
    
    public float lastHit;
    public int currentHealth;
    /// <summary>
    /// The last health value seen, used to detect drops.
    /// </summary>
    public int tempHealth;

    private void Start()
    {
        // The canvas is destroyed and the component disabled, so Update never runs for this
        // object.
        if (gameObject.layer == 6)
        {
            Destroy(canvas);
            enabled = false;
        }
        else
        {
            canvas.SetActive(false);
            isVisible = false;
        }

        currentHealth = maxHealth;
        tempHealth = currentHealth;
        
        Debug.Log("temp health is" + tempHealth);
    }

    void Update()
    {
        currentHealth = gameObject.GetComponent<HealthModule>().CurrentHealth;

        if (tempHealth > currentHealth)
        {
            lastHit = Time.time;
            Debug.Log(lastHit);
            tempHealth = currentHealth;
            isVisible = true;
        }

        Debug.Log(isVisible);
        
        if (isVisible) 
        {
            UpdateBubbles();
            HideHealth();
        }
    }
    public void UpdateBubbles()
    {
        currentHealth = gameObject.GetComponent<HealthModule>().CurrentHealth;

        // Uses integer division: maxHealth 50 gives thresholds 40, 30, 20, 10 and 0; 52 gives 52 /
        // 5 = 10, so also 40, 30, 20, 10.
        if (currentHealth <= (maxHealth / 5 * 4) & !is5)
        {
            StartCoroutine(Bubble5());
        }
        if (currentHealth <= (maxHealth / 5 * 3) & !is4)
        {
            StartCoroutine(Bubble4());
        }
        if (currentHealth <= (maxHealth / 5 * 2) & !is3)
        {
            StartCoroutine(Bubble3());
        }
        if (currentHealth <= (maxHealth / 5) & !is2)
        {
            StartCoroutine(Bubble2());
        }
        if (currentHealth <= 0 & !is1)
        {
            StartCoroutine(Bubble1());
        }
    }

    public void HideHealth()
    {


        // Hides only when more than hideThreshold seconds have passed since the last hit and a
        // Delay has finished. Every call that keeps the bar visible starts another 5 s Delay. For
        // a hit at t = 10, isTime becomes true at 15, and since 15 − 10 > 3 the bar hides then.
        if (Time.time - lastHit > hideThreshold && isTime)
        {
            canvas.SetActive(false);
            isTime = false;
            isVisible = false;
        }
        else
        {
            canvas.SetActive(true);
            isVisible = true;
            StartCoroutine(Delay());
        }
    }

    IEnumerator Bubble5()
    {
        // The flag is set before the wait so the bubble pops only once.
        is5 = true;

        bubble5.sprite = pop;
        yield return new WaitForSeconds(0.2f);
        bubble5.sprite = dead;

    }

    IEnumerator Bubble4()
    {
        is4 = true;
        bubble4.sprite = pop;
        yield return new WaitForSeconds(0.2f);
        bubble4.sprite = dead;

    }

    IEnumerator Bubble3()
    {
        is3 = true;
        bubble3.sprite = pop;
        yield return new WaitForSeconds(0.2f);
        bubble3.sprite = dead;

    }

    IEnumerator Bubble2()
    {
        is2 = true;
        bubble2.sprite = pop;
        yield return new WaitForSeconds(0.2f);
        bubble2.sprite = dead;

    }

    IEnumerator Bubble1()
    {
        is1 = true;
        bubble1.sprite = pop;
        yield return new WaitForSeconds(0.2f);
        bubble1.sprite = dead;

    }

    /// <summary>
    /// Sets isTime after 5 s, the minimum time the bar stays visible.
    /// </summary>
    private IEnumerator Delay()
    {
        yield return new WaitForSeconds(5);
        isTime = true;
    }
}
