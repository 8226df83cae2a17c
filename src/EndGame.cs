/*
 * Shows the loss menu once IsFallen is true; pressing E sets that flag, and nothing here clears
 * it, so the menu is reactivated every frame after that.
 */
using UnityEngine;

public class EndGame : MonoBehaviour
{
    public GameObject Player;

    private HealthModule playerHealth;
    public bool IsFallen;

    public GameObject LossMenu;

    void Start()
    {
        playerHealth = Player.GetComponent<HealthModule>();
    }

    void Update()
    {
        if(IsFallen == true)
        {
            LossMenu.SetActive(true);
        }
        if (Input.GetKeyDown(KeyCode.E))
            {
            IsFallen = true;        
        }
        
    }
}
