/*
 * Keeps a group of TabButtons so that after each ShowTab call only the chosen tab is Active. Input
 * registered through ITabbable cycles through the tabs, and button clicks select one directly.
 * When hiding a tab would leave selection inside its content, selection moves to the parent
 * Window.
 */
using MEC;
using Ixbelor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame.UI
{
    public class TabManager : MonoBehaviour, ITabbable
    {
        [SerializeField]
        private List<TabButton> _tabs;
        private List<TabButton> _displayedTabs;
        private Window _windowParent;

        private void Awake()
        {
            _displayedTabs = new();

            if (_tabs.Count > 0)
            {
                // The first listed tab starts shown.
                ShowTab(_tabs[0]);
            }

            foreach (var tab in _tabs)
            {
                tab.Content.Manager = this;
            }

            _windowParent = GetComponentInParent<Window>();
        }

        private void OnEnable()
        {
            Main.InputHandler.RegisterTabbable(this);
        }

        private void OnDisable()
        {
            Main.InputHandler.DeregisterTabbable(this);
        }

        public void SwitchTab(int direction)
        {
            if (_tabs.Count > 0)
            {
                _displayedTabs.Clear();
                // Only tab buttons that are active themselves take part, so hidden tabs are
                // skipped when cycling.
                _displayedTabs.AddRange(_tabs.Where(t => t.gameObject.activeSelf));

                var tabIndex = _displayedTabs.IndexOf(t => t.Active);
                // Adding Count keeps the dividend non-negative, because C# % keeps the sign of the
                // dividend. With 3 tabs, index 0 and direction -1, the result is (0 - 1 + 3) % 3 =
                // 2, wrapping to the last tab.
                tabIndex = (tabIndex + direction + _displayedTabs.Count) % _displayedTabs.Count;
                ShowTab(_displayedTabs[tabIndex]);
            }
        }

        public void ShowTab(TabContent tabContent)
        {
            ShowTab(_tabs.Find(t => t.Content == tabContent));
        }

        public void OnTabButtonClicked(TabButton button)
        {
            ShowTab(button);
        }

        private void ShowTab(TabButton tabButton)
        {
            tabButton.Active = true;

            foreach (var otherTab in _tabs)
            {
                if (otherTab != tabButton)
                {
                    otherTab.Active = false;

                    // If we have an object selected in the deactivated tab, select the window again
                    var selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
                    if (selected != null
                        && otherTab.Content.transform.IsAncestorOf(selected))
                    {
                        // On a gamepad the window picks a new item, so focus stays on something
                        // that can be navigated. Otherwise the window's own object takes
                        // selection.
                        if (Main.InputHandler.UsingGamepad)
                        {
                            _windowParent?.DoInitialSelection();
                        }
                        else
                        {
                            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_windowParent.gameObject);
                        }
                    }
                }
            }
        }

        public void ShowFirstTab()
        {
            ShowTab(_tabs[0]);
        }
    }
}
