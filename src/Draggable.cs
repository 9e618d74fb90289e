/*
 * Lets a UI element be dragged with the mouse and then snap back. When a drag ends, the callback
 * receives the element's local position at the drop, and the element then returns to its home
 * position. The home position is first captured in Awake and can be changed later.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class Draggable : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, 
                                        IDragHandler, IEndDragHandler, IBeginDragHandler
{
    private Vector3 offset;
    private Vector3 homeLocation;
    private Action<Vector2> dropAction;

    private void Awake()
    {
        UpdateHomeLocation();
    }

    public void InitializeDraggable(Action<Vector2> dropAction)
    {
        this.dropAction = dropAction;
    }

    public void UpdateHomeLocation()
    {
        homeLocation = transform.localPosition;
    }

    public void SetHomeLocation(Vector3 newLocation)
    {
        homeLocation = newLocation;
    }

    public Vector3 GetHomeLocation()
    {
        return homeLocation;
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        // The offset keeps the grab point under the cursor instead of jumping the element's pivot
        // to it.
        transform.position = Input.mousePosition - offset;
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        // The callback receives the position before the element snaps home; without a callback,
        // the element still returns home.
        dropAction?.Invoke(transform.localPosition);
        transform.localPosition = homeLocation;
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        offset = Input.mousePosition - transform.position;
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // Not Implemented
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        // Not Implemented
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        // Not Implemented
    }
}
