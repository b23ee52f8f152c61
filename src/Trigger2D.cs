/*
 * Sends each entering object whose parent carries an Emoji component to OnEmojiTriggered and all
 * others to GameoverTriggered; every entering collider must have a parent.
 */
using UnityEngine;

public class Trigger2D : MonoBehaviour {
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.transform.parent.GetComponent<Emoji>() != null)
        {
            GameplaySceneManager.Instance.OnEmojiTriggered(collision.transform.parent.GetComponent<Emoji>());
        }
        else
        {
            GameplaySceneManager.Instance.GameoverTriggered(collision);
        }
    }
}
