/*
 * On Start, it joins the quote-stripped names of the active texture and size toggles as "option
 * size" and opens that sandbox level, then closes the window. If no level matches, it does
 * nothing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.UI {
	public class WindowStartSandbox : MonoBehaviour {
		public ToggleGroup TextureOptionsGroup;
		public ToggleGroup SizeOptionsGroup;
		public Button StartButton;

		private void Awake () {
			StartButton.onClick.AddListener (
				() => {
					// Each group needs an active toggle, because First throws on an empty
					// sequence.
					var option = TextureOptionsGroup.ActiveToggles().First().name.Replace ("\"", "");
					var size = SizeOptionsGroup.ActiveToggles().First().name.Replace ("\"", "");

					var sandboxCh = Configs.Chapters.SandboxChapter;
					if (sandboxCh.TryFindLevelByName ($"{option} {size}", out var levelInfo)) {
						Game.Main.GoToLevel (sandboxCh, levelInfo.Id);
						GetComponent<UIWindow> ().Close ();
					}
				}
			);
		}
	}
}
