/*
 * Switches a building's animations and proximity audio on or off together. They run only while the
 * building passes its state-flag test and is visible. Audio sources are collected once in Awake
 * from this object. Animation components are collected again from the visualization whenever it
 * changes, which also randomizes their phases and forces the current state onto them. Periodic
 * checks arrive through CustomUpdate at a randomized interval around averageUpdateInterval, which
 * spreads different buildings' checks over different frames. Between checks, components are
 * touched only when the computed state differs from the one last applied.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class BuildingEffectsChecker : BuildingBehaviour, IVisualizationChangedListener, ICustomUpdateble, IComponentLod
    {
        [FormerlySerializedAs("forceAnimations")]
        public bool forceEffects = true;
        [FormerlySerializedAs("animate")]
        public bool forceEffectsValue = true;
        /// <summary>
        /// When set, newly collected animations start at a random point of their clip instead of in
        /// step.
        /// </summary>
        public bool offsetAnimations = true;
        [FormerlySerializedAs("updateInterval")]
        public float averageUpdateInterval = 1.0f;

        public bool _customZoom;
        [Range(0, 1)]
        public float _minZoom;
        public float minZoom => _minZoom;
        public bool customZoom => _customZoom;
        /// <summary>
        /// Part of the effects condition; it is set from outside this class.
        /// </summary>
        public bool visible { get; set; }

        private List<Behaviour> _animationBehaviours = new List<Behaviour>();
        private List<ProximityBasedAudioSource> _audioSources = new List<ProximityBasedAudioSource>();
        private float _timeToNextUpdate;
        /// <summary>
        /// State last applied to the components. It starts false, so the first unforced check that
        /// finds effects on applies them.
        /// </summary>
        private bool _effectsEnabledLastFrame;

        private void Awake()
        {
            GetComponents(_audioSources);
            _timeToNextUpdate = averageUpdateInterval;
        }

        private void OnEnable()
        {
            ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
            ManagerBehaviour<ComponentLodManager>.instance.Register(this);
        }

        private void OnDisable()
        {
            // Guarded by Unity's truth test so that a missing or destroyed manager is skipped.
            if (ManagerBehaviour<ComponentLodManager>.instance)
                ManagerBehaviour<ComponentLodManager>.instance.UnRegister(this);
        }

        public void CustomUpdate()
        {
            // While the game is paused the countdown is frozen, so no check happens.
            if (ManagerBehaviour<SpeedControls>.instance.isPaused)
                return;
            // Unscaled time, so the game speed setting does not change how often checks run.
            _timeToNextUpdate -= Time.unscaledDeltaTime;
            if (_timeToNextUpdate >= 0f)
                return;
            UpdateEffects();
            // Example: with the default 1.0, the next wait falls between 0.5 and 1.5 seconds and
            // averages 1.0.
            _timeToNextUpdate = averageUpdateInterval * (0.5f + Random.value);
        }

        private bool EffectsEnabled()
        {
            // All three flags go to one state-flag test, and visibility is required as well.
            return building.IsStateFlagSet(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking) && visible;
        }

        private void UpdateEffects(bool forceUpdate = false)
        {
            bool animationsEnabled = EffectsEnabled();
            // Unforced calls do nothing when the state has not changed since the last one applied.
            if (!forceUpdate && animationsEnabled == _effectsEnabledLastFrame)
                return;
            foreach (var animationBehaviour in _animationBehaviours)
                animationBehaviour.enabled = animationsEnabled;
            foreach (var audioSource in _audioSources)
            {
                // Each audio source gets a truth test, since it may have been destroyed after
                // Awake.
                if (audioSource)
                    audioSource.enabled = animationsEnabled;
            }

            _effectsEnabledLastFrame = animationsEnabled;
        }

        public void OnVisualizationChanged(GameObject visualization)
        {
            // Components from the previous visualization no longer apply, so the list starts
            // empty.
            _animationBehaviours.Clear();
            var legacyAnimations = ListPool<Animation>.Get();
            visualization.GetComponentsInChildren(legacyAnimations);
            foreach (Animation animation in legacyAnimations)
            {
                _animationBehaviours.Add(animation);
                // Legacy Animation components without a default clip are still switched on and
                // off, just not offset.
                if (!offsetAnimations || !animation.clip)
                    continue;

                // A random normalized time starts the default clip at a random point of its
                // length.
                AnimationState animationState = animation[animation.clip.name];
                if (animationState)
                    animationState.normalizedTime = Random.value;
            }

            ListPool<Animation>.Return(legacyAnimations);
            var animations = ListPool<Animator>.Get();
            visualization.GetComponentsInChildren(animations);
            foreach (Animator animator in animations)
            {
                _animationBehaviours.Add(animator);
                if (!offsetAnimations)
                    continue;

                // Restarts the current state of layer 0 at a random normalized time.
                animator.Play(animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, Random.value);
            }

            ListPool<Animator>.Return(animations);
            // Forced, so the newly collected components get the state even when it equals the one
            // last applied.
            UpdateEffects(true);
        }

        /// <summary>
        /// Explicit interface members that forward to the MonoBehaviour's own properties.
        /// </summary>
        GameObject ICustomUpdateble.gameObject => gameObject;
        bool ICustomUpdateble.isActiveAndEnabled => isActiveAndEnabled;
    }
}
