/*
 * Spawns one climbing enemy every spawnInterval seconds while the game is in the Playing state.
 * Each Climber then handles its own climb and its jump into the field.
 */
using System;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    [SerializeField]
    private Climber climber;

    [SerializeField]
    private float spawnInterval = 2;

    [SerializeField]
    private float spawnY = -15;

    [SerializeField]
    private float sideSpawnPoint = 12.5f;

    [SerializeField]
    private BoxCollider2D playingFieldBounds;

    private float nextSpawnTime;

    // Update is called once per frame
    void Update()
    {
        if ( GameManager.instance.CurrentGameState != EGameState.Playing )
        {
            return;
        }

        // nextSpawnTime starts at 0, so the first enemy appears on the first Playing frame.
        if (Time.time > nextSpawnTime)
        {
            nextSpawnTime = Time.time + spawnInterval;

            SpawnEnemy();
        }
    }

    public void SpawnEnemy()
    {
        // Gives 0, 1 or 2 with equal odds: 0 climbs from below, 1 from the right side and 2 from
        // the left.
        var random = UnityEngine.Random.Range(0, 3);

        float pos;

        if ( random == 0 )
        {
            pos = UnityEngine.Random.Range(-5f, 5f);

            var forwardClimber = Instantiate(climber, new Vector2(pos, spawnY), Quaternion.identity);

            forwardClimber.Climb(new Vector2(pos, -playingFieldBounds.bounds.extents.y), Climber.EJumpDirection.ForwardJump);
        }
        else
        {
            var spawnPos = sideSpawnPoint;

            // For example, with extents.x 10, random 1 spawns at (12.5, -15), climbs to (10, 0),
            // then makes a LeftJump inward; random 2 mirrors this on the left.
            var climbTargetX = playingFieldBounds.bounds.extents.x;

            var climbTargetY = 0;

            Climber.EJumpDirection climbDir = Climber.EJumpDirection.LeftJump;

            if (random == 2)
            {
                // right
                spawnPos = -spawnPos;

                climbTargetX = -climbTargetX;

                climbDir = Climber.EJumpDirection.RightJump;
            }

            var c = Instantiate(climber, new Vector2(spawnPos, spawnY), Quaternion.identity);

            c.Climb(new Vector2(climbTargetX, climbTargetY), climbDir);
        }
    }

}
