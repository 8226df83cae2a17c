using UnityEngine;

public class EndGame : MonoBehaviour
{
    public GameObject Player;

    private HealthModule bool_Script;
    public bool IsFallen;

    public GameObject LossMenu;

    void Start()
    {
        bool_Script = Player.GetComponent<HealthModule>();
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
