/*
 * Animates a neon tube's brightness. Each effect marks the tube lit and starts a MEC coroutine
 * that drives Brightness along a NeonConfig curve. The coroutine ends on a final value and turns
 * the tube off if that value is near zero. Brightness scales the tube's emission and its glow
 * child's colour through one shared MaterialPropertyBlock. Lit swaps between the original and off
 * materials and toggles the glow child. Awake calls Init before anything else, and the tube's
 * first child must carry the glow renderer.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using MEC;
using Ixbelor.AssetPipeline;
using UnityEngine;

namespace PlantsGame
{
  public class NeonTube : MonoBehaviour
  {
    [DataLink(SuggestRenaming = false)] public NeonConfig NeonConfig;

    private static readonly int _Color = Shader.PropertyToID("_Color");
    private static readonly int _EmissionColor = Shader.PropertyToID("_EmissionColor");

    private Renderer _renderer;
    private Renderer _glowRenderer;
    private MaterialPropertyBlock _propertyBlock;
    private CoroutineHandle _handle;
    private Material _originalMaterial;
    private Color _originalEmissionColor;
    private Color _originalGlowColor;
    private float _brightness;
    /// <summary>
    /// It starts true so that Awake's Lit = false passes the change check and really swaps in the
    /// off material.
    /// </summary>
    private bool _lit = true;

    public bool Lit
    {
      get => _lit;
      set
      {
        if (_lit != value)
        {
          if (value)
          {
            _renderer.sharedMaterial = _originalMaterial;
            _glowRenderer.gameObject.SetActive(true);
          }
          else
          {
            _renderer.sharedMaterial = NeonConfig.OffMaterial;
            _glowRenderer.gameObject.SetActive(false);
          }

          _lit = value;
        }
      }
    }

    private float Brightness
    {
      [UsedImplicitly] get => _brightness;
      set
      {
        // A brightness within 0.001 of 1 removes the property blocks instead, leaving the
        // materials' own colours.
        if (Math.Abs(value - 1f) > .001f)
        {
          // Cleared first, so the glow colour set for the glow renderer does not reach the tube body.
          _propertyBlock.Clear();
          _propertyBlock.SetColor(_EmissionColor, value * _originalEmissionColor);
          _renderer.SetPropertyBlock(_propertyBlock);

          _propertyBlock.SetColor(_Color, value * _originalGlowColor);
          _glowRenderer.SetPropertyBlock(_propertyBlock);
        }
        else
        {
          _renderer.SetPropertyBlock(null);
          _glowRenderer.SetPropertyBlock(null);
        }

        _brightness = value;
      }
    }

    private void Awake()
    {
      Init();
      Lit = false;
    }

    public void BlinkOn()
    {
      // Each effect skips inactive tubes, leaving them in their current state.
      if (!gameObject.activeInHierarchy) return;

      Lit = true;
      // Overwrite stops any effect still running on _handle, so only one curve drives the tube at
      // a time.
      _handle = Timing.RunCoroutineSingleton(BrightnessCoroutine(NeonConfig.BlinkOnCurve, 1f), _handle,
        SingletonBehavior.Overwrite);
    }

    public void BlinkOff()
    {
      if (!gameObject.activeInHierarchy) return;

      // The off effects still mark the tube lit first, so the fade down is visible before the
      // coroutine turns it off.
      Lit = true;
      _handle = Timing.RunCoroutineSingleton(BrightnessCoroutine(NeonConfig.BlinkOffCurve, 0f), _handle,
        SingletonBehavior.Overwrite);
    }

    public void FadeOn()
    {
      if (!gameObject.activeInHierarchy) return;

      Lit = true;
      _handle = Timing.RunCoroutineSingleton(BrightnessCoroutine(NeonConfig.FadeOnCurve, 1f), _handle,
        SingletonBehavior.Overwrite);
    }

    public void FadeOff()
    {
      if (!gameObject.activeInHierarchy) return;

      Lit = true;
      _handle = Timing.RunCoroutineSingleton(BrightnessCoroutine(NeonConfig.FadeOffCurve, 0f), _handle,
        SingletonBehavior.Overwrite);
    }

    public void Flicker()
    {
      if (!gameObject.activeInHierarchy) return;

      Lit = true;
      _handle = Timing.RunCoroutineSingleton(BrightnessCoroutine(NeonConfig.FlickerCurve, 1f), _handle,
        SingletonBehavior.Overwrite);
    }

    private void Init()
    {
      _propertyBlock = _propertyBlock ?? new MaterialPropertyBlock();
      _renderer = GetComponent<Renderer>();
      _glowRenderer = transform.GetChild(0).GetComponent<Renderer>();
      // The original material is kept on a repeat Init, so a later call does not record the off
      // material as the original.
      _originalMaterial = _originalMaterial ? _originalMaterial : _renderer.sharedMaterial;
      _originalEmissionColor = _renderer.sharedMaterial.GetColor(_EmissionColor);
      _originalGlowColor = _glowRenderer.sharedMaterial.GetColor(_Color);
    }

    private IEnumerator<float> BrightnessCoroutine(AnimationCurve curve, float finalValue)
    {
      // Duration is the time of the curve's last key; keys at 0, 0.2 and 0.5 give half a second.
      var duration = curve.keys[curve.length - 1].time;
      for (var t = 0f; t < duration; t += Time.deltaTime)
      {
        Brightness = curve.Evaluate(t);
        yield return Timing.WaitForOneFrame;
      }

      // One more frame passes after the curve before the final value is applied.
      yield return Timing.WaitForOneFrame;
      Brightness = finalValue;

      // Final values at or below 0.1 turn the tube unlit; BlinkOff and FadeOff pass 0.
      if (finalValue <= 0.1)
        Lit = false;
    }
  }
}
