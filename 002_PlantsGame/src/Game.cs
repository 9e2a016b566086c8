/*
 * Runs the game from startup through each level: Awake loads the global progress, Start picks the
 * first level, and Update runs input, camera, the current level, item dispensing and the progress
 * check every frame. GoToLevel leaves the current level and loads its chapter asynchronously, then
 * StartLevel either begins fresh play or restores a saved game. BeginStage prepares each stage's
 * dispenser, clump, incubator and progress meter. UpdateLevelProgress turns coverage or branch
 * counts into a 0..1 progress and decides when a stage may advance or fails, and AdvanceToNext and
 * CompleteLevel then move on. The ISavedGameData members read the live managers through Main, so
 * the running game itself is what a save reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using Ixbelor.Utils;
using MEC;
using PlantsGame.Blocks;
using PlantsGame.Levels;
using PlantsGame.Lighting;
using PlantsGame.Plants;
using PlantsGame.Sandbox;
using PlantsGame.Saving;
using PlantsGame.Throwables;
using PlantsGame.UIObjects;
using UnityEngine;

namespace PlantsGame
{
    /// <summary>
    /// The Main scene's manager: level flow (levels, overworld, sandbox), the stage progress, the
    /// clump and incubator calls, undo, and the game state that saved games store.
    /// </summary>
    public class Game : MonoBehaviour, ISavedGameData
    {
        /// <summary>
        /// Raised with the new width and height when the screen size changes.
        /// </summary>
        public static event Action<int, int> ScreenSizeChanged;

        public static string DiscordInviteLink => Configs.Game.DiscordInviteLink;

        [SerializeField] private Camera _mainCamera;
        [SerializeField] private Camera _uiCamera;
        [SerializeField] private Camera _coverageCamera;
        [SerializeField] private ParticleSystem _leafParticles;

        /// <summary>
        /// Coverage is measured at most this often, in seconds.
        /// </summary>
        private const float CoverageInterval = 0.5f;

        /// <summary>
        /// A stage with nothing left to grow or place fails after this many seconds.
        /// </summary>
        private const float FailDelay = 3f;

        private GameState _state;
        /// <summary>
        /// Hands out the current stage's item batches; BeginStage creates it and LeaveCurrentLevel
        /// sets it to null, which DispenseItemsWhenClumpIsEmpty checks before using it.
        /// </summary>
        private ItemSourceDispenser _dispenser;
        /// <summary>
        /// Last screen size seen; both start at 0, so the first Update with a non-zero screen
        /// raises ScreenSizeChanged once with the real size.
        /// </summary>
        private int _screenWidth;
        private int _screenHeight;
        /// <summary>
        /// Time.time from which coverage may be measured again; its starting 0 lets the first check
        /// measure at once.
        /// </summary>
        private float _nextCoverageTime;
        /// <summary>
        /// Time.time when the stage was first found out of resources, or 0 when it is not out of
        /// resources now; OnPlantBranchGrown, a check that finds resources, and BeginStage all
        /// reset it to 0.
        /// </summary>
        private float _outOfResourcesTime;
        /// <summary>
        /// True while a chapter load is pending; GoToLevel ignores further calls and Update skips
        /// the level until the load callback clears it.
        /// </summary>
        private bool _loadingLevel;
        /// <summary>
        /// True while the new stage's animation still runs, so Update takes the playable area again
        /// once the animation ends.
        /// </summary>
        private bool _stageRising;
        /// <summary>
        /// The chapter's ambience, replaced on each StartLevel; invalid when no instance could be
        /// created, for example for an empty ambient path.
        /// </summary>
        private EventInstance _ambientSound;
        /// <summary>
        /// The chapter whose start sound played last, so restarting or changing levels within one
        /// chapter doesn't play it again.
        /// </summary>
        private Chapter _ambientChapter;
        private bool _muteAmbient;

        public event Action<GameState> GameStateChanged;

        /// <summary>
        /// Every assignment raises GameStateChanged, even one that sets the same state again.
        /// </summary>
        public GameState State
        {
            get => _state;
            private set
            {
                _state = value;
                GameStateChanged?.Invoke(value);
            }
        }

        public bool InPlayingState => State == GameState.Playing || State == GameState.Sandbox;
        public bool InSandboxMode => State == GameState.Sandbox;
        public bool IsQuitting { get; private set; }

        public Camera MainCamera => _mainCamera;
        public Camera UICamera => _uiCamera;
        public Camera CoverageCamera => _coverageCamera;

        /// <summary>
        /// Null from LeaveCurrentLevel until a chapter load finishes, and throughout the overworld.
        /// </summary>
        public Level CurrentLevel { get; private set; }
        /// <summary>
        /// None while a stage is being played, CanAdvance once its advance condition holds, Failed
        /// after SetLevelFailed; any value but None stops UpdateLevelProgress from judging the
        /// stage again.
        /// </summary>
        public LevelWinState WinState { get; private set; }
        public float LevelProgress { get; private set; }
        /// <summary>
        /// Last measured ratio of plant area to object area; UpdateLevelProgress refreshes it at
        /// most once per CoverageInterval.
        /// </summary>
        public float Coverage { get; private set; }

        /// <summary>
        /// The block placed last, which undo returns to the clump; null once it can't be undone.
        /// </summary>
        public Block UndoableBlock { get; private set; }

        public Block FirstBlockOnClump => Main.Clump.GetItem<Block>();

        /// <summary>
        /// A change applies at once to a playing ambience, and StartAmbientSound reads the value
        /// for each new one.
        /// </summary>
        public bool MuteAmbient
        {
            get => _muteAmbient;
            set
            {
                _muteAmbient = value;
                if (_ambientSound.isValid())
                {
                    _ambientSound.setVolume(value ? 0f : 1f);
                }
            }
        }

        #region ISavedGameData

        /// <summary>
        /// Each member reads the live managers at the time it is asked; StartLevel is the side that
        /// applies these values when a save is restored.
        /// </summary>
        public IEnumerable<IClumpItemData> ClumpItems => Main.Clump.Items;
        public int IncubatorCharge => Main.Incubator.TotalEnergy;
        public IItemDispenserData ItemDispenserData => _dispenser;
        public ILevelData LevelData => CurrentLevel;
        /// <summary>
        /// Null when the current preset isn't a custom one, and StartLevel then leaves the lighting
        /// unchanged on load.
        /// </summary>
        public ILightingPresetCustomData Lighting => Main.LightingSystem.Current as ILightingPresetCustomData;
        public IEnumerable<ICameraViewpointData> Viewpoints => Main.PhotoMode.Viewpoints;

        #endregion

        /// <summary>
        /// The progress is loaded before the other objects of the Main scene wake, which read it.
        /// </summary>
        private void Awake()
        {
            GlobalProgress.TryLoadOrInitializeNew();
        }

        /// <summary>
        /// Runs after every Awake, so the progress is loaded; the UI, input and overworld are set
        /// up before the first GoToLevel, which reads Overworld.Active.
        /// </summary>
        private void Start()
        {
            Main.UI.SetVersionLabel(Application.version);
            Main.UI.Cards.SetUnlockedSeeds(GlobalProgress.UnlockedSeeds);
            Main.InputHandler.OnGameInitialized();
            Main.Overworld.Init();

            // Patch notes open only when an earlier version was recorded and it differs; a first
            // run, with nothing recorded, shows none.
            if (!string.IsNullOrEmpty(GlobalProgress.LastPlayedGameVersion) &&
                GlobalProgress.LastPlayedGameVersion != Application.version)
            {
                Main.UI.PatchNotesWindow.Open();
            }

            // A returning player comes back to the last played level, a new one starts at the
            // first level.
            if (string.IsNullOrEmpty(GlobalProgress.LastPlayedLevel) ||
                !Configs.Chapters.TryFindLevelInfo(GlobalProgress.LastPlayedLevel, out var levelInfo))
            {
                // Also used when the stored level id is no longer found in the chapter
                // configuration.
                levelInfo = Configs.Chapters.MainChapters[0].Levels[0];
            }

            // Null data: the level starts fresh rather than from a saved game.
            GoToLevel(levelInfo, null);
        }

        private void Update()
        {
            // Checked every frame in every state, including the overworld.
            if (Screen.width != _screenWidth || Screen.height != _screenHeight)
            {
                _screenWidth = Screen.width;
                _screenHeight = Screen.height;
                ScreenSizeChanged?.Invoke(_screenWidth, _screenHeight);
            }

            // Input and camera update in every state; only the level work below depends on being
            // in a playing state.
            Main.InputHandler.DoUpdate();
            Main.CameraController.DoUpdate();

            // Nothing level-related runs in the overworld, between levels, or while a chapter is
            // loading.
            if (InPlayingState && CurrentLevel != null && CurrentLevel.Stage != null && !_loadingLevel)
            {
                if (_stageRising && !CurrentLevel.InAnimation)
                {
                    // The bounds, and with them the birds' attraction point, are taken again once
                    // the stage has risen.
                    _stageRising = false;
                    CurrentLevel.SetPlayableArea();
                }

                // The level updates first, then a batch may be dispensed, and progress is judged
                // on the resulting state.
                CurrentLevel.DoUpdate();
                DispenseItemsWhenClumpIsEmpty();
                UpdateLevelProgress();
            }
        }

        private void OnApplicationQuit()
        {
            IsQuitting = true;
        }

        #region Level flow

        /// <summary>
        /// data is a saved game to restore, or null to start the level fresh. A call made while a
        /// chapter is still loading is dropped, not queued.
        /// </summary>
        public void GoToLevel(LevelInfo levelInfo, ISavedGameData data)
        {
            if (_loadingLevel)
            {
                return;
            }

            if (Main.Overworld.Active)
            {
                Main.Overworld.CloseInstant();
            }

            // Restarting the same level hides it instantly, since it is shown again right away; a
            // different level is hidden without the instant flag.
            LeaveCurrentLevel(true, CurrentLevel != null && CurrentLevel.Info == levelInfo);
            _loadingLevel = true;
            // Chapter.Load calls back once the chapter is ready; until then _loadingLevel keeps
            // Update and further GoToLevel calls away.
            levelInfo.Chapter.Load(chapter =>
            {
                _loadingLevel = false;
                // If the level is missing from its chapter, the error is logged and no level is
                // current, with the loading flag already cleared.
                if (chapter.TryFindLevel(levelInfo, out var level))
                {
                    StartLevel(chapter, level, data);
                }
                else
                {
                    Debug.LogError("Did not find level " + levelInfo.Id + " in its chapter");
                }
            });
        }

        /// <summary>
        /// A file that can't be read, or whose level id no longer exists, is only logged; the
        /// current level keeps running.
        /// </summary>
        public void Load(SavedGameFile file)
        {
            var data = file.ReadData();
            if (data != null && Configs.Chapters.TryFindLevelInfo(data.LevelData.LevelId, out var levelInfo))
            {
                // Recorded only once the file is known to name a level that exists.
                SavedGames.LastLoadedSavedGame = file;
                GoToLevel(levelInfo, data);
            }
            else
            {
                Debug.LogError("Could not load saved game " + file.DisplayName);
            }
        }

        /// <summary>
        /// Does nothing without a current level, so a second call from within the overworld has no
        /// effect.
        /// </summary>
        public void GoToOverworld(bool fade)
        {
            if (CurrentLevel == null)
            {
                return;
            }

            if (fade)
            {
                // Out again when the overworld's own opening fade would end.
                Main.UI.FadeInOverlay(0.3f, Color.black);
                Timing.CallDelayed(0.7f, () => Main.UI.FadeOutOverlay(0.5f));
            }

            // Taken before leaving, because LeaveCurrentLevel sets CurrentLevel to null.
            var level = CurrentLevel;
            LeaveCurrentLevel(false, false);
            // Opened first: InputHandler reads Overworld.Active when the state changes.
            Main.Overworld.OpenAtLevel(level);
            State = GameState.Overworld;
        }

        public void GoToSandbox(bool fade)
        {
            // The main menu's sandbox button leaves its window open.
            Main.UI.CloseWindow(false);
            if (fade)
            {
                Main.UI.FadeInOverlay(0.3f, Color.black);
            }

            // The overlay faded in above stays until StartLevel fades it out once the sandbox
            // level has loaded.
            GoToLevel(Configs.Chapters.SandboxChapter.Levels[0], null);
        }

        /// <summary>
        /// Starts the level fresh with null data, even when it was loaded from a saved game.
        /// </summary>
        public void RestartLevel(bool fade)
        {
            if (CurrentLevel == null)
            {
                return;
            }

            if (fade)
            {
                Main.UI.FadeInOverlay(0.3f, Color.black);
            }

            GoToLevel(CurrentLevel.Info, null);
        }

        /// <summary>
        /// Leaves the current level for the next one; markCompleted also records it as completed
        /// with what it unlocks.
        /// </summary>
        public void SkipLevel(bool markCompleted = true)
        {
            // The sandbox has no next level, so skipping does nothing there.
            if (CurrentLevel == null || InSandboxMode)
            {
                return;
            }

            if (markCompleted)
            {
                CompleteLevel();
            }
            else
            {
                GoToNextLevel(CurrentLevel.Info);
            }
        }

        /// <summary>
        /// Progress is reset before the first level opens, so StartLevel records that level as last
        /// played in the fresh progress.
        /// </summary>
        public void ResetProgressAndGoToFirstLevel()
        {
            GlobalProgress.ResetProgress();
            GoToLevel(Configs.Chapters.MainChapters[0].Levels[0], null);
        }

        /// <summary>
        /// Failed restarts with a fade, CanAdvance moves on to the next stage or level, and None
        /// does nothing.
        /// </summary>
        public void OnProgressIndicatorClicked()
        {
            if (WinState == LevelWinState.Failed)
            {
                RestartLevel(true);
            }
            else if (WinState == LevelWinState.CanAdvance)
            {
                AdvanceToNext();
            }
        }

        /// <summary>
        /// Setting WinState stops UpdateLevelProgress from judging the stage further; the meter
        /// then offers a restart.
        /// </summary>
        public void SetLevelFailed()
        {
            WinState = LevelWinState.Failed;
            Main.ProgressMeter.ShowFXAndButton(ProgressMeter.ButtonType.Restart);
        }

        /// <summary>
        /// The level is saved as last played first, then undo, clump and incubator are cleared of
        /// the previous level before either fresh play or a restore.
        /// </summary>
        private void StartLevel(Chapter chapter, Level level, ISavedGameData data)
        {
            CurrentLevel = level;
            GlobalProgress.SetLastPlayedLevel(level.LevelId);
            GlobalProgress.Save();
            UndoableBlock = null;
            Main.Clump.Clear();
            Main.Incubator.ResetEnergy();
            StartAmbientSound(chapter);

            if (data == null)
            {
                level.BeginPlay();
                level.DoStageAnimation();
                BeginStage(null);
            }
            else
            {
                // Restoring: the level state is loaded before BeginStage, which reads
                // CurrentLevel.Stage, and the saved dispenser state is applied there before the
                // clump items are recreated.
                level.Load(data.LevelData);
                BeginStage(data.ItemDispenserData);
                foreach (var itemData in data.ClumpItems)
                {
                    // Saved items whose database id is no longer known are skipped.
                    if (GameDBs.ClumpItems.TryGet(itemData.DatabaseId, out var prefab))
                    {
                        var clumpTransform = Main.Clump.transform;
                        Main.Clump.Add(prefab.GetInstance(clumpTransform.position, Quaternion.identity, clumpTransform, itemData));
                    }
                }

                // The saved charge already holds what a stage with infinite energy filled in.
                Main.Incubator.ResetEnergy();
                Main.Incubator.AddEnergy(data.IncubatorCharge);
                // A save without custom lighting keeps whatever lighting is active.
                if (data.Lighting != null)
                {
                    Main.LightingSystem.SetTo(new LightingPresetCustom(data.Lighting, LightingPresetSource.Unknown));
                }

                Main.PhotoMode.SetViewpoints(data.Viewpoints);
            }

            // The incubator shows only once at least one seed is unlocked; LeaveCurrentLevel hides
            // it again.
            if (GlobalProgress.UnlockedSeeds.Count > 0)
            {
                Main.Incubator.SetVisible(true);
            }

            // Set last, after the level is ready, so GameStateChanged listeners see the loaded
            // level.
            State = chapter.Info.IsSandbox ? GameState.Sandbox : GameState.Playing;
            Main.Tutorial.StartSteps(this, level);
            Main.UI.FadeOutOverlay(0.5f);
        }

        /// <summary>
        /// Ends the current level; the overworld keeps it shown as its preview, a restart hides it
        /// at once.
        /// </summary>
        private void LeaveCurrentLevel(bool hide, bool instant)
        {
            if (CurrentLevel == null)
            {
                return;
            }

            // CurrentLevel and _dispenser are cleared at the end, which stops Update's level work
            // and item dispensing until the next stage begins.
            Main.Tutorial.EndLevel();
            Main.InputHandler.ReleaseHeldItem();
            Main.Clump.Clear();
            Main.Incubator.SetVisible(false);
            Main.ProgressMeter.SetVisible(false);
            Main.ToolShelf.SetVisible(false);
            if (hide)
            {
                CurrentLevel.Hide(instant);
            }

            CurrentLevel = null;
            _dispenser = null;
        }

        /// <summary>
        /// dispenserState restores a saved dispenser; with null the newly made dispenser is used as
        /// it comes.
        /// </summary>
        private void BeginStage(IItemDispenserData dispenserState)
        {
            var stage = CurrentLevel.Stage;
            if (!stage.HasLightingBase)
            {
                // A stage without lighting is logged but still begins.
                Debug.LogError("Level " + CurrentLevel.LevelId + " stage " + CurrentLevel.StageIndex + " has no lighting");
            }

            CurrentLevel.SetPlayableArea();
            // If the stage animation is still running, Update takes the playable area again once
            // it has finished.
            _stageRising = CurrentLevel.InAnimation;
            CurrentLevel.ApplyVisualSettingsDefaultDuration();
            if (stage.CameraAnchor != null)
            {
                Main.CameraController.TransitionToAnchor(stage.CameraAnchor, Configs.Game.LevelTransitionDuration);
            }

            _dispenser = stage.FreeItemSource.GetDispenser();
            if (dispenserState != null)
            {
                _dispenser.SetState(dispenserState);
            }

            // An infinite dispenser sets the clump to infinite; otherwise the clump shows the
            // total and the remaining batch counts.
            if (_dispenser.IsInfinite)
            {
                Main.Clump.SetInfinite();
            }
            else
            {
                Main.Clump.SetTotalBatches(stage.FreeItemSource.GetTotalBatches());
                Main.Clump.SetBatches(_dispenser.RemainingBatches);
            }

            Main.Incubator.InfiniteEnergy = stage.InfiniteIncubatorEnergy;
            Main.ToolShelf.SetVisible(stage.ShowTools);
            Main.ProgressMeter.Reset();
            Main.ProgressMeter.SetVisible(stage.ProgressMeasure != ProgressMeasure.None);
            // Every stage starts unjudged, with no progress, coverage or pending fail timer.
            WinState = LevelWinState.None;
            LevelProgress = 0f;
            Coverage = 0f;
            _outOfResourcesTime = 0f;
        }

        private void AdvanceToNext()
        {
            // Completing the last stage completes the level; otherwise the stage's
            // KeepAfterCompletion flags decide what carries over.
            if (CurrentLevel.AtLastStage)
            {
                CompleteLevel();
                return;
            }

            var kept = CurrentLevel.Stage.KeepAfterCompletion;
            if (!kept.HasFlagFast(KeepThings.SeedsAndBlocks))
            {
                Main.Clump.Clear();
            }

            if (!kept.HasFlagFast(KeepThings.IncubatorEnergy))
            {
                Main.Incubator.ResetEnergy();
            }

            // A block from the previous stage can't be undone once the next stage begins.
            UndoableBlock = null;
            CurrentLevel.NextStage();
            CurrentLevel.DoStageAnimation();
            BeginStage(null);
        }

        /// <summary>
        /// Records the level as completed, unlocks the levels it connects to and the props it
        /// unlocks, autosaves and goes on to the next level.
        /// </summary>
        private void CompleteLevel()
        {
            var levelInfo = CurrentLevel.Info;
            GlobalProgress.AddCompletedLevel(levelInfo.Id);
            // Connected levels that are already completed are left as they are; only the others
            // are unlocked.
            foreach (var next in levelInfo.ConnectsTo)
            {
                if (!GlobalProgress.CompletedLevels.Contains(next.Id))
                {
                    GlobalProgress.AddUnlockedLevel(next.Id);
                }
            }

            foreach (var prop in Configs.SandboxCatalog.Items)
            {
                if (prop.UnlockedIn.HasValue && prop.UnlockedIn.LevelInfo == levelInfo)
                {
                    UnlockSandboxItem(prop);
                }
            }

            // The autosave happens after the unlocks, so it includes them, and before the next
            // level loads.
            SavedGames.AutoSave();
            GoToNextLevel(levelInfo);
        }

        private void GoToNextLevel(LevelInfo levelInfo)
        {
            // Only the first connected level is followed; a level with no connection leads to the
            // overworld with a fade.
            var next = levelInfo.ConnectsTo.FirstOrDefault();
            if (next != null)
            {
                GoToLevel(next, null);
            }
            else
            {
                GoToOverworld(true);
            }
        }

        /// <summary>
        /// Runs every frame while playing: computes the 0..1 progress for the stage's measure,
        /// sends it to the meter, then checks the stage's advance condition.
        /// </summary>
        private void UpdateLevelProgress()
        {
            var stage = CurrentLevel.Stage;
            var previousProgress = LevelProgress;
            switch (stage.ProgressMeasure)
            {
                case ProgressMeasure.Coverage:
                    if (Time.time >= _nextCoverageTime)
                    {
                        _nextCoverageTime = Time.time + CoverageInterval;
                        Coverage = MeasureCoverage();
                    }

                    // A required coverage of 0 counts as full. Example: coverage 0.3 against 0.6
                    // required gives 0.5, and 0.9 gives 1 after clamping.
                    LevelProgress = stage.RequiredCoverage > 0f ? Mathf.Clamp01(Coverage / stage.RequiredCoverage) : 1f;
                    break;
                case ProgressMeasure.Branches:
                    // Example: 6 branches in the playable area with 8 required gives 0.75; 12
                    // gives 1.
                    LevelProgress = stage.RequiredBranches > 0
                        ? Mathf.Clamp01((float)CurrentLevel.GetTotalBranchesInPlayableArea() / stage.RequiredBranches)
                        : 1f;
                    break;
                default:
                    LevelProgress = 0f;
                    break;
            }

            // Only a change is sent: each call restarts the meter's tween and kills its button FX.
            if (stage.ProgressMeasure != ProgressMeasure.None && LevelProgress != previousProgress)
            {
                Main.ProgressMeter.SetProgress(LevelProgress);
            }

            // Once the stage is won or failed, or while its animation runs, only the meter is
            // updated.
            if (WinState != LevelWinState.None || CurrentLevel.InAnimation)
            {
                return;
            }

            switch (stage.AdvanceCondition)
            {
                case AdvanceCondition.AdvanceManuallyWhenProgressIsFull:
                    if (LevelProgress >= 1f)
                    {
                        WinState = LevelWinState.CanAdvance;
                        Main.ProgressMeter.ShowFXAndButton(CurrentLevel.AtLastStage
                            ? ProgressMeter.ButtonType.NextScene
                            : ProgressMeter.ButtonType.Continue);
                    }
                    else if (IsOutOfResources())
                    {
                        // The first check out of resources starts the timer. Example: first seen
                        // at t = 10, the stage fails at the first check after t = 13 unless
                        // resources reappear.
                        if (_outOfResourcesTime == 0f)
                        {
                            _outOfResourcesTime = Time.time;
                        }
                        else if (Time.time - _outOfResourcesTime > FailDelay)
                        {
                            SetLevelFailed();
                        }
                    }
                    else
                    {
                        // Anything usable found again cancels a running fail timer.
                        _outOfResourcesTime = 0f;
                    }

                    break;
                case AdvanceCondition.AdvanceAutomaticallyWhenAllItemsPlaced:
                    // Advances on its own as soon as the last item has left both the clump and the
                    // hand, without a click.
                    if (_dispenser.AllItemsDispensed && !Main.Clump.ContainsSeedsOrBlocks && !Main.InputHandler.IsHoldingItem)
                    {
                        WinState = LevelWinState.CanAdvance;
                        AdvanceToNext();
                    }

                    break;
            }
        }

        /// <summary>
        /// True when nothing is left that could still raise the progress: no items to come or in
        /// the clump, no seed to make or collect, no fruit to harvest and no plant still growing.
        /// </summary>
        private bool IsOutOfResources()
        {
            // The && chain stops at the first resource found, so the scans of the playable area
            // only run when all the cheaper checks pass.
            return !_dispenser.IsInfinite && _dispenser.RemainingBatches == 0 &&
                   !Main.Clump.ContainsSeedsOrBlocks && !Main.InputHandler.IsHoldingItem &&
                   !Main.Incubator.InfiniteEnergy && !Main.Incubator.IsReady && !Main.Incubator.HasEnergyForAnyItem() &&
                   !CurrentLevel.PlayableArea.Any(c => c.GetComponentsInChildren<SeedContainer>().Any(s => s.State != SeedContainerState.Collected)) &&
                   CurrentLevel.NumFruitsInPlayableArea() == 0 &&
                   CurrentLevel.PlayableArea.All(c => c.Plants == null || c.Plants.All(p => p.FullyGrown || p.Energy <= 0));
        }

        /// <summary>
        /// The ratio of plant to object area seen by the coverage camera, from the screen
        /// rectangles of the colliders in the playable area.
        /// </summary>
        private float MeasureCoverage()
        {
            // Without a coverage camera the main camera is used.
            var camera = Main.CoverageCamera != null ? Main.CoverageCamera : Main.MainCamera;
            float plantArea = 0f;
            float objectArea = 0f;
            foreach (var container in CurrentLevel.PlayableArea)
            {
                foreach (var collider in container.GetComponentsInChildren<Collider>())
                {
                    var bounds = collider.bounds;
                    // Each collider counts as the viewport rectangle spanned by its two bounds
                    // corners. Example: corners at (0.1, 0.2) and (0.3, 0.5) give 0.2 × 0.3 =
                    // 0.06, and overlapping colliders each count in full.
                    var min = camera.WorldToViewportPoint(bounds.min);
                    var max = camera.WorldToViewportPoint(bounds.max);
                    var area = Mathf.Abs((max.x - min.x) * (max.y - min.y));
                    // A collider anywhere below a Plant counts as plant area; every other collider
                    // counts as object area.
                    if (collider.GetComponentInParent<Plant>() != null)
                    {
                        plantArea += area;
                    }
                    else
                    {
                        objectArea += area;
                    }
                }
            }

            // With no object area at all the coverage is 0 rather than a division by zero.
            return objectArea > 0f ? plantArea / objectArea : 0f;
        }

        private void StartAmbientSound(Chapter chapter)
        {
            // The start sound plays only when the chapter differs from the last one started.
            if (chapter != _ambientChapter)
            {
                _ambientChapter = chapter;
                RuntimeManager.PlayOneShot(chapter.ChapterStartSound);
            }

            // The previous ambience fades out and is released before the new one is created.
            if (_ambientSound.isValid())
            {
                _ambientSound.stop(STOP_MODE.ALLOWFADEOUT);
                _ambientSound.release();
            }

            if (FMODUtils.TryCreateInstance(chapter.AmbientSound, out _ambientSound))
            {
                _ambientSound.setVolume(MuteAmbient ? 0f : 1f);
                _ambientSound.start();
            }
        }

        #endregion

        #region Items

        /// <summary>
        /// Returns null for an unknown database id.
        /// </summary>
        public ClumpItem CreateClumpItem(uint databaseId)
        {
            return GameDBs.ClumpItems.TryGet(databaseId, out var prefab) ? CreateClumpItem(prefab) : null;
        }

        public ClumpItem CreateClumpItem(ClumpItem prefab)
        {
            return CreateClumpItem<ClumpItem>(prefab);
        }

        /// <summary>
        /// The new item is parented to the clump and added to it; the cast to T throws when the
        /// instance is of another type.
        /// </summary>
        public T CreateClumpItem<T>(ClumpItem prefab) where T : ClumpItem
        {
            var clumpTransform = Main.Clump.transform;
            var item = prefab.GetInstance(clumpTransform.position, Quaternion.identity, clumpTransform);
            Main.Clump.Add(item);
            return (T)item;
        }

        public void GrabNextFromClump()
        {
            // The first clump item that isn't already held, in the clump's order.
            var item = Main.Clump.Items.FirstOrDefault(i => !i.Held);
            if (item != null)
            {
                Main.InputHandler.Grab(item);
            }
        }

        public void GrabSeedFromIncubator()
        {
            if (Main.Incubator.IsReady)
            {
                Main.InputHandler.Grab(Main.Incubator.Item);
            }
        }

        /// <summary>
        /// Grabs an item from the clump with the same database id as the one just put down.
        /// </summary>
        public void AutoGrabSimilarItem(ClumpItem putItem)
        {
            // Skips putItem itself and any held item, so a copy that is still available in the
            // clump is picked.
            var item = Main.Clump.Items.FirstOrDefault(i => i != putItem && !i.Held && i.DatabaseId == putItem.DatabaseId);
            if (item != null)
            {
                Main.InputHandler.Grab(item);
            }
        }

        public void ReturnDroppedBlockToClump(Block block)
        {
            // Once back in the clump the block can't be undone.
            if (UndoableBlock == block)
            {
                UndoableBlock = null;
            }

            block.RemoveJoint(true);
            Main.Clump.Add(block, Clump.InitialPosition.BelowClump);
        }

        public void OnBlockPlaced(Block block)
        {
            UndoableBlock = block;
            Main.UI.HUD.RefreshUndoButtonVisibility();
        }

        /// <summary>
        /// Returns the last placed block (in the sandbox: the selected placed block) to the clump.
        /// </summary>
        public void UndoPlace()
        {
            // In the sandbox any selected placed block can be undone; elsewhere only the last
            // placed one.
            var block = InSandboxMode ? Main.InputHandler.ActiveItem as Block : UndoableBlock;
            if (block == null || !block.IsPlaced)
            {
                return;
            }

            // A selected block is released from the input handler before it is taken out of its
            // container.
            if (block.Selected)
            {
                Main.InputHandler.Release(block);
            }

            block.LevelContainer.RemoveBlock(block);
            block.RemoveJoint(true);
            // Clump mode first: a frozen block has no rigidbody, which the clump moves.
            block.OnAddedToClump();
            Main.Clump.Add(block, Clump.InitialPosition.AtWorldPosition);
            UndoableBlock = null;
            Main.UI.HUD.RefreshUndoButtonVisibility();
        }

        /// <summary>
        /// Also refreshes the HUD so the undo button hides.
        /// </summary>
        public void OnSeedThrown()
        {
            // A thrown seed can't be taken back, and a plant may now grow against the block.
            UndoableBlock = null;
            Main.UI.HUD.RefreshUndoButtonVisibility();
        }

        /// <summary>
        /// Collecting a seed unlocks its type; other throwables unlock nothing.
        /// </summary>
        public void OnCollectFromLevel(Throwable item)
        {
            if (item is Seed)
            {
                UnlockThrowableType(item.DatabaseId);
            }
        }

        /// <summary>
        /// A growing branch means the stage still has something going on, so a running fail timer
        /// restarts.
        /// </summary>
        public void OnPlantBranchGrown()
        {
            _outOfResourcesTime = 0f;
        }

        public void OnPlantDestroyed(Plant plant)
        {
            Main.Birds.StartleBirds(plant.transform.position, 3f);
        }

        /// <summary>
        /// Gives energy to the plants in the playable area within radius of position: to each of
        /// them, or to the closest one that still grows. Without ignoreMaxEnergy a plant takes no
        /// more than it can store.
        /// </summary>
        public void GiveEnergyToPlants(int energy, Vector3 position, float radius, bool ignoreMaxEnergy,
            AddEnergyToPlantsMode mode)
        {
            if (CurrentLevel == null || CurrentLevel.PlayableArea == null)
            {
                return;
            }

            // Plants within radius of position across every container in the playable area,
            // skipping null entries.
            var plants = CurrentLevel.PlayableArea.Where(c => c.Plants != null).SelectMany(c => c.Plants)
                .Where(p => p != null && Vector3.Distance(p.transform.position, position) <= radius).ToList();
            if (mode == AddEnergyToPlantsMode.ClosestGrowable)
            {
                // At most one plant is left: the nearest one not fully grown, or none when every
                // plant in range is fully grown.
                plants = plants.Where(p => !p.FullyGrown)
                    .OrderBy(p => Vector3.Distance(p.transform.position, position)).Take(1).ToList();
            }

            foreach (var plant in plants)
            {
                // Example: 10 energy to a plant holding 7 of 12 gives 5; a plant already at its
                // maximum gets 0 and is skipped.
                var amount = ignoreMaxEnergy ? energy : Mathf.Min(energy, plant.MaxStoredEnergy - plant.Energy);
                if (amount > 0)
                {
                    plant.AddEnergy(amount);
                }
            }
        }

        public void EmitLeafParticles(float amount, Vector3 position, Color colorA, Color colorB)
        {
            if (_leafParticles == null)
            {
                return;
            }

            var main = _leafParticles.main;
            main.startColor = new ParticleSystem.MinMaxGradient(colorA, colorB);
            _leafParticles.transform.position = position;
            // The count is rounded up, so 2.3 emits 3 particles.
            _leafParticles.Emit(Mathf.CeilToInt(amount));
        }

        public void UnlockSandboxItem(SandboxProp prop)
        {
            // An already unlocked prop unlocks nothing and opens no notification.
            if (!GlobalProgress.UnlockedSandboxItems.Contains(prop.DatabaseId))
            {
                GlobalProgress.UnlockBlock(prop);
                // Opened first: the prop buttons look up their meshes among active objects.
                Main.UI.UnlockedPropsNotificationWindow.Open();
                Main.UI.UnlockedPropsNotificationWindow.Add(prop);
            }
        }

        /// <summary>
        /// Unlocks a seed type; a newly unlocked one is revealed on its card.
        /// </summary>
        public void UnlockThrowableType(uint seedId)
        {
            // Cards update only when UnlockSeed reports a change.
            if (GlobalProgress.UnlockSeed(seedId))
            {
                Main.UI.Cards.SetUnlockedSeeds(GlobalProgress.UnlockedSeeds);
                Main.UI.Cards.RevealCard(seedId);
            }
        }

        public float GetCurrentLevelObjectCount(uint databaseId)
        {
            // 0 when no level is loaded.
            return CurrentLevel != null ? CurrentLevel.GetObjectCount(databaseId) : 0f;
        }

        private void DispenseItemsWhenClumpIsEmpty()
        {
            // Items are handed out only when neither the clump nor the hand holds anything.
            if (_dispenser == null || Main.Clump.ContainsSeedsOrBlocks || Main.InputHandler.IsHoldingItem)
            {
                return;
            }

            // Unless the stage gives items first, seeds that must be collected in the playable
            // area hold back the next batch.
            if (!CurrentLevel.Stage.GiveItemsBeforeCollectingSeeds && CurrentLevel.GetPlayableAreaHasMustCollectSeeds())
            {
                return;
            }

            // One batch per call; the clump then holds its items, so the next batch waits until
            // they are used.
            if (_dispenser.MoveNext())
            {
                foreach (var prefab in _dispenser.Current)
                {
                    CreateClumpItem(prefab.GetComponent<ClumpItem>());
                }

                // An infinite dispenser has no remaining count to show.
                if (!_dispenser.IsInfinite)
                {
                    Main.Clump.SetBatches(_dispenser.RemainingBatches);
                }
            }
        }

        #endregion

        #region Screen

        /// <summary>
        /// The clump and progress meter are only hidden if they carry a FloatingOnScreen component.
        /// </summary>
        public void HideFloatingWidgets(bool hide)
        {
            Main.Incubator.TemporarilyHidden = hide;
            Main.ToolShelf.TemporarilyHidden = hide;
            foreach (var floater in new[] { Main.Clump.GetComponent<FloatingOnScreen>(), Main.ProgressMeter.GetComponent<FloatingOnScreen>() })
            {
                if (floater != null)
                {
                    floater.TemporarilyHidden = hide;
                }
            }
        }

        /// <summary>
        /// What the camera sees, at the asked size; a blank texture where nothing renders.
        /// </summary>
        public Texture2D GetScreenshotTexture(int width, int height)
        {
            var texture = new Texture2D(width, height, TextureFormat.RGB24, false);
            var renderTexture = RenderTexture.GetTemporary(width, height, 24);
            // The camera renders once into a temporary target, whose pixels are read while it is
            // the active render texture.
            _mainCamera.targetTexture = renderTexture;
            _mainCamera.Render();
            RenderTexture.active = renderTexture;
            texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            texture.Apply();
            // Both targets are reset so the camera draws to the screen again, and the temporary
            // texture goes back to the pool.
            _mainCamera.targetTexture = null;
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(renderTexture);
            return texture;
        }

        #endregion
    }
}
