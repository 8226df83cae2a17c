/*
 * Toggles a pause menu with the P key or through halt. Pausing sets Time.timeScale to 0 to freeze
 * scaled time, and resuming sets it back to 1.
 */
using UnityEngine;

public class PauseGame : MonoBehaviour
{
    public GameObject PauseMenu;
    public bool Paused;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            halt();
        }
    }

    public void halt()
        {
        if (Paused == false)
        {
            PauseMenu.SetActive(true);
            Time.timeScale = 0;
            Paused = true;
        }
        else
        {
            PauseMenu.SetActive(false);
            Time.timeScale = 1;
            Paused = false;
        }
    }
}
