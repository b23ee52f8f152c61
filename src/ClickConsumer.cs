using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Empty pointer handlers make this object the receiver of drag, click, press and release events,
/// so those events stop here and do not reach objects underneath.
/// </summary>
public class ClickConsumer : MonoBehaviour, IDragHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler {

	public void OnDrag(PointerEventData eventData) {
		
	}

	public void OnPointerClick(PointerEventData eventData) {
		
	}

	public void OnPointerDown(PointerEventData eventData) {
		
	}

	public void OnPointerUp(PointerEventData eventData) {
		
	}
}
