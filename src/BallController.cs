using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Owns the player's balls as child transforms and drives throwing, magnet pull-back and adding
/// balls, setting GameplaySceneManager states around each. BallCount comes from the child count and
/// can lag a frame behind it after SetBalls. Added balls fly in through AddBallOnPath, which calls
/// FinishedMoving to run the callback that AnimateBalls stored.
/// </summary>
public class BallController : Singleton<BallController> {
	public int BallCount { get; private set; }

	public TextMesh BallCountText;
	public Transform BallCountTransform;
	public RectTransform BallStartPosition;
	public Transform AddBallsStartPosition;
	System.Action AddBallsCallback;
	// Use this for initialization
	void Start() {
		transform.position = BallStartPosition.position;
		BallCount = transform.childCount;
		BallCountText.text = "x" + BallCount;
		// The count label follows the first ball only in the Playing state and is hidden in every
		// other state.
		GameplaySceneManager.Instance.OnStateChanged.AddListener(delegate (GameplayStates NewState) {
			if (NewState == GameplayStates.Playing) {
				BallCountTransform.position = transform.GetChild(0).position;
				BallCountTransform.gameObject.SetActive(true);
			}
			else {
				BallCountTransform.gameObject.SetActive(false);
			}
		});

		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).GetComponent<SpriteRenderer>().sprite = SharedReferences.Instance.BallSprites[SettingsManager.Instance.SelectedBall];
		}
	}

	public void Throw(Vector3 Towards) {
		StartCoroutine(_Throw(Towards));
	}

	/// <summary>
	/// Forces of Towards times 500 go out one ball every 0.03 seconds; with 10 balls the state
	/// becomes Playing after about 0.3 seconds, once the last wait ends.
	/// </summary>
	private IEnumerator _Throw(Vector3 Towards) {
		for (int i = 0; i < BallCount; i++) {
			transform.GetChild(i).GetComponent<Rigidbody2D>().AddForce(Towards * 500);
			yield return new WaitForSeconds(0.03f);
		}

		GameplaySceneManager.Instance.ChangeState(GameplayStates.Playing);
	}

	public void Magnet(Vector3 TargetPosition) {
		StartCoroutine(_Magnet(TargetPosition));
	}

	private IEnumerator _Magnet(Vector3 TargetPosition) {
		// Saved so it can be restored once every ball has arrived.
		GameplayStates State = GameplaySceneManager.Instance.State;
		GameplaySceneManager.Instance.ChangeState(GameplayStates.Magneting);
		List<Vector3> CurrentPositions = new List<Vector3>();
		List<Transform> Balls = new List<Transform>();
		for (int i = 0; i < BallCount; i++) {
			transform.GetChild(i).GetComponent<Rigidbody2D>().velocity = Vector3.zero;
			transform.GetChild(i).GetComponent<CircleCollider2D>().enabled = false;
			CurrentPositions.Add(transform.GetChild(i).localPosition);
			Balls.Add(transform.GetChild(i));
		}

		// Balls move in local space at 15 units per second. MoveTowards returns the target exactly
		// once it is in reach, so the equality test ends each trip, and i-- keeps the ball shifted
		// into slot i from being skipped.
		while (Balls.Count != 0) {
			for (int i = 0; i < Balls.Count; i++) {
				Vector3 NextPosition = Vector3.MoveTowards(CurrentPositions[i], TargetPosition, Time.deltaTime * 15);
				CurrentPositions[i] = NextPosition;
				Balls[i].localPosition = NextPosition;

				if (NextPosition == TargetPosition) {
					Balls[i].GetComponent<CircleCollider2D>().enabled = true;
					CurrentPositions.RemoveAt(i);
					Balls.RemoveAt(i);
					i--;
				}
			}
			yield return null;
		}

		GameplaySceneManager.Instance.BallsCollected = BallCount;
		GameplaySceneManager.Instance.ChangeState(State);
		GameplaySceneManager.Instance.OnMoveOver();
	}

	/// <summary>
	/// Clones copy child 0, so at least one ball must exist. With BallCount 3 and Amount 5, indices
	/// 3 and 4 are cloned and AnimateBalls starts at 3, so only the new balls are animated.
	/// </summary>
	public void SetBalls(int Amount, bool Animate = false) {
		if (BallCount == Amount)
			return;
		else if (BallCount > Amount) {
			for (int i = Amount; i < BallCount; i++) {
				Destroy(transform.GetChild(i).gameObject);
			}
		}
		else {
			if (Animate)
				GameplaySceneManager.Instance.ChangeState(GameplayStates.AddingBalls);
			for (int i = BallCount; i < Amount; i++) {
				Instantiate(transform.GetChild(0), transform, false);
			}
			if (Animate) {
				StartCoroutine(AnimateBalls(BallCount, delegate () {
					GameplaySceneManager.Instance.ChangeState(GameplayStates.WaitingForShoot);
				}));
			}

		}
		StartCoroutine(UpdateBalls());
	}

	public void FinishedMoving() {
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).GetComponent<CircleCollider2D>().enabled = true;
		}
		AddBallsCallback();
	}

	/// <summary>
	/// New balls wait a frame at the start point with colliders off, then launch 0.1 seconds apart;
	/// the callback is stored only after the last launch.
	/// </summary>
	private IEnumerator AnimateBalls(int Start, System.Action Callback) {
		for (int i = Start; i < transform.childCount; i++) {
			transform.GetChild(i).GetComponent<CircleCollider2D>().enabled = false;
			transform.GetChild(i).position = AddBallsStartPosition.position;
		}
		yield return null;
		for (int i = Start; i < transform.childCount; i++) {
			transform.GetChild(i).gameObject.AddComponent<AddBallOnPath>();
			yield return new WaitForSeconds(0.1f);
		}

		AddBallsCallback = Callback;
	}

	private IEnumerator UpdateBalls() {
		// Destroyed children still count until the frame ends, so the recount waits one frame.
		yield return null;

		BallCount = transform.childCount;
		BallCountText.text = "x" + BallCount;
	}
}
