/*
 * Caches the result of GetComponent<T> the first time Get runs. Later calls return that result,
 * including a null result, until Clear. Because this is a struct, it must be held in a field and
 * called on that field; calling Get on a copy loses the cache.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public struct LazyComponentRef<T>
    {
        private bool _checked;
        private T _component;
        public T Get(Component component)
        {
            if (!_checked)
            {
                _component = component.GetComponent<T>();
                _checked = true;
            }

            return _component;
        }

        public void Clear()
        {
            _component = default(T);
            _checked = false;
        }
    }

}
