/*
 * Base for timed animations; subclasses apply them by overriding Animate, which receives an eased
 * 0–1 value. Playback starts from Awake, Start or OnEnable, or when Play or Restart is called.
 * Update advances a normalized time by scaled or unscaled delta time, and when it reaches 1 it
 * runs the configured stop action, then OnStop and onStopEvent. A normalized time of 1 means idle,
 * which is why it starts there.
 */
using System;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace ProjectAutomata
{
    public abstract class AnimationComponent : MonoBehaviour
    {
        /// <summary>
        /// Picks the lifecycle callback that calls Play; Manual leaves starting to callers.
        /// </summary>
        [Serializable]
        public enum StartType
        {
            Manual,
            Awake,
            Start,
            OnEnable
        }

        [Serializable]
        public enum StopActionType
        {
            None,
            DisableSelf,
            DisableGameObject,
            DestroySelf,
            DestroyGameObject
        }

        [Serializable]
        public enum AnimationType
        {
            FromTo,
            From,
            To
        }

        public float          duration      = 1f;
        public EaseType       easeType;
        public StopActionType stopAction;

        public event Action onStopEvent;
        public event Action onStartEvent;

        public AnimationType animationType;
        public StartType     startType;
        public bool          useScaledTime;

        private float speed;
        private float normalizedTime = 1f;
        private bool  initialized;

        public bool isPlaying => normalizedTime >= 0f && normalizedTime < 1f;

        protected abstract void Initialize();

        protected abstract void Animate(float normalizedTime);

        private void OnValidate() => UpdateSpeed();

        private void Awake()
        {
            UpdateSpeed();
            InitializeInternal();

            if (startType == StartType.Awake)
            {
                Play();
            }
        }

        private void Start()
        {
            if (startType == StartType.Start)
            {
                Play();
            }
        }

        private void OnEnable()
        {
            if (startType == StartType.OnEnable)
            {
                Play();
            }
        }

        /// <summary>
        /// Speed is progress per second, the reciprocal of duration: a 2 second duration advances
        /// 0.5 per second.
        /// </summary>
        private void UpdateSpeed() => this.speed = 1f / Mathf.Max(this.duration, float.MinValue);

        private void Update()
        {
            if (this.normalizedTime >= 1f)
            {
                return;
            }
            // With duration 0.5 (speed 2) and a 0.1 s frame, time moves up by 0.2; Clamp01 stops
            // the last frame from overshooting, so the final step lands exactly on 1.
            float newTime = Mathf.Clamp01(this.normalizedTime +
                                          (!this.useScaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * this.speed);
            this.Animate(EasingHelper.Ease(this.easeType, 0f, 1f, newTime));
            // The stop handling runs before normalizedTime is stored, so isPlaying still reads
            // true inside OnStop and onStopEvent.
            if (newTime >= 1f)
                this.OnStopInternal();
            this.normalizedTime = newTime;
        }

        /// <summary>
        /// Initialize runs on every start of playback here, in addition to the single call from
        /// Awake, so it must tolerate repeated calls.
        /// </summary>
        private void OnStartInternal()
        {
            this.Initialize();
            this.OnStart();
            Action onStartEvent = this.onStartEvent;
            
            if (onStartEvent == null)
                return;
            
            onStartEvent();
        }

        private void OnStopInternal()
        {
            switch (this.stopAction)
            {
                case StopActionType.DisableSelf:
                    this.enabled = false;
                    break;
                case StopActionType.DisableGameObject:
                    this.gameObject.SetActive(false);
                    break;
                case StopActionType.DestroySelf:
                    UnityEngine.Object.Destroy(this);
                    break;
                case StopActionType.DestroyGameObject:
                    UnityEngine.Object.Destroy(this.gameObject);
                    break;
            }

            this.OnStop();
            Action onStopEvent = this.onStopEvent;
            if (onStopEvent == null)
                return;
            onStopEvent();
        }

        /// <summary>
        /// Unlike Play, this interrupts a running animation: Stop applies the end frame and calls
        /// OnStop, then playback restarts from 0.
        /// </summary>
        public void Restart()
        {
            if (this.isPlaying)
                this.Stop();
            this.normalizedTime = 0.0f;
            this.OnStartInternal();
            this.Animate(0.0f);
        }

        /// <summary>
        /// Ignored while already playing; otherwise rewinds to 0, fires the start handling and
        /// draws the first frame at once rather than waiting for Update.
        /// </summary>
        public void Play()
        {
            if (this.normalizedTime < 1f)
                return;
            this.normalizedTime = 0.0f;
            this.OnStartInternal();
            this.Animate(0.0f);
        }

        /// <summary>
        /// Ends playback early, optionally snapping to the end frame. Only OnStop runs; the stop
        /// action and onStopEvent fire only when Update reaches the end.
        /// </summary>
        public void Stop(bool applyAnimation = true)
        {
            if (this.normalizedTime >= 1f)
                return;
            if (applyAnimation)
                this.Animate(1f);
            this.normalizedTime = 1f;
            this.OnStop();
        }

        // ReSharper disable once InconsistentNaming
        private void InitializeInternal()
        {
            if (this.initialized)
                return;
            this.initialized = true;
            this.Initialize();
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        /// <summary>
        /// If this object or an ancestor carries AnimationComponentTarget, T is looked up only on
        /// the nearest such object and may be null; otherwise the search covers this object, then
        /// its parents.
        /// </summary>
        protected T FindTarget<T>() where T : UnityEngine.Object
        {
            T obj = default(T);
            AnimationComponentTarget parent;
            if ((parent = GetComponentInParent<AnimationComponentTarget>()) != null)
                obj = parent.GetComponent<T>();
            else
            {
                obj = GetComponent<T>();
                if (!obj)
                    obj = GetComponentInParent<T>();
            }

            return obj;
        }
    }
}
