/*
 * Collectible that applies its effect once, either when something enters its trigger or when
 * Trigger is called, and then destroys its parent object. PlusOne adds balls permanently, and both
 * laser types pass the parent's transform and the type to Lazer.
 */
using UnityEngine;

public class Pickable : MonoBehaviour
{
    public GameObject parent;
    public PickableType Type;

    bool Triggered;
    /// <summary>
    /// A null collider skips the Trigger2D check, so the effect applies unless it has already
    /// fired.
    /// </summary>
    public void Trigger()
    {
        OnTriggerEnter2D(null);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Triggered blocks a second effect when several contacts arrive before the destroyed
        // parent is gone; colliders carrying Trigger2D are ignored.
        if (Triggered || (collision != null && collision.transform.GetComponent<Trigger2D>() != null))
            return;
        Triggered = true;
        switch (Type)
        {
            case PickableType.PlusOne:
                GameplaySceneManager.Instance.AddBallsPermanently();
                break;
            case PickableType.LazerH:
            case PickableType.LazerV:
                GameplaySceneManager.Instance.Lazer(parent.transform, Type);
                break;
        }
        Destroy(parent);

    }
}
