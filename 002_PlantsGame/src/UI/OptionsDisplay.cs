/*
 * Base for a UI element that shows one option value. Subclasses implement SetUp and Bind, which
 * run whenever a non-null setting is present, either from serialized data in Awake or later
 * through the Setting setter. While enabled, the element follows the setting's localized
 * Description and writes each new string to the label.
 */
using PlantsGame.PlayerOptions;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

namespace PlantsGame.UI
{
	public abstract class OptionsDisplay<T> : MonoBehaviour where T : OptionValue
	{
		[SerializeField]
		[HideInInspector]
		private T _setting;

		[SerializeField]
		private TMP_Text _label;

		protected abstract void SetUp();
		protected abstract void Bind();

		public T Setting
		{
			get => _setting;
			set
			{
				_setting = value;

				// Assigning null clears the setting without calling SetUp or Bind.
				if (_setting != null)
				{
					SetUp();
					Bind();
				}
			}
		}

		public void Awake()
		{
			// A component made from code gets its setting after Awake, through the setter.
			if (_setting != null)
			{
				SetUp();
				Bind();
			}
		}

		protected virtual void OnEnable()
		{
			if (Setting?.Description != null)
			{
				Setting.Description.StringChanged += UpdateDescription;
			}
		}

		protected virtual void OnDisable()
		{
			if (Setting?.Description != null)
			{
				Setting.Description.StringChanged -= UpdateDescription;
			}
		}

		void UpdateDescription(string value)
		{
			if (_label != null)
			{
				_label.text = value;
			}
		}
	}
}
