/*
 * Marks a tab's content root and holds the TabManager that TabManager.Awake gives it.
 */
using UnityEngine;

namespace PlantsGame.UI
{
    public class TabContent : MonoBehaviour
    {
        public TabManager Manager { get; set; }
    }
}
