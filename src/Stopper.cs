/*
 * Reports every object entering this trigger to GameplaySceneManager's OnStopperTriggered.
 */
using UnityEngine;

public class Stopper : MonoBehaviour {
    private void OnTriggerEnter2D(Collider2D collision)
    {
        GameplaySceneManager.Instance.OnStopperTriggered(collision.gameObject);
    }
}
