/*
 * Runs a spawned enemy's entrance. Climb sets facing and animation, then the IClimb coroutine
 * slides the object to a target point and launches it with a physics impulse. Update watches the
 * fall, shows a shadow where it will land, and on landing replaces this object with the enemy
 * prefab. Update does nothing until IClimb sets jumping and targetY at the end of the slide.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class Climber : MonoBehaviour
{
	public enum EJumpDirection
	{
		LeftJump,
		RightJump,
		ForwardJump
	}

	[SerializeField]
	private Fighter _enemyPrefab;

	[SerializeField]
	private Animator _animator;

	[SerializeField]
	private SpriteRenderer _shadow;

	[SerializeField]
	private SpriteRenderer _renderer;

	[SerializeField]
	private Rigidbody2D _rigidbody;

	[SerializeField]
	private float _climbTime = 3;

	//when jumping over the edge
	[SerializeField]
	private float _jumpForce = 10;

	private float originAlpha;

	private Vector2 initialShadowSize;

	private bool jumping;

	private bool shadowOnFlag;

	private float targetY;

	private EJumpDirection dir;

	// Start is called once before the first execution of Update after the MonoBehaviour is created
	private void Start()
	{
		// The shadow starts invisible at half size; originAlpha and initialShadowSize are what it
		// grows back to once the fall starts.
		originAlpha = _shadow.color.a;

		_shadow.color = new Color(_shadow.color.r, _shadow.color.g, _shadow.color.b, 0);

		initialShadowSize = _shadow.transform.localScale;

		_shadow.transform.localScale = new Vector3(initialShadowSize.x / 2, initialShadowSize.y / 2);
	}

	// Update is called once per frame
	private void Update()
	{
		if (!jumping)
		{
			return;
		}

		_shadow.transform.position = new Vector3(transform.position.x, _shadow.transform.position.y);

		// Requiring downward velocity keeps the launch position, which is at or below targetY,
		// from counting as a landing.
		if (_rigidbody.linearVelocity.y < 0 && transform.position.y <= targetY)
		{
			_rigidbody.linearVelocity = Vector2.zero;

			_rigidbody.gravityScale = 0;

			transform.position = new Vector3(transform.position.x, targetY);

			Instantiate(_enemyPrefab, transform.position, Quaternion.identity);

			jumping = false;

			// The shadow was detached from this object, so it has to be destroyed separately.
			Destroy(_shadow.gameObject);

			Destroy(gameObject);
		}

		if (_rigidbody.linearVelocity.y < 0 && !shadowOnFlag)
		{
			shadowOnFlag = true;

			_shadow.transform.SetParent(null);

			// Placed 0.3 below the landing height, then faded and grown back in over 0.3 seconds.
			_shadow.transform.position = new Vector3(transform.position.x, targetY - 0.3f);

			_shadow.DOFade(originAlpha, 0.3f).SetEase(Ease.Linear);

			_shadow.transform.DOScale(initialShadowSize, 0.3f).SetEase(Ease.Linear);
		}
	}

	public void Climb(Vector2 targetPoint, EJumpDirection dir)
	{
		this.dir = dir;

		if (dir == EJumpDirection.LeftJump)
		{
			_renderer.flipX = true;
		}
		else
		{
			_renderer.flipX = false;
		}

		if (dir != EJumpDirection.ForwardJump)
		{
			_animator.SetBool("IsSide", true);
		}

		StartCoroutine(IClimb(targetPoint, dir));
	}

	private IEnumerator IClimb(Vector2 targetPoint, EJumpDirection dir)
	{
		var elapsedTime = 0f;

		Vector3 startPos = transform.position;

		while (elapsedTime < _climbTime)
		{
			// elapsedTime / _climbTime stays below 1 inside the loop, so the last frame stops just
			// short of targetPoint before the jump.
			transform.position = Vector3.Lerp(startPos, targetPoint, (elapsedTime / _climbTime));

			elapsedTime += Time.deltaTime;

			yield return null;
		}

		if (dir == EJumpDirection.ForwardJump)
		{
			// Forward jumps land 3 units above the climb point. Side jumps land at its height and
			// add a horizontal push: -2 in x for LeftJump and +2 for RightJump.
			targetY = targetPoint.y + 3;

			_animator.SetTrigger("Jump");

			_rigidbody.gravityScale = 2;

			_rigidbody.linearVelocity = Vector2.zero;

			_rigidbody.AddForce(new Vector2(0, 13), ForceMode2D.Impulse);

			jumping = true;
		}

		if (dir == EJumpDirection.LeftJump)
		{
			targetY = targetPoint.y;

			_animator.SetTrigger("Jump");

			_rigidbody.gravityScale = 2;

			_rigidbody.linearVelocity = Vector2.zero;

			_rigidbody.AddForce(new Vector2(-2, 13), ForceMode2D.Impulse);

			jumping = true;
		}

		if (dir == EJumpDirection.RightJump)
		{
			targetY = targetPoint.y;

			_animator.SetTrigger("Jump");

			_rigidbody.gravityScale = 2;

			_rigidbody.linearVelocity = Vector2.zero;

			_rigidbody.AddForce(new Vector2(2, 13), ForceMode2D.Impulse);

			jumping = true;
		}
	}
}
