/*
 * Drives the level-select map, which is a graph of OverworldNode children keyed by level id,
 * together with a follow target tracked by a Cinemachine framing transposer, a label, a play
 * button and clouds. Init must run first, because it builds the node lookup, the follow target and
 * the transposer reference that the other methods rely on. OpenAtLevel starts a coroutine that
 * fades in, focuses the camera, recomputes which nodes are locked and selects a node. After that,
 * input methods pan the free camera, step between nodes or switch among three zoom levels, and
 * ZoomInOrCloseAndStartLevel hands the selected level to the game. Public input methods do nothing
 * while the overworld is inactive or InTransition, a flag set during opening, zoom tweens and
 * leaving for a level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using MEC;
using Ixbelor.Utils;
using PlantsGame.Achievements;
using PlantsGame.Lighting;
using PlantsGame.Saving;
using UnityEngine;

namespace PlantsGame.Levels {
    public class Overworld : MonoBehaviour {
        public event Action Closed;
        public event Action Opened;

        public const float RadiusMargin = 2;
        
        [SerializeField]
        private LightingPresetBuiltIn _lightingPreset;
        [SerializeField]
        private OverworldNode _nodePrefab;
        [SerializeField]
        private OverworldConnection _connectionPrefab;
        [SerializeField]
        private TMPro.TMP_Text _label;
        [SerializeField]
        private OverworldPlayButton _playButton;
        [SerializeField]
        private Transform _graphParent;
        [SerializeField]
        private CinemachineVirtualCamera _navigationCamera;
        [SerializeField]
        private CinemachineVirtualCamera _overviewCamera;
        [SerializeField]
        private float _cameraDistanceClose = 100;
        [SerializeField]
        private float _cameraDistanceFar = 200;
        [SerializeField]
        private ParticleSystem _clouds;

        /// <summary>
        /// Nodes whose level is currently shown; LoadLevelsNearSelectedNode keeps it in sync, and
        /// it is emptied whenever levels are hidden.
        /// </summary>
        private readonly List<OverworldNode> _nodesWithVisibleLevel = new();
        /// <summary>
        /// Scratch set rebuilt from scratch on every RefreshNodeUnlockedState call.
        /// </summary>
        private readonly HashSet<string> _unlockedLevels = new();
        /// <summary>
        /// Reused buffer for LoadLevelsNearSelectedNode, so no new list is allocated per call.
        /// </summary>
        private readonly List<OverworldNode> _nodeCache = new();
        
        private Dictionary<string, OverworldNode> _nodes; 
        
        /// <summary>
        /// Point the navigation camera follows; moving it is how the camera is panned or parked on
        /// a node.
        /// </summary>
        private Transform _followTarget;
        private CinemachineFramingTransposer _transposer;
        private OverworldNode _selectedNode;
        /// <summary>
        /// True while the focus is parked on the selected node; Update then skips both the
        /// closest-node search and the distance pull.
        /// </summary>
        private bool _cameraLockedToNode = true;
        private float _selectClosestNodeTimeout;
        private bool _shouldSelectClosestNode;
        /// <summary>
        /// 0 is close, 1 is far and 2 is the overview camera; SetZoomLevel clamps to this range.
        /// </summary>
        private int _zoomLevel;
        
        private Material _cloudParticleMaterial;

        /// <summary>
        /// Ranges from 0 to 1 and is read by nodes and connections when SetUIAlpha asks them to
        /// refresh.
        /// </summary>
        public float GlobalUIAlpha { get; private set; }
        /// <summary>
        /// Tweened value between 0 and 2 that trails _zoomLevel; nodes and connections read it to
        /// scale their visuals.
        /// </summary>
        public float ZoomLevelControl { get; private set; }

        public bool Active { get; private set; }
        public bool InTransition { get; private set; }

        private void Update() {
            if (_cameraLockedToNode || InTransition) {
                return;
            }
            var cameraFocus = GetCameraFocus();
            var now = Time.time;
            // After free camera movement, picks the unlocked node nearest the focus by
            // straight-line distance, at most once every 0.2 seconds. SelectNode is called without
            // locking, so the camera keeps its free position.
            if (_shouldSelectClosestNode && now > _selectClosestNodeTimeout) {
                var closestDistance = float.PositiveInfinity;
                OverworldNode closestNode = null;
                foreach (var (_, node) in _nodes) {
                    if (node.Completion == LevelCompletion.Locked) {
                        continue;
                    }
                    var distance = Vector3.Distance(node.transform.position, cameraFocus);
                    if (distance < closestDistance) {
                        closestDistance = distance;
                        closestNode = node;
                    }
                }
                if (closestNode != null) {
                    SelectNode(closestNode, false);
                }
                _shouldSelectClosestNode = false;
                _selectClosestNodeTimeout = now + 0.2f;
            }
            if (_selectedNode == null) {
                return;
            }
            // Pulls the camera back when it drifts more than 105 units (the 100 unit limit and a 5
            // unit margin) from the selected node. The pull speed grows with the excess distance:
            // at 150 units the focus moves 45 units per second toward the node.
            var toTarget = _selectedNode.transform.position - cameraFocus;
            var distanceToTarget = toTarget.magnitude;
            const float DistanceLimit = 100;
            if (distanceToTarget > DistanceLimit + 5) {
                var direction = toTarget / distanceToTarget;
                direction *= distanceToTarget - DistanceLimit - 5;
                cameraFocus += direction * Time.deltaTime;
                SetCameraFocus(cameraFocus);
            }
        }

        public void Init() {
            // ToDictionary throws when two nodes share a level id, so every id must be unique.
            _nodes = GetComponentsInChildren<OverworldNode>()
                .ToDictionary(n => n.LevelInfo.Id, n => n);
            gameObject.SetActive(false);
            _transposer = _navigationCamera.GetCinemachineComponent<CinemachineFramingTransposer>();
            _navigationCamera.gameObject.SetActive(false);
            _transposer.m_CameraDistance = _cameraDistanceClose;
            // The follow target is created here and parented to the overworld, so it is
            // deactivated along with it.
            _followTarget = new GameObject("Overworld Camera Follow Target").transform;
            _followTarget.SetParent(transform);
            _navigationCamera.Follow = _followTarget;
            _label.text = "";
            _playButton.SetVisible(false, true);
            // SetZoomLevelControl later edits this shared material's colour, which changes every
            // renderer that uses it.
            _cloudParticleMaterial = _clouds.GetComponent<ParticleSystemRenderer>().sharedMaterial;
            SetUIAlpha(0);
        }

        public void OpenAtLevel(Level level) {
            Active = true;
            // InTransition is set before the coroutine starts, so input is ignored until
            // OpenAtLevelInternal finishes.
            InTransition = true;
            gameObject.SetActive(true);
            Opened?.Invoke();
            Timing.RunCoroutine(OpenAtLevelInternal(level));
        }

        public void Navigate(Vector2 direction) {
            if (!Active || InTransition) {
                return;
            }
            // Only steps to a neighbour that exists and is not locked; otherwise the selection
            // stays as it is.
            var node = _selectedNode.FindNodeInDirection(direction);
            if (node != null && node.Completion != LevelCompletion.Locked) {
                RuntimeManager.PlayOneShot(Configs.Sound.OverworldNavigate);
                SelectNode(node);
            }
        }

        public void OnNodeClicked(OverworldNode node) {
            if (!Active || InTransition) {
                return;
            }
            if (Main.InputHandler.CurrentClickConsumed) {
                return;
            }
            // While zoomed out, a click selects the node and zooms back in; once close, clicking
            // the already selected node enters its level.
            if (_zoomLevel > 0) {
                SelectNode(node);
                SetZoomLevel(0);
                return;
            }
            if (node == _selectedNode) {
                ZoomInOrCloseAndStartLevel();
            } else {
                SelectNode(node);
            }
        }

        /// <summary>
        /// Hides shown levels without animation and deactivates everything in one frame, unlike the
        /// timed exit in ZoomInOrCloseAndStartLevel.
        /// </summary>
        public void CloseInstant() {
            SelectNode(null);
            foreach (var node in _nodesWithVisibleLevel) {
                node.HideLevel(instant: true);
            }
            _nodesWithVisibleLevel.Clear();
            _playButton.SetVisible(false, true);
            gameObject.SetActive(false);
            _overviewCamera.gameObject.SetActive(false);
            _navigationCamera.gameObject.SetActive(false);
            Active = false;
            Stats.Set(Stat.InOverworld, false);
            Closed?.Invoke();
        }

        public void ZoomInOrCloseAndStartLevel() {
            if (!Active || InTransition) {
                return;
            }
            // Above zoom level 0, the confirm action only zooms back in.
            if (_zoomLevel > 0) {
                SetZoomLevel(0);
                return;
            }
            if (_selectedNode == null || !_selectedNode.IsLevelReady) {
                return;
            }
            // The selected node's level stays visible because it is the level being entered; all
            // other shown levels are hidden.
            foreach (var node in _nodesWithVisibleLevel) {
                if (node != _selectedNode) {
                    node.HideLevel();
                }
            }
            RuntimeManager.PlayOneShot(Configs.Sound.OverworldEnterLevel);
            _nodesWithVisibleLevel.Clear();
            FadeUI(0);
            _playButton.SetVisible(false);
            _clouds.Stop();
            Active = false;
            Stats.Set(Stat.InOverworld, false);
            InTransition = true;
            _navigationCamera.gameObject.SetActive(false);
            var levelInfo = _selectedNode.LevelInfo;
            Main.Game.GoToLevel(levelInfo, null);
            // Input stays blocked and the object stays active for 1.5 seconds so the fades and
            // camera change can finish, unless the overworld was opened again meanwhile.
            Timing.CallDelayed(1.5f, () => {
                if (Active) {
                    return;
                }
                InTransition = false;
                gameObject.SetActive(false);
            });
            // Cleared last because the level info above is read from the selected node.
            _selectedNode.Selected = false;
            _selectedNode = null;
            Closed?.Invoke();
        }

        public void MoveCamera(Vector2 velocity, bool isDrag = false) {
            if (!Active || InTransition) {
                return;
            }
            // The overview level uses its own camera, so panning is disabled there.
            if (_zoomLevel == 2) {
                return;
            }
            velocity *= Time.deltaTime;
            // The camera's rotation turns the velocity into world space. Only x and z are applied
            // below, so the focus keeps its height, and movement along z is scaled by 1.5.
            var move = _navigationCamera.transform.TransformDirection(velocity);
            move.z *= 1.5f;
            if (isDrag) {
                // This is the world height visible at the camera distance. With distance 100 and a
                // 60 degree field of view it is 2 * 100 * tan(30°) ≈ 115.5, so a drag velocity of
                // 0.1 moves the focus about 11.5 units per second against the drag direction.
                var height = 2 * _transposer.m_CameraDistance * Mathf.Tan(_navigationCamera.m_Lens.FieldOfView * 0.5f * Mathf.Deg2Rad);
                move *= -height;
            }
            else {
                move *= Configs.Game.GamepadMoveOverworldSpeed;
                if (_zoomLevel > 0) {
                    // At zoom level 1, gamepad panning is multiplied by far over close distance,
                    // which is 2 with the defaults of 200 and 100.
                    move *= _cameraDistanceFar / _cameraDistanceClose;
                }
            }
            var focus = GetCameraFocus();
            focus.x += move.x;
            focus.z += move.z;
            SetCameraFocus(focus);
            // Update then picks the nearest node once its 0.2 second throttle allows.
            _shouldSelectClosestNode = true;
        }
        
        public void Zoom(float zoom) {
            if (!Active || InTransition) {
                return;
            }
            // Negative input zooms out to a higher level and positive input zooms in; SetZoomLevel
            // clamps the result at 0 and 2.
            if (zoom < 0) {
                SetZoomLevel(_zoomLevel + 1);
            }
            else if (zoom > 0) {
                SetZoomLevel(_zoomLevel - 1);
            }
        }

        private void SetZoomLevel(int value) {
            if (InTransition) {
                return;
            }
            value = Mathf.Clamp(value, 0, 2);
            if (_zoomLevel != value) {
                // Input is blocked for the 1 second tween plus 0.5 seconds of wait; when the level
                // is back at 0, nearby levels load only after that.
                InTransition = true;
                _zoomLevel = value;
                var sequence = DOTween.Sequence();
                // Tweens ZoomLevelControl toward the integer level through SetZoomLevelControl,
                // which drives the camera distance, the cloud fade and the node visuals.
                sequence.Append(DOTween.To(() => ZoomLevelControl, SetZoomLevelControl, value, 1.0f))
                    .SetEase(Ease.Linear);
                sequence.AppendInterval(0.5f);
                sequence.OnComplete(() => {
                    InTransition = false;
                    if (_zoomLevel == 0) {
                        LoadLevelsNearSelectedNode();
                    }
                });
                _overviewCamera.gameObject.SetActive(value == 2);
                if (value == 2) {
                    // At the overview level the clouds stop emitting but keep their live
                    // particles; the other levels reactivate the clouds and play them.
                    _clouds.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
                else {
                    _clouds.gameObject.SetActive(true);
                    _clouds.Play();
                }
                if (value == 0) {
                    if (_selectedNode != null) {
                        SetCameraFocusOnNode(_selectedNode);
                    }
                }
                else {
                    // Any zoomed-out level hides every level preview.
                    HideAllLevels();
                }
            }
        }
        
        public void RefreshLevelVisibility() {
            // The current selection is passed as the node that must stay unlocked.
            RefreshNodeUnlockedState(_selectedNode);
            if (_zoomLevel == 0) {
                LoadLevelsNearSelectedNode();
            }
        }

        public void OnNodePointerEnter(OverworldNode overworldNode) {
            ChangeLabelText(overworldNode);
        }

        public void OnNodePointerExit(OverworldNode node) {
            ChangeLabelText(_selectedNode);
        }
        
        /// <summary>
        /// Selecting a locked node only sets _selectedNode and the label, with no highlight, camera
        /// move, lighting or level loading. Passing null clears the selection the same way.
        /// </summary>
        private void SelectNode(OverworldNode nodeToSelect, bool lockCamera = true) {
            if (!Active || InTransition) {
                return;
            }
            if (_selectedNode != nodeToSelect) {
                if (_selectedNode != null) {
                    _selectedNode.Selected = false;
                    // Leaving a node frees the camera; lockCamera below decides whether the camera
                    // is parked on the new node.
                    _cameraLockedToNode = false;
                }
                _selectedNode = nodeToSelect;
                ChangeLabelText(nodeToSelect);
                if (nodeToSelect == null) {
                    return;
                }
                if (nodeToSelect.Completion == LevelCompletion.Locked) {
                    return;
                }
                _cameraLockedToNode = lockCamera;
                if (lockCamera) {
                    SetCameraFocusOnNode(_selectedNode);
                }
                _selectedNode.Selected = true;
                _playButton.MoveTo(_selectedNode);
                _clouds.transform.position = _selectedNode.transform.position;
                var levelInfo = _selectedNode.LevelInfo;
                var lightingPreset = levelInfo.Chapter.OverworldLightingPreset;
                if (lightingPreset != null) {
                    var cloudsMain = _clouds.main;
                    // The cloud colour is the chapter's sky colour at 0.5, brightened by 1.2.
                    cloudsMain.startColor = lightingPreset.SkyColor(0.5f) * 1.2f;
                    Main.LightingSystem.FadeTo(lightingPreset, 1f);
                }
                // Level previews load only at the close zoom level.
                if (_zoomLevel == 0) {
                    LoadLevelsNearSelectedNode();
                }
            }
        }
        
        private IEnumerator<float> OpenAtLevelInternal(Level level) {
            // Entering from a level past its first stage, or from a level with no node, fades
            // through black first.
            var goingInGame = !level.AtFirstStage;
            if (!_nodes.TryGetValue(level.LevelId, out var nodeToSelect)) {
                // Fallback order is the node of the given level, then the last played level, then
                // the first node found among the children.
                if (string.IsNullOrEmpty(GlobalProgress.LastPlayedLevel) || !_nodes.TryGetValue(GlobalProgress.LastPlayedLevel, out nodeToSelect)) {
                    nodeToSelect = GetComponentInChildren<OverworldNode>();
                }
                // The brain stays disabled until the navigation camera has been placed and
                // activated below.
                Main.MainCamera.GetComponent<CinemachineBrain>().enabled = false;
                goingInGame = true;
            }
            if (goingInGame) {
                Main.UI.FadeInOverlay(0.65f, Color.black);
                yield return Timing.WaitForSeconds(0.7f);
                Main.UI.FadeOutOverlay(0.5f);
            }
            level.ShowOverworldPreview();
            _clouds.gameObject.SetActive(true);
            Main.Birds.TargetBirdAmount = 0;
            // Uses the chapter's preset when it has one, otherwise the serialized default.
            Main.LightingSystem.FadeTo(level.Info.Chapter.OverworldLightingPreset ?? _lightingPreset, 1f);
            SetCameraFocusOnNode(nodeToSelect);
            _navigationCamera.gameObject.SetActive(true);
            Main.MainCamera.GetComponent<CinemachineBrain>().enabled = true;
            yield return Timing.WaitForSeconds(1.5f);
            // The UI alpha is reset to 0, so the UI fades in from invisible after the camera has
            // had 1.5 seconds to settle.
            GlobalUIAlpha = 0;
            FadeUI(1);
            _navigationCamera.LookAt = null;
            // This flag must be cleared before SelectNode, which ignores calls during a
            // transition. Locks must also be refreshed first, because SelectNode does not
            // highlight locked nodes.
            InTransition = false;
            Stats.Set(Stat.InOverworld, true);
            RefreshNodeUnlockedState(nodeToSelect);
            SelectNode(nodeToSelect);
        }
        
        private Vector3 GetCameraFocus() {
            return _followTarget.position;
        }

        private void SetCameraFocus(Vector3 position) {
            // Zero damping lets manual moves follow with no lag, and the camera counts as free
            // from then on.
            _transposer.m_XDamping = _transposer.m_YDamping = _transposer.m_ZDamping = 0;
            _followTarget.position = position;
            _cameraLockedToNode = false;
        }

        private void SetCameraFocusOnNode(OverworldNode node) {
            // Damping of 1 lets the camera glide to the node, and the camera counts as locked so
            // Update leaves it there.
            _transposer.m_XDamping = _transposer.m_YDamping = _transposer.m_ZDamping = 1;
            _followTarget.position = node.transform.position;
            _cameraLockedToNode = true;
        }

        private void FadeUI(float value) {
            // Fades over 1 second through SetUIAlpha, so nodes and the label update on every step.
            DOTween.To(() => GlobalUIAlpha, SetUIAlpha, value, 1);
        }

        private void ChangeLabelText(OverworldNode node) {
            // Null shows a single space rather than empty text.
            if (node == null) {
                ChangeLabelText(" ");
            }
            else {
                // The chapter title is localized asynchronously, so the label changes only when
                // the lookup completes.
                node.LevelInfo.Chapter.Title.GetLocalizedStringAsync().Completed += handle => {
                    ChangeLabelText(handle.Result + " " + node.LevelInfo.DisplayCode);
                };
            }
            return;
            void ChangeLabelText(string text) {
                // Killing the label's tweens stops an earlier change from finishing over this one.
                // The text is swapped after a 0.2 second fade-out and then faded in over 0.65
                // seconds.
                DOTween.Kill(_label);
                var sequence = DOTween.Sequence().SetTarget(_label);
                sequence.Append(_label.DOFade(0, 0.2f));
                sequence.AppendCallback(() => {
                    _label.text = text;
                });
                sequence.Append(_label.DOFade(1, 0.65f));
            }
        }
        
        private void SetUIAlpha(float v) {
            GlobalUIAlpha = v;
            foreach (var (_, node) in _nodes) {
                node.RefreshUIAlpha();
            }
            _label.alpha = v;
        }
        
        private void SetZoomLevelControl(float v) {
            ZoomLevelControl = v;
            // Mathf.Lerp clamps t to the range 0 to 1, so the distance reaches the far value at 1
            // and stays there at level 2.
            _transposer.m_CameraDistance = Mathf.Lerp(_cameraDistanceClose, _cameraDistanceFar, v);
            // Cloud alpha is 1 up to a control value of 1 and 0 from 1.2 on; at 1.1 it is 0.5.
            var col = new Color(1, 1, 1, Mathf.InverseLerp(1.2f, 1, v));
            _cloudParticleMaterial.color = col;
            foreach (var (_, node) in _nodes) {
                node.RefreshZoomLevel();
            }
        }

        private void RefreshNodeUnlockedState(OverworldNode nodeToSelect) {
            // The unlocked set is the saved unlocked levels, minus completed ones, plus every
            // level a completed level connects to. For example, completing A when A connects to B
            // and C unlocks B and C.
            _unlockedLevels.Clear();
            _unlockedLevels.UnionWith(GlobalProgress.UnlockedLevels);
            foreach (var levelId in GlobalProgress.CompletedLevels) {
                if (Configs.Chapters.TryFindLevelInfo(levelId, out var levelInfo)) {
                    _unlockedLevels.Remove(levelInfo.Id);
                    foreach (var other in levelInfo.ConnectsTo) {
                        _unlockedLevels.Add(other.Id);
                    }
                }
            }
            // The first level of the first main chapter and the node being selected are always
            // unlocked.
            var first = Configs.Chapters.MainChapters[0].Levels[0];
            _unlockedLevels.Add(first.Id);
            _unlockedLevels.Add(nodeToSelect.LevelInfo.Id);
            foreach (var (_, node) in _nodes) {
                // Completed takes precedence over unlocked, and the current selection counts as
                // unlocked even if nothing else unlocks it.
                if (GlobalProgress.CompletedLevels.Contains(node.LevelInfo.Id)) {
                    node.SetCompletion(LevelCompletion.Completed);
                }
                else if (_unlockedLevels.Contains(node.LevelInfo.Id) || node == _selectedNode) {
                    node.SetCompletion(LevelCompletion.Unlocked);
                }
                else {
                    node.SetCompletion(LevelCompletion.Locked);
                }
            }
            // Connection visibility is set in a separate pass, after every node has its final
            // state.
            foreach (var (_, node) in _nodes) {
                node.SetConnectionVisibility();
            }
        }
        
        private void LoadLevelsNearSelectedNode() {
            _nodeCache.Clear();
            // Requires a selected node. Gathers the nodes within distance 2 of it and drops the
            // locked ones. The callbacks then hide the levels of nodes leaving the visible list
            // and show those of nodes entering it.
            _selectedNode.GetNodesWithinDistance(2, _nodeCache);
            _nodeCache.RemoveAll(n => n.Completion == LevelCompletion.Locked);
            _nodesWithVisibleLevel.ReplaceContents(_nodeCache, removed => {
                removed.HideLevel();
            }, added => {
                added.ShowLevel();
            });
        }
        
        private void HideAllLevels() {
            // Hides with animation, unlike CloseInstant.
            foreach (var node in _nodesWithVisibleLevel) {
                node.HideLevel();
            }
            _nodesWithVisibleLevel.Clear();
        }
    }
}
