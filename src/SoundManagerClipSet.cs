/*
 * Base for ScriptableObject assets mapping string keys to AudioEvents; subclasses fill clips on
 * demand.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public abstract class SoundManagerClipSet : ScriptableObject {        
        protected Dictionary<string, AudioEvent> clips;

        public abstract Dictionary<string, AudioEvent> GetClips();
    }
}
