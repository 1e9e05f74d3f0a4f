using UI.Models;

namespace ProjectAutomata {
    public abstract class ConstructionBarMenuEntryViewModel : IConstructionBarMenuEntry {
        public virtual UnityEngine.Sprite image => null;

        /// <summary>
        /// Defaults to the normal image, desaturated, unless a subclass overrides either.
        /// </summary>
        public virtual UnityEngine.Sprite lockedImage => image;

        public virtual bool desaturateLockedImage => true;

        public virtual string name => string.Empty;

        public virtual string description => string.Empty;

        public virtual string cost => string.Empty;

        public virtual bool isActive => true;

        public virtual bool isLocked => false;


        public abstract void Invoke();
    }
}
