/*
 * Animates a seed card between offscreen, a hand pose, the incubator and a reveal spot, running
 * one DOTween sequence at a time. Pointer enter, exit and click are forwarded to the owning
 * InfoCardScreen, and the outline shows while the card is hovered or selected. RevealProgress maps
 * one value onto the cover, the seed highlight, the background alpha and the seed depth.
 * RevealCoroutine ramps that value after a series of pulses. Material edits go to instances in
 * play mode and to shared materials in the editor, so the styling also shows outside play mode.
 */
using System.Collections.Generic;
using Configs;
using DG.Tweening;
using FMODUnity;
using MEC;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace PlantsGame
{
    public class InfoCard : MonoBehaviour, IPointerEnterHandler,
        IPointerExitHandler, IPointerClickHandler
    {
        private static readonly int _BaseMap = Shader.PropertyToID("_BaseMap");
        private static readonly int _Color = Shader.PropertyToID("_Color");

        private static readonly int _GlossTopColor =
            Shader.PropertyToID("_GlossTopColor");

        private static readonly int _Progress =
            Shader.PropertyToID("_Progress");

        private static readonly int _GlossBottomColor =
            Shader.PropertyToID("_GlossBottomColor");

        private static readonly int _HighlightColor =
            Shader.PropertyToID("_HighlightColor");

        private static readonly int _BaseColor = Shader.PropertyToID("_BaseColor");

        private static readonly int _StencilId =
            Shader.PropertyToID("_StencilId");

        public enum CardState
        {
            Offscreen,
            InFan,
            InIncubator,
            Revealing
        }

        [FormerlySerializedAs("Seed")]
        public Renderer SeedMesh;

        public Renderer Cover, Trim, Glow;
        public Renderer Outside, Inside, Window, WindowGloss;
        public PulseRenderer Pulse;
        public Texture2D Texture;
        [ColorUsage(false)] public Color TrimColor;
        [ColorUsage(false)] public Color FrameColor;
        [ColorUsage(false)] public Color GlossTopColor;
        [ColorUsage(false)] public Color GlossBottomColor;
        [ColorUsage(false)] public Color SeedGlowColor;
        private float _revealProgress;
        private int _stencilId;


        public InfoCardScreen CardScreen { get; set; }

        public int StencilId
        {
            get => _stencilId;
            set
            {
                // Writes the stencil reference into both the Inside and Window materials each time
                // it is set.
                _stencilId = value;
                GetMaterial(Inside).SetInt(_StencilId, value);
                GetMaterial(Window).SetInt(_StencilId, value);
            }
        }

        public Seed SeedPrefab { get; set; }

        private bool _isInsideCardScreen;

        public float RevealProgress
        {
            get => _revealProgress;
            set
            {
                _revealProgress = value;

                // The cover reaches full progress at 0.9. At 0.45 the cover is at 0.5, the seed
                // highlight is still 1, the background alpha is about 0.083 and the seed z is
                // -0.1375. At 1 the highlight is 0, the background is opaque and z is 0.
                float progress = Mathf.InverseLerp(0f, 0.9f, value);
                GetMaterial(Cover).SetFloat(_Progress, progress);

                // Brightness falls from 1 at progress 0.45 to 0 at progress 1, and InverseLerp
                // clamps values outside that range.
                float seedBrightness = Mathf.InverseLerp(1f, 0.45f, value);
                GetMaterial(SeedMesh).SetColor(
                    _HighlightColor,
                    new Color(seedBrightness, seedBrightness, seedBrightness,
                        seedBrightness));

                float backgroundVisibility = Mathf.InverseLerp(0.4f, 1f, value);
                GetMaterial(Outside).SetColor(_BaseColor,
                    new Color(1, 1, 1, backgroundVisibility));

                var pos = SeedMesh.transform.localPosition;
                pos.z = (1f - value) * -0.25f;
                SeedMesh.transform.localPosition = pos;
            }
        }

        private bool _hoverOutline;
        private bool _selectionOutline;

        public bool SelectionOutline
        {
            private get => _selectionOutline;
            set
            {
                _selectionOutline = value;
                // The pulse outline is on when the card is hovered or selected, so each setter
                // combines its flag with the other one; the glow follows selection only.
                Pulse.Outline = value || HoverOutline;
                Glow.enabled = value;
            }
        }

        private bool HoverOutline
        {
            get => _hoverOutline;
            set
            {
                _hoverOutline = value;
                Pulse.Outline = value || SelectionOutline;
            }
        }

        public float HandArcPosition { get; set; }
        public Vector3 HandPosition { get; set; }
        public Vector3 HandRotation { get; set; }

        private Sequence _tween;

        private void Start()
        {
            // Styles the materials once and keeps the glow off until the card is selected.
            ApplyStyle();
            Glow.enabled = false;
        }

        private void Update()
        {
            // Combines a tilted spin with a second spin, so the seed keeps tumbling.
            SeedMesh.transform.localRotation =
                Quaternion.Euler(30f, Time.time * 36f, 0f)
                * Quaternion.Euler(0f, Time.time * 60f, 0f);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            CardScreen.OnCardClicked(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            HoverOutline = true;
            CardScreen.OnCardPointerEnter(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HoverOutline = false;
            CardScreen.OnCardPointerExit(this);
        }

        public void MoveToHandPosition()
        {
            // Returns the card to its stored hand pose in 0.2 s and replaces any running
            // animation.
            ResetTween();
            _tween.Append(
                transform.DOLocalMove(HandPosition, 0.2f)
                    .SetEase(Ease.InOutQuart));
            _tween.Join(
                transform.DOLocalRotate(HandRotation, 0.2f)
                    .SetEase(Ease.InOutQuart));
        }

        public void MoveToIncubator(Incubator incubator)
        {
            // SetParent keeps the world position, so the path runs from where the card was to 3
            // units above the slot and then down into it.
            transform.SetParent(incubator.CardLocation);

            var path = new[]
            {
                new Vector3(0f, 3f, 0f),
                Vector3.zero
            };

            _tween.Kill();
            _tween = DOTween.Sequence();
            _tween.Append(
                transform.DOLocalPath(path, 0.85f, PathType.Linear, pathMode: PathMode.Full3D)
                    .SetEase(Ease.InOutQuad)
            );
            _tween.Join(transform.DOLocalRotate(Vector3.zero, 0.5f));
            // Scale returns to one starting 0.35 s in, while the path takes 0.85 s and the
            // rotation takes 0.5 s.
            _tween.Insert(0.35f,
                transform.DOScale(Vector3.one, 0.5f));
        }

        public void MoveFromIncubator()
        {
            var cardTransform = transform;
            // Under the card screen again, the card first lifts by one unit from its current local
            // position and then travels to its hand position; rotation and scale start 0.3 s in.
            cardTransform.SetParent(CardScreen.transform);
            var cardPosition = cardTransform.localPosition;
            var path = new[]
            {
                cardPosition + new Vector3(0f, 1f, 0f),
                HandPosition,
            };
            ResetTween();
            _tween.Append(
                transform.DOLocalPath(path, 0.85f, PathType.Linear, pathMode: PathMode.Full3D)
                    .SetEase(Ease.InOutQuart)
            );
            _tween.Insert(0.3f,
                transform.DOLocalRotate(HandRotation, 0.5f));
            _tween.Insert(0.3f,
                transform.DOScale(Vector3.one, 0.5f));
        }

        public void MoveOnscreen()
        {
            gameObject.SetActive(true);
            ResetTween();
            // Snaps the card to the offscreen point, then sends it through the shared waypoint to
            // the hand in 1 s; the fly-in sound plays 0.4 s in.
            transform.localPosition = CardScreen.CardOffscreenPosition;

            var path = new[]
            {
                CardScreen.HandAnimationWaypointPosition,
                HandPosition
            };

            _tween.Append(
                transform.DOLocalPath(path, 1f, PathType.Linear, pathMode: PathMode.Full3D)
                    .SetEase(Ease.InOutQuart)
            );

            _tween.Join(
                transform.DOLocalRotate(HandRotation, 0.4f)
                    .SetEase(Ease.InOutQuart));

            _tween.InsertCallback(0.4f, () => { RuntimeManager.PlayOneShot(Sound.CardFlyIn); });
        }

        public void MoveOffscreen()
        {
            RuntimeManager.PlayOneShot(Sound.CardFlyOut);
            ResetTween();
            // Takes the reverse route and turns the card to 180° about Y from 0.4 s; the object
            // stays active.
            var path = new[]
            {
                CardScreen.HandAnimationWaypointPosition,
                CardScreen.CardOffscreenPosition,
            };

            _tween.Append(
                transform.DOLocalPath(path, 1f, PathType.Linear, pathMode: PathMode.Full3D)
            );

            _tween.Insert(0.4f,
                transform.DOLocalRotate(new Vector3(0, 180f, 0f),
                    0.2f));
        }

        public void MoveAndReveal()
        {
            // Places the card turned 180° at the offscreen point and slides it to the reveal
            // position over 1.5 s; the reveal effects start after a 1 s delay.
            gameObject.SetActive(true);
            transform.SetParent(CardScreen.transform);
            transform.localPosition = CardScreen.CardOffscreenPosition;
            transform.localRotation = Quaternion.Euler(0, 180f, 0f);
            transform.localScale = Vector3.one;
            ResetTween();
            _tween.Append(
                transform.DOLocalMove(CardScreen.RevealingCardPosition, 1.5f)
                    .SetEase(Ease.OutQuart)
            );

            RuntimeManager.PlayOneShot(Sound.CardFlyIn);

            RevealFX(1f);
        }

        public void RevealFX(float delay = 0f)
        {
            // Outside play mode the coroutine runs in the editor update segment, so the reveal can
            // play in the editor.
            if (Application.isPlaying)
                Timing.RunCoroutine(RevealCoroutine(delay));
            else
                Timing.RunCoroutine(RevealCoroutine(delay),
                    Segment.EditorUpdate);
        }

        private void ResetTween()
        {
            // Kills any running sequence and starts an empty one; the completion callback clears
            // the field once the sequence finishes.
            _tween?.Kill();
            _tween = DOTween.Sequence();
            _tween.OnComplete(() => _tween = null);
        }

        private void ApplyStyle()
        {
            // The frame is this object's own renderer. Inside, outside and frame share Texture,
            // and the gloss colours go to the window gloss and the frame.
            var frame = GetComponent<Renderer>();
            ApplyTexture(Inside);
            ApplyTexture(Outside);
            ApplyTexture(frame);
            ApplyGlossColors(WindowGloss);
            ApplyGlossColors(frame);
            GetMaterial(Trim).SetColor(_Color, TrimColor);
            GetMaterial(frame).SetColor(_Color, FrameColor);
            GetMaterial(Glow).SetColor(_Color, SeedGlowColor);
        }

        private void ApplyTexture(Renderer rnd)
        {
            GetMaterial(rnd).SetTexture(_BaseMap, Texture);
        }

        private void ApplyGlossColors(Renderer rnd)
        {
            var mat = GetMaterial(rnd);
            mat.SetColor(_GlossTopColor, GlossTopColor);
            mat.SetColor(_GlossBottomColor, GlossBottomColor);
        }

        private static Material GetMaterial(Renderer rnd)
        {
            // In play mode rnd.material gives this renderer its own copy; in the editor the shared
            // material itself is edited, which changes the asset.
            return Application.isPlaying ? rnd.material : rnd.sharedMaterial;
        }


        private IEnumerator<float> RevealCoroutine(float delay)
        {
            // Resets the reveal and waits out the delay. It then waits for two pulses with the
            // reveal sound between them and schedules a third pulse 0.15 s later without waiting.
            // Finally it ramps progress over 0.95 s.
            RevealProgress = 0f;
            yield return Timing.WaitForSeconds(delay);

            yield return Timing.WaitUntilDone(Pulse.Pulse(0.4f, false));
            RuntimeManager.PlayOneShot(Sound.CardReveal);

            yield return Timing.WaitUntilDone(Pulse.Pulse(0.3f, false));
            Timing.CallDelayed(0.15f, () => Pulse.Pulse(0.4f, false));

            for (float t = 0f; t < 0.95f; t += Time.deltaTime)
            {
                RevealProgress = t / 0.95f;
                yield return Timing.WaitForOneFrame;
            }

            // The loop stops before t reaches 0.95, so the final value is set here.
            RevealProgress = 1f;
        }
    }
}
