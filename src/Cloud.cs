/*
 * Moves a cloud right at speed world units per second and destroys it once its x passes
 * destroyXPlane, which is 24 by default.
 */
using UnityEngine;

public class Cloud : MonoBehaviour
{
    [SerializeField]
    private float speed;

    [SerializeField]
    private float destroyXPlane = 24;

    // Update is called once per frame
    void Update()
    {
        float pos = transform.position.x + speed * Time.deltaTime;

        transform.position = new Vector3(pos, transform.position.y);

        if (transform.position.x > destroyXPlane)
        {
            Destroy(gameObject);
        }
    }
}
