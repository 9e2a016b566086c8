/*
 * Shows up to twelve newly unlocked sandbox props as pooled, non-interactive, spinning buttons.
 * Add takes a button from the pool and parents it under the grid. Close hides the window and
 * returns every button to the pool, so each opening lists only the props added since the last
 * close.
 */
using System.Collections.Generic;
using MEC;
using PlantsGame.Sandbox;
using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.UI
{
	public class WindowUnlockedProps : MonoBehaviour
	{
		public Window Window { get; private set; }
		
		public Transform PropButtonsParent;

		public Button ContinueButton;
		public Button GoToSandboxButton;
	
		private void Awake()
		{
			Window = GetComponent<Window>();
			
			// Buttons already present under the parent at startup are returned to the pool.
			foreach (PropButton b in PropButtonsParent.GetComponentsInChildren<PropButton>())
				Pools.PropButton.Release(b);

			GoToSandboxButton.onClick.AddListener(() =>
			{
				Close();
				Main.Game.GoToSandbox(false);
			});

			ContinueButton.onClick.AddListener(Close);
		}

		private readonly List<PropButton> _buttons = new List<PropButton>();

		public bool HasUnlockedProps => _buttons.Count > 0;

		private void Update()
		{
			// 30 degrees per second of game time, with the same angle applied to every button.
			float spinAngle = Time.time * 30f;
			
			foreach (PropButton b in _buttons)
				b.Spin(spinAngle);
		}

		public void Add(SandboxProp item)
		{
			if (_buttons.Count >= 12)
				return;
			
			PropButton button = Pools.PropButton.Get();
			_buttons.Add(button);
			button.transform.SetParent(PropButtonsParent, false);
			button.transform.localScale = Vector3.one;
			button.SetItem(item, false);
			button.Interactable = false;
			button.IsNew = false;
		}

		public void Open()
		{
			Window.Open();
			// Mesh positions are refreshed 0.1 seconds after opening, not in the same frame.
			Timing.CallDelayed(0.1f, () =>
			{
				foreach (PropButton b in _buttons)
					b.RefreshMeshPositioning();
			});
		}

		public void Close()
		{
			Window.Close();
			
			foreach (PropButton b in _buttons)
			{
				b.transform.SetParent(null, false);
				Pools.PropButton.Release(b);
			}
				
			_buttons.Clear();
		}
	}
}
