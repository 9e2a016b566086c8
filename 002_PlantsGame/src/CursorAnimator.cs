/*
 * Applies the custom cursor texture, with its hotspot five pixels right of the top-left corner,
 * whenever the component is enabled.
 */
using UnityEngine;

namespace PlantsGame
{
    public class CursorAnimator : MonoBehaviour
    {
        public Texture2D CursorTexture;

        void OnEnable()
        {
            Cursor.SetCursor(CursorTexture, new Vector2(5, 0), CursorMode.Auto);
        }
    }
}
