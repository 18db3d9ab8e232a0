// Stand-in for the Unity engine (not Unity): the UI event system and raycaster, with only the
// members the game's scripts call.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => EngineHost.All<EventSystem>().FirstOrDefault();
    }

    public class PointerEventData
    {
        public Vector2 position;

        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>depth: the element's draw order; the one drawn last, on top, has the highest.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject;
        public int depth;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class GraphicRaycaster : MonoBehaviour
    {
        /// <summary>
        /// Every object below this one whose RectTransform's screen rectangle (its position plus its
        /// scaled rect) holds the pointer. Elements are drawn in the order they were made.
        /// </summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            int depth = 0;
            foreach (RectTransform element in EngineHost.All<RectTransform>())
            {
                depth++;
                float left = element.position.x + element.rect.x * element.lossyScale.x;
                float bottom = element.position.y + element.rect.y * element.lossyScale.y;
                bool holdsPointer = eventData.position.x >= left && eventData.position.x < left + element.rect.width * element.lossyScale.x
                    && eventData.position.y >= bottom && eventData.position.y < bottom + element.rect.height * element.lossyScale.y;
                if (holdsPointer && IsBelow(element.gameObject))
                {
                    resultAppendList.Add(new RaycastResult { gameObject = element.gameObject, depth = depth });
                }
            }
        }

        private bool IsBelow(GameObject element)
        {
            for (GameObject ancestor = element.parent; ancestor != null; ancestor = ancestor.parent)
            {
                if (ancestor == gameObject)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
