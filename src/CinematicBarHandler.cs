/*
 * Animates a letterbox bar image whose height follows the camera's visible height. Start sizes
 * both images to that height, and Update eases the bar toward a shrunken or full height depending
 * on the focused flag. Focus and Unfocus flip that flag and tween the bar's tilt.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CinematicBarHandler : MonoBehaviour
{
	[SerializeField]
	private Image _image;

	[SerializeField]
	private Image _letterbox;

	[SerializeField]
	private float _focusSpeed = 0.5f;

	[SerializeField]
	private float _defocusSpeed = 2;

	private float originDelta;

	private float targetSize;

	private float targetZRot;

	private bool focused;

	private Transform player;

	private void Start()
	{
		originDelta = Camera.main.orthographicSize * 2;

		_image.rectTransform.sizeDelta = new Vector3(_image.rectTransform.sizeDelta.x, originDelta);

		_letterbox.rectTransform.sizeDelta = new Vector3(_letterbox.rectTransform.sizeDelta.x, originDelta);

		player = GameObject.FindGameObjectWithTag("Player").transform;

		targetSize = originDelta;
	}

	private void Update()
	{
		if (focused)
		{
			// This is the visible world height minus the focus amount. With orthographic size 5,
			// Focus(5) gives 10 - 5 = 5.
			var target = Camera.main.orthographicSize * 2 - targetSize;

			_image.rectTransform.sizeDelta = new Vector2(_image.rectTransform.sizeDelta.x, Mathf.Lerp(_image.rectTransform.sizeDelta.y, target, Time.deltaTime * _focusSpeed));
		}
		else
		{
			var target = Camera.main.orthographicSize * 2;

			// Eases to 2 units beyond the visible height, for example 12 for size 5.
			_image.rectTransform.sizeDelta = new Vector2(_image.rectTransform.sizeDelta.x, Mathf.Lerp(_image.rectTransform.sizeDelta.y, target + 2, Time.deltaTime * _defocusSpeed));
		}
	}

	public void Focus(float newHeight)
	{
		targetZRot = 3;

		// Tilts -3 degrees when the camera sits above the player, otherwise +3.
		targetZRot *= Camera.main.transform.position.y > player.position.y ? -1 : 1;

		_image.rectTransform.localEulerAngles = new Vector3(0, 0, targetZRot);

		_image.rectTransform.
			DOKill();

		_image.rectTransform.DOLocalRotate(new Vector3(0, 0, targetZRot), 1);

		focused = true;

		targetSize = newHeight;
	}

	public void Unfocus()
	{
		focused = false;

		_image.rectTransform.
			DOKill();

		_image.rectTransform.DOLocalRotate(Vector3.zero, 0.5f);
	}
}
