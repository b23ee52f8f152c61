using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Turns mouse and pointer input into world positions on the z = 0 plane and forwards press, drag
/// and release to GameplaySceneManager. Pointer events go through the same methods, so both input
/// paths read Input.mousePosition rather than the event data.
/// </summary>
public class BaseTouchHandler : Singleton<BaseTouchHandler>, IPointerDownHandler, IDragHandler, IPointerUpHandler {

	private void OnMouseDown() {
		Vector3 TargetPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		TargetPosition.z = 0;
		GameplaySceneManager.Instance.OnMouseDown(TargetPosition);
	}

	private void OnMouseUp() {
		Vector3 TargetPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		TargetPosition.z = 0;
		GameplaySceneManager.Instance.OnMouseUp(TargetPosition);
	}

	private void OnMouseDrag() {
		Vector3 TargetPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		TargetPosition.z = 0;
		GameplaySceneManager.Instance.OnMouseDrag(TargetPosition);
	}

	public void OnDrag(PointerEventData eventData) {
		OnMouseDrag();
	}

	public void OnPointerDown(PointerEventData eventData) {
		OnMouseDown();
	}

	public void OnPointerUp(PointerEventData eventData) {
		OnMouseUp();
	}
}
