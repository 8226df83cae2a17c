/*
 * Fills the sky with clouds. Start scatters an initial batch across the view, and Update adds four
 * more to the left every interval seconds, which Cloud drifts right and removes.
 */
using UnityEngine;

public class CloudCreator : MonoBehaviour
{
    [SerializeField]
    private Sprite[] sprites;

    [SerializeField]
    private int cloudStartAmount = 10;

    [SerializeField]
    private Vector2 randomSize = new Vector2(1, 2);

    [SerializeField]
    private Cloud[] cloudPrefab;

    [SerializeField]
    private float interval = 0.7f;

    private float nextSpawnTime;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        for (int i = 0; i < cloudStartAmount; i++)
        {
            var pos = new Vector2(Random.Range(-25f, 25f), Random.Range(-8f, 6f));

            CreateCloud(pos);
        }

        nextSpawnTime = Time.time + interval;
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.time > nextSpawnTime)
        {
            // New clouds spawn at x from -30 to -22, off the left side, while the initial batch
            // covers -25 to 25.
            for (int i = 0; i < 4; i++)
            {
                var pos = new Vector2(Random.Range(-30f, -22f), Random.Range(-8f, 6f));

                CreateCloud(pos);
            }

            nextSpawnTime = Time.time + interval;
        }
    }

    public void CreateCloud(Vector2 pos)
    {
        // The integer Random.Range excludes its maximum, so every prefab and sprite index can be
        // picked. An empty array makes the index 0 and throws.
        var c = Instantiate(cloudPrefab[Random.Range(0, cloudPrefab.Length)], pos, Quaternion.identity);

        c.GetComponent<SpriteRenderer>().sprite = sprites[Random.Range(0, sprites.Length)];

        float size = Random.Range(randomSize.x, randomSize.y);

        c.transform.localScale = new Vector3(size, size, size);
    }
}
