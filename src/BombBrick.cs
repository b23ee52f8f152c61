using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A brick that loses one health each time a collision contact with it ends. At zero it plays a
/// blast animation, reports Parent as destroyed and switches on BombCollider to kill the bricks
/// that trigger touches.
/// </summary>
public class BombBrick : MonoBehaviour {
	public int Health { get; private set; }

	public Text HealthText;
	public Transform SpriteParent;
	public GameObject Parent;
	public SpriteRenderer Tile;

	public GameObject BombCollider;

	private bool Over = false;

	public AudioSource HitSound;

	// Use this for initialization
	void Start() {
		// Refreshes the label; unless SetHealth added a positive amount before Start, Health is
		// still 0 here and the brick dies at once.
		SetHealth(0);
	}

	private void OnCollisionExit2D(Collision2D collision) {
		SetHealth(-1);
		if (!HitSound.isPlaying)
			HitSound.Play();
	}

	public void SetHealth(int Delta) {
		Health += Delta;
		SetHealth();
	}

	public void Die() {
		if (Over)
			return;

		Over = true;

		GameObject animation = Instantiate(SharedReferences.Instance.Prefab_BombAnimation, GameplaySceneManager.Instance.MainCanvas.transform, false);
		animation.transform.position = Parent.transform.position;

		GameplaySceneManager.Instance.OnBrickDestroyed(Parent);
		BombCollider.SetActive(true);
	}

	private void SetHealth() {
		if (HealthText == null)
			return;
		HealthText.text = Health.ToString();
		if (Health <= 0)
			Die();
	}
}
