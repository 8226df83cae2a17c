using UnityEngine;

/// <summary>
/// Patrols toward random points inside the EnemyBounds area and, on a one-in-five roll per new
/// point, chases the player until it attacks.
/// </summary>
public class BasicEnemyAI : MonoBehaviour
{
    [SerializeField]
    private Fighter fighter;

	// Seconds
	[SerializeField]
	private Vector2 randomMoveTime = new Vector2(0.8f, 3);

	[SerializeField]
	private Vector2 patrolDuration= new Vector2(2, 3);

	private float nextMoveTime;
	
	private Fighter player;

	private EEnemyAIState aiState;

	public enum EEnemyAIState
	{
		Patrolling,
		Chasing
	}

	private void Start()
	{
		nextMoveTime = Time.time + Random.Range(randomMoveTime.x, randomMoveTime.y);

		player = GameObject.FindWithTag("Player").GetComponent<Fighter>();
		enemyBounds = GameObject.FindWithTag("EnemyBounds").GetComponent<BoxCollider2D>();
	}

	private Vector2 randomInput;
	private Vector2 targetPos;

	private BoxCollider2D enemyBounds;

	private float patrolTimer;

	private bool isPatrolling;

	private bool isChasing;

	private void Update()
	{
		if ( GameManager.instance.CurrentGameState != EGameState.Playing )
		{
			// Make sure we're not still moving
			fighter.MoveInput = Vector2.zero;
			
			return;
		}

		switch (aiState)
		{
			case EEnemyAIState.Patrolling:
			{
				// prevent this from running multiple times
				if (!isPatrolling)
				{
					// Acts as an idle pause, because movement only starts once Time.time passes
					// this value, e.g. 2 to 3 seconds after a new point is picked.
					patrolTimer = Time.time + Random.Range(patrolDuration.x, patrolDuration.y);
					
					var xPos = Random.Range(enemyBounds.bounds.min.x, enemyBounds.bounds.max.x);
					var yPos = Random.Range(enemyBounds.bounds.min.y, enemyBounds.bounds.max.y);

					targetPos = new Vector2(xPos, yPos);
					
					// The int overload excludes the upper bound, so this yields 0 to 4 and a
					// one-in-five chance. The rest of this block still runs this frame.
					if(Random.Range( 0, 5 ) == 2) 
					// Change to chasing state
					{
						isPatrolling = false;

						isChasing = false;

						aiState = EEnemyAIState.Chasing;
					}

					
					// Move to random point
					Vector2 direction = new Vector3(xPos, yPos) - this.transform.position;

					randomInput = direction.normalized;
				}

				isPatrolling = true;

				if (Time.time > patrolTimer)
				{
					fighter.MoveInput = randomInput;
				}

				// Getting within 3 units of the point, or leaving the bounds, clears isPatrolling
				// so a new point and pause are chosen next frame.
				if (Vector2.Distance(targetPos, new Vector2(transform.position.x, transform.position.y)) < 3f || IsOutsideBounds())
				{
					fighter.MoveInput = Vector2.zero;

					// Reset patrol state so it can try another point
					isPatrolling = false;
				}
			}
				break;
			case EEnemyAIState.Chasing:
			{
				// checking if the player is null is not a good solution but we have to make due
				if (player == null)
				{
					isChasing = false;
					isPatrolling = false;

					aiState = EEnemyAIState.Patrolling;
				}
				else
				{
					// Move towards player
					var playerPos = new Vector3(player.transform.position.x, player.CurrentYPlane);
					
					if (Vector2.Distance(playerPos, transform.position) < 1)
					{
						// attack the player
						if(!player.IsGrabbing) 
						{
							fighter.QueueAttack();

							// disengage after attacking
							isChasing = false;
							isPatrolling = false;

							aiState = EEnemyAIState.Patrolling;
						}


						fighter.MoveInput = Vector2.zero;

						return;
					}
					else
					{
						fighter.MoveInput = (playerPos - transform.position).normalized;
					}
				}
			}
				break;
		}

	}

	/// <summary>
	/// Comparisons are strict, so a position exactly on an edge counts as inside.
	/// </summary>
	public bool IsOutsideBounds()
	{
		if (transform.position.x > enemyBounds.bounds.max.x)
		{
			// Outside right Bounds
			return true;
		}

		if (transform.position.x < enemyBounds.bounds.min.x)
		{
			// Outside left Bounds
			return true;
		}

		if (transform.position.y > enemyBounds.bounds.max.y)
		{
			// Outside Up Bounds
			return true;
		}

		if (transform.position.y < enemyBounds.bounds.min.y)
		{
			// Outside Down Bounds
			return true;
		}

		return false;
	}

	public bool CanMove()
	{
		// nextMoveTime is only set in Start, so this turns true once after the first random delay
		// and stays true.
		if (Time.time < nextMoveTime) return false;

		return true;
	}
}
