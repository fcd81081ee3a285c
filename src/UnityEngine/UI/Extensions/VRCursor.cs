/*
 * Moves this object with the mouse, scaled by xSens and ySens and offset one unit down, and
 * publishes its position to VRInputModule. Trigger entry, trigger exit and left clicks on the
 * touched collider are forwarded as pointer enter, exit and submit.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Extensions/VR Cursor")]
    public class VRCursor : MonoBehaviour
    {
        public float xSens;
        public float ySens;
        Collider currentCollider;

        void Update()
        {
            transform.position = new Vector3(Input.mousePosition.x * xSens, Input.mousePosition.y * ySens - 1, transform.position.z);
            VRInputModule.cursorPosition = transform.position;

            if (Input.GetMouseButtonDown(0) && currentCollider)
            {
                VRInputModule.PointerSubmit(currentCollider.gameObject);
            }
        }

        void OnTriggerEnter(Collider other)
        {
            VRInputModule.PointerEnter(other.gameObject);
            currentCollider = other;

        }

        void OnTriggerExit(Collider other)
        {
            VRInputModule.PointerExit(other.gameObject);
            // Any exit clears the tracked collider, even if another one is still overlapping.
            currentCollider = null;
        }

    }
}
