/*
 * Flies a newly added ball along a curve from its spawn point, through the add-balls target, to
 * the first ball. It then reports to BallController once every such flight has ended.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[RequireComponent(typeof(Rigidbody2D)), RequireComponent(typeof(CircleCollider2D))]
public class AddBallOnPath : MonoBehaviour {
	float Now = 0;
	/// <summary>
	/// Shared by all instances, so the last flight to end is the one that calls FinishedMoving.
	/// </summary>
	private static int Instances = 0;
	private Vector3[] Points = new Vector3[3];

	void Start() {
		Instances++;
		Points[0] = transform.position;
		Points[1] = GameplaySceneManager.Instance.AddBallsTargetPosition.position;
		Points[2] = BallController.Instance.transform.GetChild(0).position;
		StartCoroutine(Move());
	}

	private IEnumerator Move() {
		while(Now < 1) {
			iTween.PutOnPath(gameObject, Points, Now);
			Now += Time.deltaTime;
			yield return null;
		}

		Instances--;
		if(Instances == 0)
			BallController.Instance.FinishedMoving();
		Destroy(this);
	}
}
