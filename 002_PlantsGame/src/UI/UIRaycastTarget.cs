using UnityEngine.UI;

namespace PlantsGame.UI
{
    // The Graphic has raycastTarget ticked but doesn't actually render
    public class UIRaycastTarget : Graphic
    {
        /// <summary>
        /// With no material or mesh updates it draws nothing but still takes raycasts.
        /// </summary>
        public override void SetMaterialDirty()
        {
        }

        public override void SetVerticesDirty()
        {
        }
    }
}
