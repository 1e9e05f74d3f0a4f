/*
 * Drives an active tutorial: it tracks the current step and objective, and gates input, building,
 * path placement, camera and game speed through the current objective. Objectives complete either
 * from local-player game actions delivered by the event dispatcher or from polling in Update.
 * Completing the last objective of a step starts a coroutine that moves to the next visible step.
 * The player may go back a limited number of steps; old steps show all objectives as done, and
 * returning to the latest step resumes its saved objective index. A periodic coroutine rebuilds
 * the set of objects exempt from input filtering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class TutorialManager : ManagerBehaviour<TutorialManager>, IGameSpeedOverride, IWorldReadyListener
    {
        [GameDataObjectProperty(typeof(Theme))]
        public Theme forceTheme;
        public AiSchedulingStrategy aiSchedulingStrategyOverride;
        
        [SerializeField] private Material _previewMaterial;
        [SerializeField] private TargetIndicatorManager _targetIndicatorManager;
        [SerializeField] private UnityEvent _onActivated;
        
        [SavegameSerialized]
        public bool _isTutorialActive;
        
        /// <summary>
        /// _stepIndex is the step shown; _latestStepIndex is the furthest step reached, which can
        /// be ahead after GoBack.
        /// </summary>
        private int _stepIndex;
        private int _latestStepIndex;
        
        private int _objectiveIndex;
        /// <summary>
        /// Objective index to resume at when returning to the latest step from an older one; reset
        /// to 0 when a step's last objective completes.
        /// </summary>
        private int _objectIndexInLatestStep;

        private TutorialIgnoreInputFiltering[] _ignoreInputFilters;
        /// <summary>
        /// Rebuilt each filtering interval from the marker components; any member passes
        /// CanInteractWith regardless of the objective.
        /// </summary>
        private readonly ICollection<GameObject> _ignoreInputFiltering = new HashSet<GameObject>();

        private double _nextPollingTime;
        [SerializeField] private float _inputFilteringUpdateInterval = 1;
        [SerializeField] private float _pollingInterval = 1;
        [SerializeField] private float _delayBetweenSteps = 0.5f;
        [SerializeField] private float _indicatorsDelay = 1f;
        [SerializeField] private int _maxStepsUserCanGoBack = 1;
        
        public bool isTutorialActive
        {
            get { return _isTutorialActive;}
            set { _isTutorialActive = value;}
        }
        public Tutorial tutorial { get; set; }
        public Material previewMaterial => _previewMaterial;
        
        public TutorialStep step
        {
            get
            {
                if (!tutorial)
                {
                    return null;
                }
                return tutorial.steps[_stepIndex];
            }
        }

        public int stepNumber
        {
            get
            {
                // Counts the visible steps before the current one, so the shown number skips
                // hidden steps; e.g. hide flags [false, true, false] at index 2 give 1 + 1 = 2.
                int result = 1;
                for (int stepIndex = 0; stepIndex < _stepIndex; stepIndex++)
                {
                    if (!tutorial.steps[stepIndex].hide)
                    {
                        result += 1;
                    }
                }
                return result;
            }
        }

        public int stepCount
        {
            get { return tutorial.steps.Length; }
        }
        
        public TutorialObjective objective
        {
            get
            {
                if (!step || _objectiveIndex >= step.objectives.Length)
                {
                    return null;
                }
                return step.objectives[_objectiveIndex];
            }
        }

        public bool tutorialCompleted
        {
            get
            {
                if (!tutorial)
                {
                    return false;
                }
                // Reaching the last step counts as completion: with 5 steps, index 4 or above
                // returns true.
                return _stepIndex >= tutorial.steps.Length - 1;
            }
        }

        public bool waitingToAdvance { get; private set; }
        /// <summary>
        /// With the default limit of 1, the player can go back once from the latest step; after
        /// that the difference is 1, which is no longer below the limit.
        /// </summary>
        public bool canGoBack => _stepIndex > 0 && _latestStepIndex - _stepIndex < _maxStepsUserCanGoBack;
        
        public bool canObjectiveBeInterrupted => !objective || objective.canBeInterrupted;
        public bool isOldStep => _stepIndex < _latestStepIndex;
        
        protected TutorialIgnoreInputFiltering[] ignoreInputFilters
        {
            get
            {
                // The search runs only on first access; ReferenceEquals keeps an empty result
                // cached too, and components created later are not in the array.
                if (ReferenceEquals(_ignoreInputFilters, null))
                {
                    _ignoreInputFilters = Resources.FindObjectsOfTypeAll<TutorialIgnoreInputFiltering>();
                }
                return _ignoreInputFilters;
            }
        }

        public bool CanInteractWith(GameObject target)
        {
            if (!isTutorialActive)
            {
                return true;
            }

            // Exempt objects pass before the objective is consulted; with no current objective,
            // every other object is refused.
            if (_ignoreInputFiltering.Contains(target))
            {
                return true;
            }
            
            return objective && objective.CanInteractWith(target);
        }
        public bool CanBuildAt(int tile, Direction direction)
        {
            if (!isTutorialActive)
            {
                return true;
            }
            BuildBuildingTutorialObjective buildObjective = objective as BuildBuildingTutorialObjective;
            return buildObjective != null && buildObjective.CanBuildAt(tile, direction);
        }
        public bool CanPlacePath(List<int> path)
        {
            if (!isTutorialActive)
            {
                return true;
            }
            PlacePathTutorialObjective pathObjective = objective as PlacePathTutorialObjective;
            return pathObjective != null && pathObjective.CanPlacePath(path);
        }

        public void RemoveInvalidPathTiles(IList<int> path)
        {
            if (!isTutorialActive || !objective)
            {
                return;
            }
            objective.RemoveInvalidPathTiles(path);
        }

        public bool CanToggleCameraMode()
        {
            if (!isTutorialActive)
            {
                return true;
            }
            CameraManipulationTutorialObjective cameraObjective = objective as CameraManipulationTutorialObjective;
            // Only a camera objective whose manipulation is ModeToggle allows toggling the camera
            // mode during the tutorial.
            return cameraObjective && cameraObjective.manipulation == CameraManipulationType.ModeToggle;
        }

        public bool IsCameraLocked(CameraLockOptions lockOptions)
        {
            // Locked only if the objective's lock options include every requested flag; once the
            // final step is reached, nothing is locked.
            return !tutorialCompleted && objective != null && (objective.camera.lockOptions & lockOptions) == lockOptions;
        }
        
        [ContextMenu("Next Tutorial")]
        public void NextTutorial()
        {
            if (GetNextTuorialIndex(out var nextTutorialIndex))
            {
                // The next tutorial is started by a coroutine run on the main menu, which waits
                // one frame after returning before starting it.
                ManagerBehaviour<MainMenu>.instance.ReturnToMainMenuImmediately(
                    (MainMenu mainMenu) => {mainMenu.StartCoroutine(StartNextTutorialAsync(mainMenu, nextTutorialIndex));}
                );
            }
        }
        
        public int GetTutorialIndex()
        {
            if (!MainMenu.instance)
            {
                return -1;
            }
            // Returns -1 when there is no main menu or the current tutorial is not in its list.
            return ManagerBehaviour<MainMenu>.instance.tutorials.IndexOf(ManagerBehaviour<TutorialManager>.instance.tutorial);
        }

        public bool GetNextTuorialIndex(out int nextTutorialIndex)
        {
            nextTutorialIndex = -1;
            int currentTutorialIndex = GetTutorialIndex();
            if (currentTutorialIndex >= 0)
            {
                nextTutorialIndex = currentTutorialIndex + 1;
            }
            return currentTutorialIndex >= 0;
        }

        public bool CanAdvanceTutorial()
        {
            if (waitingToAdvance)
            {
                return false;
            }
            
            if (tutorialCompleted)
            {
                return false;
            }

            // A step with objectives can advance only after every objective is done, that is, once
            // _objectiveIndex has reached the objective count.
            if (step.hasObjectives && _objectiveIndex < step.objectives.Length)
            {
                return false;
            }

            return true;
        }
        
        public void GoBack()
        {
            if (!canGoBack)
            {
                return;
            }
            
            _stepIndex--;
            // Setting the index past the end marks every objective of the old step as done, so
            // objective becomes null and the step can be advanced again.
            _objectiveIndex = step.objectives.Length;
        }
        
        public void AdvanceTutorial(bool forced = false)
        {
            if (!forced && !CanAdvanceTutorial())
            {
                return;
            }

            float delay = 0.0f;
            // The pause between steps applies only when leaving the latest step after it had
            // objectives; replaying old steps, or steps without objectives, advances with no wait.
            if (step.hasObjectives && !isOldStep)
            {
                delay = _delayBetweenSteps;
            }
            StartCoroutine(AdvanceTutorialDelayed(delay));
        }

        public bool IsObjectiveCompleted(TutorialObjective objective)
        {
            int objectiveIndex = Array.IndexOf(step.objectives, objective);
            if (objectiveIndex < 0)
            {
                return false;
            }
            // An objective counts as done once the index has moved past it: with _objectiveIndex
            // 2, objectives 0 and 1 are done. Objectives not in the current step return false.
            return _objectiveIndex > objectiveIndex;
        }
        
        public void RegisterTarget(TutorialObjectiveTarget target)
        {
            _targetIndicatorManager.RegisterTarget(target);
        }
        
        public void UnregisterTarget(TutorialObjectiveTarget target)
        {
            _targetIndicatorManager.UnregisterTarget(target);
        }

        private IEnumerator StartNextTutorialAsync(MainMenu mainMenu, int nextTutorialIndex)
        {
            // Ensure that the scene has been unloaded
            yield return null;
            mainMenu.StartTutorial(nextTutorialIndex);
        }
        
        private IEnumerator AdvanceTutorialDelayed(float delay)
        {
            // While this is set, CanAdvanceTutorial and polling both refuse, so no second advance
            // or completion can start during the delay.
            waitingToAdvance = true;
            if (delay > 0)
            {
                yield return new WaitForSecondsRealtime(delay);
            }
            
            // Skips hidden steps but stops at the last step even if it is hidden, because
            // tutorialCompleted becomes true there.
            do
            {
                _stepIndex++;
            }
            while (!tutorialCompleted && step.hide);
            
            _latestStepIndex = Mathf.Max(_latestStepIndex, _stepIndex);
            
            if (ManagerBehaviour<AnalyticsManager>.instance)
            {
                ManagerBehaviour<AnalyticsManager>.instance.TutorialStep(GetTutorialIndex(), _latestStepIndex);
            }
            
            if (tutorialCompleted)
            {
                tutorial.Complete();
            }

            // An old step is shown with every objective done; back at the latest step, the saved
            // objective index is restored.
            if (isOldStep)
            {
                _objectiveIndex = step.objectives.Length;
            }
            else
            {
                _objectiveIndex = _objectIndexInLatestStep;
            }

            OnObjectiveChanged();
            waitingToAdvance = false;
        }
        
        private void OnObjectiveCompleted()
        {
            if (objective != null)
            {
                objective.OnCompleted();
            }

            // After the last objective of a step, the saved index resets so the next step starts
            // at its first objective, and the step advance begins.
            if (++_objectiveIndex >= step.objectives.Length)
            {
                _objectIndexInLatestStep = 0;
                AdvanceTutorial();
                return;
            }
            _objectIndexInLatestStep = _objectiveIndex;
            OnObjectiveChanged();
        }
        
        private void OnObjectiveChanged()
        {
            // Nothing is activated on old steps or after the last objective, where objective is
            // null.
            if (!objective)
            {
                return;
            }
            objective.OnActivated();
            // The indicator delay scales with the objective's factor, e.g. 1 s times 0.5 hides
            // indicators for half a second.
            _targetIndicatorManager.delay = _indicatorsDelay * objective.indicatorDelay;
        }

        private void OnGameActionPerformed(GameActionPerformedEvent e)
        {
            // Actions by other players never complete objectives.
            if (e.performer != Player.localPlayer)
            {
                return;
            }
            
            if (objective != null && objective.CheckCompleted(e.action))
            {
                OnObjectiveCompleted();
            }
        }
        
        private IEnumerator UpdateInputFilteringAsync()
        {
            var waitUpdateInterval = new WaitForSecondsRealtime(_inputFilteringUpdateInterval);
            while (true)
            {
                // Cleared and rebuilt on each pass, so objects whose marker was destroyed drop out
                // within one interval.
                _ignoreInputFiltering.Clear();
                foreach (TutorialIgnoreInputFiltering filter in ignoreInputFilters)
                {
                    if (!filter)
                    {
                        continue;
                    }
                    UpdateInputFiltering(filter.gameObject, filter.applyToChildren);
                }
                yield return waitUpdateInterval;
            }
        }
        
        private void UpdateInputFiltering(GameObject root, bool applyToChildren)
        {
            _ignoreInputFiltering.Add(root);
            if (!applyToChildren)
            {
                return;
            }

            for (int childIndex = 0; childIndex < root.transform.childCount; childIndex++)
            {
                Transform child = root.transform.GetChild(childIndex);
                // Recurses through every descendant when applyToChildren is set.
                UpdateInputFiltering(child.gameObject, true);
            }
        }
        
        private void PollCurrentObjective()
        {
            // Exceptions from objective code are logged so that polling keeps running on later
            // frames.
            try
            {
                if (!CanPollCurrentObjective())
                {
                    return;
                }

                if (objective.PollObjectiveCompleted())
                {
                    OnObjectiveCompleted();
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Exception in {0}", nameof(PollCurrentObjective));
                Debug.LogException(e);
            }
        }
        
        private bool CanPollCurrentObjective()
        {
            if (waitingToAdvance)
            {
                return false;
            }
            
            if (!objective || !objective.pollingEnabled)
            {
                return false;
            }
            // pollEveryFrame bypasses the shared interval; otherwise at most one poll happens per
            // _pollingInterval of unscaled time, across all objectives.
            if (objective.pollEveryFrame)
            {
                return true;
            }
            float time = Time.unscaledTime;
            if (time > _nextPollingTime)
            {
                _nextPollingTime = time + _pollingInterval;
                return true;
            }
            return false;
        }

        public bool IsValidAiPlayerRegion(Region region)
        {
            // Any region is valid outside a tutorial; during one, the tutorial's world data
            // decides.
            return !isTutorialActive || tutorial.worldData.IsValidAiPlayerRegion(region);
        }

        public bool TryGetAiSchedulingStrategyOverride(out AiSchedulingStrategy schedulingStrategyOverride)
        {
            schedulingStrategyOverride = aiSchedulingStrategyOverride;
            // True only while the tutorial is active and a strategy is assigned.
            return isTutorialActive && !ReferenceEquals(schedulingStrategyOverride, null);
        }
        
        private void Start()
        {
            if (isTutorialActive && ManagerBehaviour<AnalyticsManager>.instance)
            {
                ManagerBehaviour<AnalyticsManager>.instance.TutorialStart(GetTutorialIndex());
            }
            
            // An inactive tutorial starts no filtering coroutine, registers no escape handler and
            // receives no game actions.
            if (!isTutorialActive)
            {
                return;
            }
            StartCoroutine(UpdateInputFilteringAsync());

            // The handler reports the key as handled only while the tutorial is active, and
            // toggles the main menu when it does; it is registered with Int32.MaxValue as its
            // second argument.
            ManagerBehaviour<EscapeControl>.instance.RegisterHandler(() =>
            {
                if (isTutorialActive)
                {
                    ManagerBehaviour<MainMenu>.instance.Toggle();
                    return true;
                }
                return false;
            }, Int32.MaxValue);

            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<GameActionPerformedEvent>(this, OnGameActionPerformed);
            _onActivated.Invoke();
        }

        private void Update()
        {
            PollCurrentObjective();
        }
        
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (isTutorialActive)
            {
                // Runs every time the world becomes ready, including after loading a savegame, and
                // grants each free unlock to the local player.
                foreach (TechTreeUnlock unlock in tutorial.freeUnlocks)
                {
                    Player.localPlayer.techTree.Unlock(unlock);
                }
            }
        }

        public bool OverrideSpeedLevel(int currentSpeedLevel, out int speedLevel)
        {
            // With no objective, pause is false; the speed is set to -1 when pausing and 0
            // otherwise, and the override applies only while the tutorial is active.
            bool pause = objective?.pause ?? false;
            speedLevel = pause ? -1 : 0;
            return isTutorialActive;
        }
    }
}
