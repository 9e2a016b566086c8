using System;
using System.Collections;
using UnityEngine;

namespace PlantsGame
{
	/// <summary>
	/// A utility struct for easily tweening a float property, e.g. the `.Visible`
	/// </summary>
	public struct PropertyTweener
	{
		/// <summary>
		/// Because this is a struct, copies share nothing. Store it in a field and call To on that
		/// field, or the coroutine handle will be tracked on a copy.
		/// </summary>
		private readonly MonoBehaviour _owner;
		private readonly Func<float> _getter;
		private readonly Action<float> _setter;
		private Coroutine _coroutine;
		private float _time;
		private float _duration;
		private float _start;
		private float _end;
		private Func<float, float> _easing;

		public PropertyTweener(
			MonoBehaviour owner,
			Func<float> getter,
			Action<float> setter)
		{
			_owner = owner;
			_getter = getter;
			_setter = setter;
			// The default easing is linear.
			_easing = f => f;
			_coroutine = null; _time = _duration = _start = _end = 0f;
		}

		/// <summary>
		/// Set a custom easing function for this tween
		/// </summary>
		public void To(float target, float duration, Func<float, float> easing)
		{
			_easing = easing;
			To(target, duration);
		}

		/// <summary>
		/// Start tweening to another value.
		/// </summary>
		public void To(float target, float duration = 0f)
		{
			// A zero or negative duration stops a running tween and sets the value immediately.
			if (duration <= 0f)
			{
				if (_coroutine != null) _owner.StopCoroutine(_coroutine);
				_setter(target);
				return;
			}

			_time = 0f;
			_duration = duration;
			// The tween starts from the current value, not from the previous target, so it can be
			// retargeted smoothly mid-tween.
			_start = _getter();
			_end = target;
			if (_coroutine != null) _owner.StopCoroutine(_coroutine);
			_coroutine = _owner.StartCoroutine(UpdateCoroutine());
		}

		private IEnumerator UpdateCoroutine()
		{
			while (_time < _duration)
			{
				Update();
				yield return null;
			}
			_coroutine = null;
		}

		private void Update()
		{
			_time += Time.deltaTime;
			// The time fraction is clamped so the last frame lands exactly on the end value. The
			// easing output itself is not clamped, so overshooting easings work.
			var f01 = Mathf.Min(1, _time / _duration);
			var f = Mathf.LerpUnclamped(_start, _end, _easing(f01));
			_setter(f);
		}
	}
}
