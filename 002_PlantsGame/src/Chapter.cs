/*
 * Runs one chapter scene. It gathers the Level objects under LevelRoot, keeps at most one of them
 * active, and moves play from stage to stage and from level to level. Game calls Initialize first.
 * It then uses either SetLevelNow to jump straight to a level, or TransitionToNextStageOrLevel for
 * an animated flight, and calls DoUpdate each frame once a stage is showing. Both paths end in
 * ApplyCurrentStageSettings, which sets the playable area, the bird attraction point, the bird
 * count and the lighting for the current stage. The union of the playable containers' world bounds
 * is cached and refreshed on their BoundsChanged events and on every DoUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using MEC;
using Ixbelor.Utils;
using PlantsGame.Tutorial;
using Unity;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PlantsGame
{
    /// <summary>
    /// ExecuteAlways makes Unity run this component's event functions in edit mode as well as in
    /// play mode.
    /// </summary>
    [ExecuteAlways]
    public class Chapter : MonoBehaviour
    {
        #region Inspector

        public Transform LevelRoot;
        public ChapterInfo Info;

        [EventRef]
        public string ChapterStartSound;

        [EventRef]
        public string AmbientSound;

        #endregion

        #region Properties

        public List<Level> Levels { get; private set; }
        public Game Game { get; private set; }
        public Level Level { get; private set; }

        /// <summary>
        /// Valid only once Level is set with a current stage; Level is null between Initialize and
        /// the first transition.
        /// </summary>
        public LevelSettings CurrentStageSettings => Level.Stage.Settings;

        public Bounds PlayableAreaBounds => _playableAreaBounds;

        /// <summary>
        /// Both seed and fruit queries return false, and the branch count returns 0, while no
        /// playable area has been assigned.
        /// </summary>
        public bool GetPlayableAreaHasCollectableSeeds() =>
            _playableArea?.Any(l => l.HasCollectableSeeds) ?? false;

        public bool GetPlayableAreaHasFruits() =>
            _playableArea?.Any(l => l.GetHasFruits()) ?? false;

        public int TotalBranchesInPlayableArea => _playableArea?.Sum(l => l.TotalPlantBranches) ?? 0;

        /// <summary>
        /// True only for the final entry of Levels at its last stage, for example with three
        /// levels, Level at index 2 and AtLastStage set. TransitionToNextStageOrLevel must not be
        /// called in that state, since its AtLastStage branch reads Levels[levelIndex + 1].
        /// </summary>
        public bool IsLastLevelStage => Level !=null &&  Levels.IndexOf(Level) >= Levels.Count - 1 && Level.AtLastStage;

        #endregion

        #region Methods

        private void Awake()
        {
        }

        /// <summary>
        /// Must run before the other methods here, because it stores the Game that the transition
        /// and settings code read, and it builds Levels.
        /// </summary>
        public void Initialize(Game game)
        {
            Game = game;

            // Assign references
            foreach (var levelContainer in LevelRoot.GetComponentsInChildren<LevelContainer>(true))
            {
                // GetComponentsInChildren is called with includeInactive true, so containers under
                // disabled levels also receive the Game reference.
                levelContainer.Game = game;
            }

            // Collect levels,
            Levels = LevelRoot.GetComponentsInChildrenSorted<Level>(false).ToList();

            // Every collected level starts hidden; a level becomes visible only through
            // SetLevelNow or a transition.
            foreach (var level in Levels)
            {
                level.gameObject.SetActive(false);
            }
            
            // Runs after Levels is built, because in play mode SetFirstLightingPreset scans this
            // list.
            SetFirstLightingPreset();
            
            // Null means no level has started; TransitionToNextStageOrLevel treats it as the cue
            // to begin at Levels[0].
            Level = null;
        }

        /// <summary>
        /// Each frame, lets every playable-area container update and then rebuilds the cached
        /// bounds as their union. It needs a non-empty playable area, so it belongs after the first
        /// stage settings are applied. The first container is encapsulated again inside the loop,
        /// which leaves the bounds unchanged.
        /// </summary>
        public void DoUpdate()
        {
            // Encapsulate all level playable areas
            _playableAreaBounds = _playableArea[0].GetWorldBounds();

            foreach (var levelContainer in _playableArea)
            {
                levelContainer.DoUpdate();
                _playableAreaBounds.Encapsulate(levelContainer.GetWorldBounds());
            }
        }

        /// <summary>
        /// Jumps straight to a level without the flight, sounds or coroutine. Re-selecting the
        /// current level keeps it active; a different previous level is hidden first.
        /// </summary>
        public void SetLevelNow(Level newLevel)
        {
            if (Level != null && newLevel != Level)
            {
                Level.gameObject.SetActive(false);
            }

            Level = newLevel;
            Level.gameObject.SetActive(true);

            // A level that has not reached its first stage has no stage anchor or settings to
            // apply, so only its activation happens.
            if (!newLevel.BeforeFirstStage)
            {
                // The anchor is assigned directly rather than through the animated
                // TransitionToAnchor used in TransitionRoutine.
                Game.CameraController.CameraAnchor = newLevel.Stage.CameraAnchor;
                ApplyCurrentStageSettings();
            }
        }

        /// <summary>
        /// Advances one step. With no level it starts Levels[0]; from a level's last stage it
        /// starts the next level, both by GoToStart followed by NextStage; otherwise it calls
        /// NextStage on the same level. It then starts the riser sound and the TransitionRoutine
        /// coroutine, which finishes the step.
        /// </summary>
        public void TransitionToNextStageOrLevel()
        {
            // Remember the previous level
            var previousLevel = Level;

            // First Level Stage
            if (Level == null)
            {
                Level = Levels[0];

                Level.GoToStart();
                Level.NextStage();
            }

            // After first stage
            else if (Level.AtLastStage)
            {
                var levelIndex = Levels.IndexOf(Level);
                Level = Levels[levelIndex + 1];

                Level.GoToStart();
                Level.NextStage();
            }

            // Additional stages in the same level
            else
            {
                Level.NextStage();
            }

            // A newly entered level may still be inactive from Initialize, so it is shown before
            // the flight begins. The previous level stays visible until TransitionRoutine ends.
            if (!Level.gameObject.activeSelf)
            {
                Level.gameObject.SetActive(true);
            }

            // Play FMOD riser sound
            if (FMODUtils.TryCreateInstance(
                    Level.Stage.Index >= 1 ? Configs.Sound.LevelAdditionalStageRises : Configs.Sound.LevelFirstStageRises,
                    out _riseSound))
            {
                // The riser's 3D position follows Level's transform. Stage index 0 picks the
                // first-stage riser; any later index picks the additional-stage riser and leaves
                // _riseSound held for TransitionRoutine to stop.
                RuntimeManager.AttachInstanceToGameObject(_riseSound, Level.transform, (Rigidbody)null);
                _riseSound.start();
                // The first stage's riser plays on to its end (see TransitionRoutine) and is then
                // freed.
                if (Level.Stage.Index < 1)
                    _riseSound.release();
            }

            // Fly to new stage
            Timing.RunCoroutine(TransitionRoutine(previousLevel));
        }

        /// <summary>
        /// Drives the flight over duration seconds, feeding progress from 0 to 1 to the stage
        /// animation and the camera transition. Afterwards it hides the previous level, applies the
        /// stage settings and tells Game the transition is done.
        /// </summary>
        private IEnumerator<float> TransitionRoutine(Level previous)
        {
            // FastTransition shortens the flight from 4 seconds to 0.3 seconds.
            var duration = FastTransition ? 0.3f : 4;

            // For later stages, the completion sound and the riser's fade-out are scheduled 0.1
            // seconds before the flight ends, for example at 3.9 s for a 4 s flight. isValid
            // guards the stop and release against an instance that is no longer usable.
            if (Level.Stage.Index >= 1)
                Timing.CallDelayed(duration - 0.1f, () =>
                {
                    RuntimeManager.PlayOneShot(Configs.Sound.LevelStageRiseComplete, Level.transform.position);

                    if (_riseSound.isValid())
                    {
                        _riseSound.stop(STOP_MODE.ALLOW_FADEOUT);
                        _riseSound.release();
                    }
                });

            // TransitionToAnchor may return null; then no fly sound plays and only the stage
            // animation is driven. The using block disposes the transition once the loop ends.
            using (var cameraTransition = Game.CameraController.TransitionToAnchor(Level.Stage.CameraAnchor))
            {
                if (cameraTransition != null)
                {
                    RuntimeManager.PlayOneShot(Configs.Sound.FlyToNextLevel);
                }

                var t = 0f;

                // Time advances before the yield and progress is written after it, so the last
                // iteration still writes progress. Clamp01 makes that final value exactly 1 even
                // when t overshoots; t = 4.01 with a 4 s duration gives 1.
                while (t < duration)
                {
                    t += Time.deltaTime;
                    // In MEC, yielding float.NegativeInfinity waits one frame.
                    yield return float.NegativeInfinity;

                    var progress = Mathf.Clamp01(t / duration);
                    Level.Stage.AnimProgress = progress;

                    cameraTransition?.SetProgress(progress);
                }
            }

            // Disable old level
            if (previous != null && previous != Level)
                previous.gameObject.SetActive(false);

            // Settings are applied only after the flight, so the playable area, lighting and birds
            // switch once the camera has arrived.
            ApplyCurrentStageSettings();
            Game.OnTransitionDone();
        }

        /// <summary>
        /// Reads Level.Stage, so Level must have a current stage.
        /// </summary>
        private void ApplyCurrentStageSettings()
        {
            var stage = Level.Stage;
            var visualSettings = stage.VisualSettings;

            // Set playable area
            SetPlayableArea(stage.PlayableArea);
            // Birds aim at a point half of extents.y, a quarter of the bounds' height, above the
            // centre. A centre at y 10 with a height of 8 gives y 12.
            Game.Birds.AttractionPoint = PlayableAreaBounds.center +
                                         new Vector3(0, 0.5f * PlayableAreaBounds.extents.y, 0);

            // Unity's bool conversion of an object is false when it is null or destroyed, so a
            // stage without visual settings keeps the current lighting and bird count.
            if (visualSettings)
            {
                // Lighting
                if (visualSettings.Lighting is { } lightingSettings)
                {
                    Game.LightingSystem.FadeTo(lightingSettings);
                }

                // Birds
                Game.Birds.TargetBirdAmount = visualSettings.BirdCount;
            }
        }

        /// <summary>
        /// Snaps the lighting, without a fade, to the first lighting preset found while scanning
        /// levels and their stages in order. It then stops.
        /// </summary>
        private void SetFirstLightingPreset()
        {
            // Outside play mode the list is rebuilt with inactive levels included, so every level
            // is scanned.
            if (!Application.isPlaying)
            {
                Levels = LevelRoot.GetComponentsInChildrenSorted<Level>(true).ToList();
            }

            foreach (var level in Levels)
            {
                foreach (var stage in level.Stages)
                {
                    if (stage.VisualSettings?.Lighting is { } lighting)
                    {
                        // Without a Game, the scene is searched for a LightingSystem; if none
                        // exists, the method stops.
                        var lightingSystem = Game != null ? Game.LightingSystem : FindObjectOfType<LightingSystem>();
                        if (lightingSystem is null) return;
                        
                        lightingSystem.SetTo(lighting);
                        return;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Swaps which LevelContainers form the playable area. Containers that leave the area lose
        /// focus and their BoundsChanged subscription, while containers in both lists are skipped
        /// by the first loop. A null new list detaches all old containers.
        /// </summary>
        private void SetPlayableArea(List<LevelContainer> newPlayableArea)
        {
            // Unassign the old envelope assignment
            if (_playableArea != null)
            {
                var oldEnvelopes = newPlayableArea == null
                    ? (IEnumerable<LevelContainer>)_playableArea
                    : _playableArea.Except(newPlayableArea);

                foreach (var envelope in oldEnvelopes)
                {
                    envelope.BoundsChanged -= HandleBoundsChanged;
                    envelope.HasFocus = false;
                }
            }

            _playableArea = newPlayableArea;

            // Assign the new envelope assignment
            if (_playableArea != null)
            {
                foreach (var envelope in _playableArea)
                {
                    // Removing before adding keeps one subscription per container, including
                    // containers carried over from the previous area.
                    envelope.BoundsChanged -= HandleBoundsChanged;
                    envelope.BoundsChanged += HandleBoundsChanged;
                    envelope.HasFocus = true;
                }
            }

            // Make sure the _playableAreaBounds are properly set
            HandleBoundsChanged();
        }

        /// <summary>
        /// Recomputes the cached bounds as the union of all playable-area containers' world bounds.
        /// With no containers, the previous bounds are kept.
        /// </summary>
        private void HandleBoundsChanged()
        {
            if (_playableArea != null && _playableArea.Count > 0)
            {
                _playableAreaBounds = _playableArea[0].GetWorldBounds();

                for (int i = 1; i < _playableArea.Count; i++)
                {
                    var levelContainer = _playableArea[i];
                    _playableAreaBounds.Encapsulate(levelContainer.GetWorldBounds());
                }
            }
        }

        /// <summary>
        /// Builds a save key from the scene name: underscores are removed, the ends trimmed, spaces
        /// turned into hyphens and everything lower-cased, so "Chapter_01 Forest" becomes
        /// "chapter01-forest".
        /// </summary>
        public string SaveName => gameObject.scene.name.Replace("_", "").Trim().Replace(" ", "-").ToLower();

        public bool FastTransition { get; set; }

        #endregion


        #region Private

        /// <summary>
        /// Containers of the current stage's playable area; each is subscribed to BoundsChanged
        /// while it is in this list.
        /// </summary>
        List<LevelContainer> _playableArea;
        LevelContainer _activePlayArea;
        Bounds _playableAreaBounds;

        /// <summary>
        /// Riser instance of the latest transition, held so that TransitionRoutine can stop a
        /// later-stage riser.
        /// </summary>
        EventInstance _riseSound;

        #endregion
    }
}
