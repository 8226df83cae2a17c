/*
 * Drives combo camera feedback. Start hooks Focus and Defocus to the player Fighter's hit counter
 * events, and those two methods change only target weights and a flag. Update eases the
 * Cinemachine mixer weights and both lens sizes toward those targets each frame. Pulse knocks the
 * lenses and rotation away from rest, then Update and a DOTween rotation bring them back to the
 * sizes Awake cached.
 */
using System;
using Unity.Cinemachine;
using UnityEngine;
using DG.Tweening;

public class CameraShake : MonoBehaviour
{
	public static CameraShake instance;

	[SerializeField]
	private Camera target;

	[SerializeField]
	private Transform targetPoint;

	[Header("Zoom")]
	[SerializeField]
	private float lensZoomDamping = 0.5f;

	[SerializeField]
	private CinemachineMixingCamera mixer;

	[SerializeField]
	private CinemachineCamera sceneCamera;

	[SerializeField]
	private CinemachineCamera fightFocusCamera;

	private Fighter player;
	
	private float sceneOriginSize;
	
	private float focusOriginSize;

	private float targetWeight0;

	private float targetWeight1;

    private void Awake()
    {
        instance = this;
        sceneOriginSize = sceneCamera.Lens.OrthographicSize;
        focusOriginSize = fightFocusCamera.Lens.OrthographicSize;

        targetWeight0 = 1;
        targetWeight1 = 0;
    }

    void Start()
	{
		player = GameObject.FindGameObjectWithTag("Player").GetComponent<Fighter>();

		player.OnHitCounterChanged += Focus;

		player.OnHitCounterReset += Defocus;
	}
	// Update is called once per frame
	void Update()
	{
		// Lerp with t = deltaTime * damping moves a fixed fraction of the remaining gap each
		// frame. At 60 fps and damping 0.5 that is about 0.8%, so the weights approach their
		// targets but never exactly reach them.
		mixer.Weight0 = Mathf.Lerp(mixer.Weight0, targetWeight0, Time.deltaTime * lensZoomDamping);
		mixer.Weight1 = Mathf.Lerp(mixer.Weight1, targetWeight1, Time.deltaTime * lensZoomDamping);
	
		sceneCamera.Lens.OrthographicSize = Mathf.Lerp(sceneCamera.Lens.OrthographicSize, sceneOriginSize, Time.deltaTime * lensZoomDamping);
		fightFocusCamera.Lens.OrthographicSize = Mathf.Lerp(fightFocusCamera.Lens.OrthographicSize, focusOriginSize, Time.deltaTime * lensZoomDamping);   
	}

	public void Focus(int hitCounter)
	{
		if( hitCounter < 2)
        {
			return;
        }
		// Each hit from the second on shifts 0.025 weight from the scene camera to the focus
		// camera. Four such hits from rest give 0.9 and 0.1, and Clamp01 stops the drift at 0 and
		// 1.
		targetWeight0 = Mathf.Clamp01(targetWeight0 - 0.025f);
		targetWeight1 = Mathf.Clamp01(targetWeight1 + 0.025f);

		// barsFocused lets the bars focus only once per combo; Defocus clears it.
		if (hitCounter >= 6 && !barsFocused)
		{
			barsFocused = true;
			FindObjectOfType<CinematicBarHandler>().Focus(5);
		}
	}

	private bool barsFocused;
	
	public void Defocus()
	{
		barsFocused = false;
		targetWeight0 = 1;
		targetWeight1 = 0;

		FindObjectOfType<CinematicBarHandler>().Unfocus();
	}

	public void Shake(float power, float length, int vibrato)
	{
		Pulse(0.2f, 1);
	}

	public void Pulse(float length, float rotationStrength)
	{

		sceneCamera.Lens.OrthographicSize = sceneOriginSize - 0.3f;
		fightFocusCamera.Lens.OrthographicSize = focusOriginSize - 0.3f;

		float rot = UnityEngine.Random.Range(0, 2) == 1? -rotationStrength : rotationStrength;

		fightFocusCamera.transform.localEulerAngles = new Vector3(0, 0, rot);
		sceneCamera.transform.localEulerAngles = new Vector3(0, 0, rot);

		sceneCamera.transform
		.DOKill();

		sceneCamera.transform
		 .DORotate(Vector3.zero, length);

		fightFocusCamera.transform
		 .DOKill();

		fightFocusCamera.transform
		 .DORotate(Vector3.zero, length);
	}
}
