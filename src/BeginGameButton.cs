/*
 * Loads one fixed scene by name whenever enterGame is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BeginGameButton : MonoBehaviour
{
    public void enterGame()
    {
        SceneManager.LoadScene("SethsScene 1");

    }
}
