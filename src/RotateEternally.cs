/*
 * Spins its object about z at Speed degrees per second, starting from the rotation it had when
 * enabled.
 */
using UnityEngine;

public class RotateEternally : MonoBehaviour {
    Vector3 NewAngle;
    public float Speed = 10;
    private void OnEnable()
    {
        NewAngle = transform.localRotation.eulerAngles;
    }
    void Update () {
        NewAngle.z += Speed * Time.deltaTime;
        transform.localRotation = Quaternion.Euler(NewAngle);
	}
}
