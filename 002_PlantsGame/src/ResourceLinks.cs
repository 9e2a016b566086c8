using UnityEngine;

namespace PlantsGame
{
    /// <summary>
    /// Assets the code needs by name, reached through Configs.Resources.
    /// </summary>
    [CreateAssetMenu(menuName = "Ixbelor/Create ResourceLinks", fileName = "ResourceLinks")]
    public class ResourceLinks : ScriptableObject
    {
        public Mesh PropButtonDiceMesh;
        public Mesh PropButtonQuestionMarkMesh;
    }
}
