// Stand-in for VRInputModule of the UI extensions library: it keeps the VR cursor's position and
// sends pointer enter, exit and submit to the handlers of the object the cursor is on.
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public static class VRInputModule
    {
        public static Vector3 cursorPosition;

        public static void PointerEnter(GameObject obj)
        {
            ExecuteEvents.Execute<IPointerEnterHandler>(obj, h => h.OnPointerEnter(new PointerEventData { position = cursorPosition }));
        }

        public static void PointerExit(GameObject obj)
        {
            ExecuteEvents.Execute<IPointerExitHandler>(obj, h => h.OnPointerExit(new PointerEventData { position = cursorPosition }));
        }

        public static void PointerSubmit(GameObject obj)
        {
            ExecuteEvents.Execute<ISubmitHandler>(obj, h => h.OnSubmit(new BaseEventData()));
        }
    }
}
