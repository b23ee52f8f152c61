/*
 * Destroys its GameObject DieAfterSeconds after Awake; the delay is read when Awake starts the
 * wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DieAfter : MonoBehaviour {

	public float DieAfterSeconds = 1f;

	private void Awake() {
		StartCoroutine(Die());
	}

	private IEnumerator Die() {
		yield return new WaitForSeconds(DieAfterSeconds);
		Destroy(gameObject);
	}
}
