/*
 * A tab header built on NonSelectableButton. It finds its TabManager among its parents and hands
 * clicks to it. Whenever its Active state is applied, it shows its content and outline and hides
 * its underline, or does the reverse.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    public class TabButton : NonSelectableButton
    {
        [SerializeField]
        private Graphic _outline;
        [SerializeField]
        private Graphic _underline;
        [SerializeField]
        private TabContent _tabContent;

        private TabManager _manager;

        public TabContent Content => _tabContent;

        public override void Awake()
        {
            base.Awake();
            _manager = GetComponentInParent<TabManager>();

            // The manager makes this tab active and every other tab inactive.
            Clicked += () => _manager.OnTabButtonClicked(this);
        }

        protected override void SetState()
        {
            base.SetState();
            _tabContent.gameObject.SetActive(Active);
            _outline.gameObject.SetActive(Active);
            _underline.gameObject.SetActive(!Active);
        }
    }
}
