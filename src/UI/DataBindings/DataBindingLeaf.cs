using System;
using UnityEngine;

namespace UI.DataBindings
{
    /// <summary>
    /// Reads the value of its binding (the bound object itself, or targetField of it) every
    /// updateInterval seconds of real time and hands it to UpdateLeaf.
    /// </summary>
    public abstract class DataBindingLeaf : MonoBehaviour
    {
        /// <summary>
        /// Found in the parents on Awake when not set.
        /// </summary>
        public DataBinding dataBinding;

        /// <summary>
        /// Null or empty binds the bound object itself.
        /// </summary>
        public SerializableFieldPropertyInfo targetField;

        public float updateInterval = 0.1f;

        [NonSerialized] public object cachedObject;

        private float _nextUpdateTime;

        /// <summary>
        /// Spreads the first update of many leaves over one interval.
        /// </summary>
        protected virtual bool _randomUpdateOffset
        {
            get { return true; }
        }

        public Type targetType
        {
            get
            {
                if (targetField != null && !targetField.IsNull())
                    return targetField.fieldPropertyType;
                return dataBinding == null || dataBinding.targetType == null ? null : dataBinding.targetType.type;
            }
        }

        public virtual void Awake()
        {
            if (dataBinding == null)
                dataBinding = GetComponentInParent<DataBinding>();
        }

        public virtual void OnEnable()
        {
            _nextUpdateTime = _randomUpdateOffset ? Time.unscaledTime + UnityEngine.Random.value * updateInterval : 0f;
        }

        public void Update()
        {
            if (Time.unscaledTime < _nextUpdateTime)
                return;

            _nextUpdateTime = Time.unscaledTime + updateInterval;
            _Update();
        }

        /// <summary>
        /// Updates now; with resetTimer the next timed update waits a whole interval.
        /// </summary>
        public void ForceUpdate(bool resetTimer = true)
        {
            if (resetTimer)
                _nextUpdateTime = Time.unscaledTime + updateInterval;
            _Update();
        }

        protected void _Update()
        {
            cachedObject = ReadValue();
            UpdateLeaf();
        }

        private object ReadValue()
        {
            if (dataBinding == null)
                return null;

            object root = dataBinding.cachedObject;
            if (targetField == null || targetField.IsNull())
                return root;

            // A direct static binding has no object; its leaves read static members.
            bool isStatic = dataBinding is DataBindingStaticRoot && ((DataBindingStaticRoot) dataBinding).isStaticDirectBinding;
            return root == null && !isStatic ? null : targetField.ExtractValue(root);
        }

        protected abstract void UpdateLeaf();

        public virtual bool AcceptsType(Type type)
        {
            return true;
        }
    }
}
