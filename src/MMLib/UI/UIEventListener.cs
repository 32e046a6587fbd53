using UnityEngine;
using UnityEngine.EventSystems;

namespace MMLib.UI
{
    /// <summary>
    /// Forwards the pointer events of its GameObject to delegates, so code without a
    /// MonoBehaviour of its own (the hot-update scripts) can listen to a UI element.
    /// </summary>
    public class UIEventListener : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public delegate void BasePointerDelegate(GameObject go, PointerEventData eventData);

        public BasePointerDelegate onClick;
        public BasePointerDelegate onDown;
        public BasePointerDelegate onUp;
        public BasePointerDelegate onEnter;
        public BasePointerDelegate onExit;

        /// <summary>
        /// The listener already on go, or a new one added to it.
        /// </summary>
        public static UIEventListener Get(GameObject go)
        {
            UIEventListener listener = go.GetComponent<UIEventListener>();
            if (listener == null)
            {
                listener = go.AddComponent<UIEventListener>();
            }
            return listener;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (onClick != null) onClick(gameObject, eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (onDown != null) onDown(gameObject, eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (onUp != null) onUp(gameObject, eventData);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (onEnter != null) onEnter(gameObject, eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (onExit != null) onExit(gameObject, eventData);
        }
    }
}
