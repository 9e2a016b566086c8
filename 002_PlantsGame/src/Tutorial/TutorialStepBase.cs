/*
 * Base for tutorial steps attached to a Level object. It holds the delay, hint text and icon set
 * in the inspector, and leaves the step coroutine Do to subclasses, which Tutorial runs one at a
 * time. HideWhileHoldingItem defaults to false, so hints stay visible while dragging unless a
 * subclass overrides it.
 */
using System.Collections.Generic;
using MEC;
using PlantsGame.Levels;
using UnityEngine.Localization;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame.Tutorial
{
    [RequireComponent(typeof(Level))]
    public abstract class TutorialStepBase : MonoBehaviour, ITutorialStep
    {
        [SerializeField] private float _delay = 5f;
        [SerializeField] private LocalizedString _hintText;
        [SerializeField] private IconSelector _hintIcon;
        protected LocalizedString HintText => _hintText;

        protected float Delay => _delay;
        public virtual bool HideWhileHoldingItem => false;

        public abstract IEnumerator<float> Do(Tutorial tutorial, Game game, Level level);
        public IconSelector HintIcon => _hintIcon;
    }
}
