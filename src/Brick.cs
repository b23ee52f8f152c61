using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A brick that loses one health each time a collision contact ends and shows the value in
/// HealthText. At zero it destroys itself and its label and plays a break animation scaled like
/// Parent's second child.
/// </summary>
public class Brick : MonoBehaviour {
	public int Health { get; private set; }

	public Text HealthText;
	public SpriteRenderer Tile;
	public GameObject Parent;

	private bool Over = false;

	public AudioSource HitSound;

	// Use this for initialization
	void Start() {
		SetHealth(0);
	}

	private void OnCollisionExit2D(Collision2D collision) {
		SetHealth(-1);
		if(!HitSound.isPlaying)
			HitSound.Play();
	}

	public void SetHealth(int Delta) {
		Health += Delta;
		SetHealth();
	}

	public void Die() {
		// Over stops a second hit or a bomb trigger from running the death twice.
		if (Over)
			return;

		Over = true;
		Destroy(HealthText);
		Destroy(gameObject);

		GameObject animation = Instantiate(SharedReferences.Instance.Prefab_BreakAnimation, GameplaySceneManager.Instance.MainCanvas.transform,false);
		animation.transform.localScale = Parent.transform.GetChild(1).localScale;
		animation.transform.position = Parent.transform.position;
		GameplaySceneManager.Instance.OnBrickDestroyed(gameObject);
	}

	private void SetHealth() {
		if (HealthText == null)
			return;
		HealthText.text = Health.ToString();
		if (Health <= 0)
			Die();
	}
}
