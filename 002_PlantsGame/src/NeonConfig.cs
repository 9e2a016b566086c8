/*
 * Asset holding the brightness curve for each neon tube animation, plus the material swapped in
 * while a tube is unlit.
 */
using UnityEngine;

namespace PlantsGame
{
  public class NeonConfig : ScriptableObject
  {
    public AnimationCurve BlinkOnCurve;
    public AnimationCurve BlinkOffCurve;
    public AnimationCurve FadeOnCurve;
    public AnimationCurve FadeOffCurve;
    public AnimationCurve FlickerCurve;
    public Material OffMaterial;
  }
}
