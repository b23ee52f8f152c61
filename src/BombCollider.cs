using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Kills every Brick or BombBrick its trigger touches, then destroys Parent after the next physics
/// step.
/// </summary>
public class BombCollider : MonoBehaviour {
	public GameObject Parent;
	// Use this for initialization
	IEnumerator Start() {
		// Waiting one fixed update gives the trigger a physics step to report overlaps.
		yield return new WaitForFixedUpdate();
		Destroy(Parent);
	}

	private void OnTriggerEnter2D(Collider2D collision) {
		if(collision.GetComponent<Brick>()!=null)
			collision.GetComponent<Brick>().Die();
		if (collision.GetComponent<BombBrick>() != null)
			collision.GetComponent<BombBrick>().Die();
	}
}
