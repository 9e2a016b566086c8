/*
 * Drives one level in the scene: its ordered stages and their rise animation and lighting, the
 * containers that form the playable area, and counts of placed plants and blocks. A state of
 * Hidden, OverworldPreview or Playing decides what Hide, ShowOverworldPreview, BeginPlay and Load
 * do. Load, Hide and ShowOverworldPreview reset the stages through GoToStage, as does BeginPlay
 * when the level is hidden; that reset also cleans every container and zeroes the counts. Bounds
 * changes in playable containers recompute combined bounds, which feed the build-height stat, the
 * bird attraction point and the sandbox camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PlantsGame.Achievements;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using FMOD.Studio;
using FMODUnity;
using MEC;
using Ixbelor.AssetPipeline;
using Ixbelor.Utils;
using PlantsGame.Blocks;
using PlantsGame.Lighting;
using PlantsGame.Levels;
using PlantsGame.UI;
using PlantsGame.Plants;
using PlantsGame.Saving;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

namespace PlantsGame.Levels {
    [SelectionBase]
    public class Level : MonoBehaviour, ILevelData {
        /// <summary>
        /// Matches a digits-dash-digits part of the object name. Title turns "3-2 Tall Tower" into
        /// "Tall Tower" after trimming.
        /// </summary>
        private static readonly Regex StripNumbersFromTitle = new(@"(\d+-\d+)");

        [SerializeField]
        private List<LevelPointer> _connectsTo;

        public List<LevelStage> Stages;
        [SerializeField]
        private string _id;
        [FormerlySerializedAs("_info2")]
        [SerializeField]
        private LevelInfo _info;

        private List<LevelContainer> _allLevelContainers;
        private List<LevelContainer> _playableArea;
        /// <summary>
        /// Keyed by database id. GoToStage creates or clears it, so the counts restart on every
        /// stage reset.
        /// </summary>
        private Dictionary<uint, int> _plantAndBlockCount; // plant/blocks placed Stats
        private Bounds _playableAreaBounds;

        private const float CloudVisibilityDepth = 4f;

        public IReadOnlyList<LevelContainer> PlayableArea => _playableArea;
        public Bounds PlayableAreaBounds => _playableAreaBounds;
        public string LevelId => _id;
        /// <summary>
        /// -1 means no stage is current, and then Stage is null.
        /// </summary>
        public int StageIndex { get; private set; } = -1;
        public LevelStage Stage { get; private set; }

        IReadOnlyCollection<ILevelContainerData> ILevelData.ContainerContents => _allLevelContainers;

        public bool BeforeFirstStage => StageIndex == -1;
        public bool AtFirstStage => StageIndex == 0;
        /// <summary>
        /// Uses &gt;= so it also holds after NextStage has stepped past the final stage.
        /// </summary>
        public bool AtLastStage => StageIndex >= Stages.Count - 1;
        public bool HasFocus => Stage != null;
        public bool InAnimation { get; private set; }

        public string Title => StripNumbersFromTitle.Replace(name, "").Trim();

        public IReadOnlyList<LevelPointer> ConnectsTo => _connectsTo;

        private LevelState _state;
        private bool _didManualCameraFocus;

        public IReadOnlyDictionary<uint, int> PlantAndBlockCounts => _plantAndBlockCount;

        public LevelInfo Info { get => _info; set => _info = value; }

        /// <summary>
        /// The container list doubles as the initialized flag, which keeps the event subscriptions
        /// below from being added twice.
        /// </summary>
        private bool Initialized => _allLevelContainers != null;

        private void Awake() {
            Initialize();
        }

        private void Initialize() {
            // The reason this is not in Awake() is because some levels need to be initialized in the level editor.
            if (!Initialized) {
                _allLevelContainers = new(1);
                // This List overload fills the given list, and it skips inactive children.
                GetComponentsInChildren(_allLevelContainers);
                UnparentCameraAnchors();

                foreach (LevelContainer container in _allLevelContainers) {
                    container.PlantAdded += HandleObjectAdded;
                    container.BlockAdded += HandleObjectAdded;
                    
                    container.PlantRemoved += HandleObjectRemoved;
                    container.BlockRemoved += HandleObjectRemoved;
                }
            }
        }

        private void HandleObjectAdded(IHasDatabaseId plantOrBlock) {
            // An id seen for the first time starts at 1, and each later add raises it: 1, then 2,
            // then 3.
            if (_plantAndBlockCount.TryGetValue(plantOrBlock.DatabaseId, out int count)) {
                _plantAndBlockCount[plantOrBlock.DatabaseId] = count + 1;
            } else {
                _plantAndBlockCount[plantOrBlock.DatabaseId] = 1;
            }

            Stats.Increment(Stat.PlantOrBlockCount);
        }

        private void HandleObjectRemoved(IHasDatabaseId plantOrBlock) {
            // The indexer throws if this id was never counted since the last GoToStage.
            _plantAndBlockCount[plantOrBlock.DatabaseId]--;
            Stats.Decrement(Stat.PlantOrBlockCount);
        }

        public LevelPointer GetPointer() {
            return new(LevelId);
        }

        /// <summary>
        /// Restores saved data. It jumps straight to the saved stage and snaps that stage fully
        /// risen with no tween, then fills the containers.
        /// </summary>
        public void Load(ILevelData levelData) {
            gameObject.SetActive(true);
            GoToStage(levelData.StageIndex);
            Stage.AnimProgress = 1f;

            var contents = levelData.ContainerContents;

            // With one container on each side, the ids are not compared, so the saved data loads
            // into the only container whatever its id.
            if (_allLevelContainers.Count == 1 && contents.Count == 1) {
                _allLevelContainers[0].Load(contents.First());
            } else {
                foreach (var containerData in contents) {
                    var levelContainer =
                        _allLevelContainers.FirstOrDefault(l => l.ContainerId == containerData.ContainerId);

                    if (levelContainer) {
                        levelContainer.Load(containerData);
                    } else {
                        Debug.LogError("Loading failed. Did not find LevelContainer " + containerData.ContainerId);
                    }
                }
            }

            _state = LevelState.Playing;
        }

        public void DoUpdate() {
            foreach (var container in _playableArea) {
                container.DoUpdate();
            }
        }

        public bool GetPlayableAreaHasMustCollectSeeds() {
            if (_playableArea != null) {
                return _playableArea.Any(l => l.HasSeedsThatMustBeCollected);
            }

            return false;
        }

        public int NumFruitsInPlayableArea() {
            return _playableArea?.Sum(l => l.GetNumFruits()) ?? 0;
        }

        public void FocusCameraAnchorOnSelectedBlock() {
            if (Main.InputHandler.ActiveItem is Block block && block.Selected) {
                Stage.CameraAnchor.MoveTo(block.BoundingBox.bounds.center);
                _didManualCameraFocus = true;
            }
        }

        public int GetTotalBranchesInPlayableArea() {
            if (_playableArea == null) {
                return 0;
            }

            var count = 0;

            foreach (LevelContainer container in _playableArea) {
                count += container.GetTotalPlantBranches();
            }

            return count;
        }

        private void HandleContainerBoundsChanged() {
            if (_playableArea != null && _playableArea.Count > 0) {
                // Starts from the first container's bounds, not from a default Bounds, so that the
                // origin is not pulled into the union.
                _playableAreaBounds = _playableArea[0].GetWorldBounds();

                for (var i = 1; i < _playableArea.Count; i++) {
                    LevelContainer container = _playableArea[i];
                    _playableAreaBounds.Encapsulate(container.GetWorldBounds());
                }
            }

            // When the playable area is null or empty, the last computed bounds are used again.
            Stats.Set(Stat.BuildHeight, Mathf.RoundToInt(_playableAreaBounds.max.y));
            // Raised by half the extents, which is a quarter of the full height. For bounds from y
            // 0 to 8, the point sits at y 6.
            Main.Birds.AttractionPoint = _playableAreaBounds.center +
                                         new Vector3(0f, 0.5f * _playableAreaBounds.extents.y, 0f);

            // Auto-focus stops for this session once FocusCameraAnchorOnSelectedBlock has moved
            // the anchor. BeginPlay resets that.
            if (Info.Chapter.IsSandbox && PlayerOptions.Option.AutoFocusSandboxCamera.Value &&
                !_didManualCameraFocus) {
                Stage.CameraAnchor.MoveTo(_playableAreaBounds.center);
            }
        }

        public float GetObjectCount(uint countObjectId) {
            // A missing id leaves count at 0. The integer count is returned as a float.
            _plantAndBlockCount.TryGetValue(countObjectId, out int count);

            return count;
        }

        public void Hide(bool instant = false) {
            // Called here as well so that Hide also works when Awake has not run.
            Initialize();

            if (_state != LevelState.Hidden) {
                if (instant) {
                    // A running stage tween would go on writing to the stage that is cleared here.
                    DOTween.Kill(this);
                    gameObject.SetActive(false);
                    GoToStage(-1);
                } else {
                    // In the animated path, deactivation and the stage reset wait for the tween,
                    // but the playable area is cleared straight away.
                    AnimateStage(0f, 0.7f, () => {
                        gameObject.SetActive(false);
                        GoToStage(-1);
                    });
                }

                ClearPlayableArea();
                _state = LevelState.Hidden;
            }
        }

        public void ShowOverworldPreview() {
            if (_state != LevelState.OverworldPreview) {
                // The reset lowers every stage. NextStage then makes stage 0 current, still at
                // progress 0, before it is tweened up or snapped.
                GoToStage(-1);
                NextStage();

                if (_state == LevelState.Hidden) {
                    gameObject.SetActive(true);
                    AnimateStage(1f, 1f);
                } else if (_state == LevelState.Playing) {
                    Stage.AnimProgress = 1f;
                    ClearPlayableArea();
                }

                _state = LevelState.OverworldPreview;
            }
        }

        public void BeginPlay() {
            // Only a hidden level resets to stage 0. Coming from the overworld preview, it keeps
            // its current stage and progress.
            if (_state == LevelState.Hidden) {
                gameObject.SetActive(true);
                GoToStage(-1);
                NextStage();
            }

            _didManualCameraFocus = false;
            _state = LevelState.Playing;
        }

        public void ApplyVisualSettingsDefaultDuration() {
            ApplyVisualSettings(
                Stage.FastLightingTransition
                    ? Configs.Game.LevelTransitionDuration
                    : Configs.Game.DefaultLightingTransitionDuration);
        }

        public void ApplyVisualSettings(float duration) {
            // A stage without its own lighting falls back to the first stage's preset.
            var preset = Stage.Lighting == null
                ? Stages[0].Lighting
                : Stage.Lighting;

            // A duration of exactly zero switches at once instead of fading.
            if (duration == 0f) {
                Main.LightingSystem.SetTo(preset);
            } else {
                Main.LightingSystem.FadeTo(preset, duration);
            }

            Main.Birds.TargetBirdAmount = Stage.BirdCount;
        }

        /// <summary>
        /// Sets the playable area by setting the appropriate values of the list of level containers in this level.
        /// </summary>
        public void SetPlayableArea() {
            // Needs a current Stage. Stage is null before the first stage and after the last one.
            var levelContainers = Stage.PlayableArea;

            _playableArea ??= new();

            // The first callback unsubscribes a container and clears its flag. The second
            // subscribes and sets the flag. Together they mean bounds events come only from
            // containers marked as playable.
            _playableArea.ReplaceContents(levelContainers, 
                removed => {
                    removed.BoundsChanged -= HandleContainerBoundsChanged;
                    removed.InPlayableArea = false;
                }, 
                added => {
                    added.BoundsChanged += HandleContainerBoundsChanged;
                    added.InPlayableArea = true;
                }
            );

            // Recomputes right away, so the bounds and everything fed from them match the new area
            // before any container reports a change.
            HandleContainerBoundsChanged();
        }

        private void ClearPlayableArea() {
            if (_playableArea != null) {
                foreach (LevelContainer container in _playableArea) {
                    container.InPlayableArea = false;
                    container.BoundsChanged -= HandleContainerBoundsChanged;
                }
                
                // Set to null rather than emptied. Queries like NumFruitsInPlayableArea then
                // return their defaults, and SetPlayableArea creates a new list.
                _playableArea = null;
            }
        }

        private void UnparentCameraAnchors() {
            // Each stage is set to full rise while its anchor is reparented to the level, then
            // lowered again. SetParent keeps the world position by default, so each anchor keeps
            // the position it has in that raised pose.
            for (var stageIndex = Stages.Count - 1; stageIndex >= 0; stageIndex--) {
                var stage = Stages[stageIndex];
                stage.AnimProgress = 1f;
                stage.CameraAnchor?.transform.SetParent(transform);
                stage.AnimProgress = 0f;
            }
        }

        public void DoStageAnimation() {
            InAnimation = true;
            float riseDuration = Configs.Game.LevelTransitionDuration;

            // The first stage uses a separate rise sound. Only later stages get a stop followed by
            // the completion one-shot, timed 0.1 s before the rise ends; the first-stage sound is
            // released at once, so it finishes by itself and is then freed.
            if (FMODUtils.TryCreateInstance(
                    StageIndex >= 1
                        ? Configs.Sound.LevelAdditionalStageRises
                        : Configs.Sound.LevelFirstStageRises, out var riseSound)) {
                RuntimeManager.AttachInstanceToGameObject(riseSound, transform);
                riseSound.start();
                if (StageIndex < 1) {
                    riseSound.release();
                }
            }

            if (StageIndex >= 1) {
                // isValid covers the case where creating the instance failed. The completion sound
                // plays either way.
                Timing.CallDelayed(riseDuration - 0.1f, () => {
                    if (riseSound.isValid()) {
                        riseSound.stop(STOP_MODE.ALLOWFADEOUT);
                        riseSound.release();
                    }

                    RuntimeManager.PlayOneShot(Configs.Sound.LevelStageRiseComplete,
                        transform.position);
                });
            }

            AnimateStage(1f, riseDuration);
        }

        /// <summary>
        /// Steps even past the final stage. Stage then becomes null and the result is false.
        /// Animation progress is not touched.
        /// </summary>
        public bool NextStage() {
            StageIndex++;

            if (StageIndex < Stages.Count) {
                Stage = Stages[StageIndex];

                return true;
            }

            Stage = null;

            return false;
        }

        /// <summary>
        /// With four stages and stageIndex 1, stages 0 and 1 are set to 1 and stages 2 and 3 to 0.
        /// With -1, every stage is set to 0.
        /// </summary>
        private void GoToStage(int stageIndex) {
            if (_plantAndBlockCount == null) {
                _plantAndBlockCount = new();
            } else {
                _plantAndBlockCount?.Clear();
            }

            Stats.Set(Stat.PlantOrBlockCount, 0);

            foreach (LevelContainer container in _allLevelContainers) {
                container.Clean();
            }

            for (var i = 0; i <= stageIndex; i++) {
                Stages[i].AnimProgress = 1f;
            }

            for (int i = Stages.Count - 1; i > stageIndex; i--) {
                Stages[i].AnimProgress = 0f;
            }

            StageIndex = stageIndex;
            Stage = stageIndex > -1 ? Stages[stageIndex] : null;
        }

        private void AnimateStage(float endValue, float duration, TweenCallback onComplete = null) {
            // Kills any running stage tween first, and with it that tween's completion callback,
            // so two tweens never fight over AnimProgress. Its OnKill clears InAnimation, so the
            // flag is set after.
            DOTween.Kill(this);
            InAnimation = true;
            // The getter and setter read the Stage property on each update rather than a stage
            // captured here. The linear ease makes progress proportional to time.
            DOTween.To(() => Stage.AnimProgress, v => Stage.AnimProgress = v, endValue, duration)
                .SetEase(Ease.Linear)
                .SetTarget(this)
                .OnComplete(onComplete)
                .OnKill(() => InAnimation = false);
        }
    }
}
