/*
 * Loads the scene at build index 0 whenever returnToStart is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ReturnButton : MonoBehaviour
{
    public void returnToStart()
    {
        SceneManager.LoadScene(0);
    }
}
