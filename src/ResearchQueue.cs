/*
 * Holds an ordered queue of tech tree unlocks whose first entry is the active research, and raises
 * activeUnlockChanged whenever the head changes through Add or Remove. Removing an entry can
 * cascade to every queued unlock that lists the removed one in its requiredUnlocks, and then on to
 * their dependents in turn. For saving, each entry is written as its asset name; loading looks
 * each name up in GameData and swaps in the rebuilt list without raising the event.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class ResearchQueue : ISavegameSerializable
    {
        /// <summary>
        /// Order is significant: index 0 is the active unlock. Add does not reject duplicates.
        /// </summary>
        private List<TechTreeUnlock> _queue = new List<TechTreeUnlock>();

        public int count
        {
            get
            {
                return this._queue.Count;
            }
        }

        /// <summary>
        /// Returns the live list, so edits made through it skip activeUnlockChanged.
        /// </summary>
        public List<TechTreeUnlock> unlocks
        {
            get
            {
                return this._queue;
            }
        }

        public TechTreeUnlock activeUnlock
        {
            get
            {
                if (this._queue.Count == 0)
                {
                    return null;
                }
                return this._queue[0];
            }
        }

        /// <summary>
        /// Receives the new head, which is null once the queue becomes empty.
        /// </summary>
        public event System.Action<TechTreeUnlock> activeUnlockChanged;

        public void Serialize(System.IO.BinaryWriter writer)
        {
            Serializer.SerializeList(writer, this._queue, (System.IO.BinaryWriter w, TechTreeUnlock o) =>
            {
                w.Write(o.name);
            });
        }

        public void Deserialize(System.IO.BinaryReader reader)
        {
            // Replaces the whole list; listeners are not notified of the restored head.
            this._queue = Serializer.DeserializeList<TechTreeUnlock>(reader, (System.IO.BinaryReader r) =>
            {
                return GameData.instance.GetAsset<TechTreeUnlock>(r);
            });
        }

        public void Add(TechTreeUnlock unlock)
        {
            this._queue.Add(unlock);

            // The event fires only when the appended entry is now the head, e.g. [] plus A gives
            // head A and fires, while [A] plus B keeps head A and stays silent.
            if (this.activeUnlock == unlock)
            {
                this.OnActiveUnlockChanged();
            }
        }

        public void Pop(bool removeDescendants = true)
        {
            // Needs a non-empty queue, since index 0 is read directly.
            Remove(this._queue[0], removeDescendants);
        }

        public bool Contains(TechTreeUnlock unlock)
        {
            return this._queue.Contains(unlock);
        }

        private void OnActiveUnlockChanged()
        {
            this.activeUnlockChanged?.Invoke(this.activeUnlock);
        }

        public void Remove(TechTreeUnlock unlock, bool removeDescendants = true)
        {
            int index = this._queue.IndexOf(unlock);

            if (index < 0)
            {
                return;
            }

            this._queue.RemoveAt(index);

            // Raised after RemoveAt so that activeUnlock already reports the new head.
            if (index == 0)
            {
                this.OnActiveUnlockChanged();
            }

            if (!removeDescendants)
            {
                return;
            }

            // Dependents are gathered first and removed in a second loop, because Remove changes
            // _queue and that would break the foreach over it.
            List<TechTreeUnlock> childs = ListPool<TechTreeUnlock>.Get();

            foreach (TechTreeUnlock t in this._queue)
            {
                if (System.Array.IndexOf(t.requiredUnlocks, unlock) >= 0)
                {
                    childs.Add(t);
                }
            }

            foreach (TechTreeUnlock t in childs)
            {
                // This recursive call uses the default removeDescendants of true, so the cascade
                // goes deeper: with [A, B, C], where B requires A and C requires B, Remove(A)
                // removes A, then B, then C, and raises the event each time the head is removed.
                Remove(t);
            }

            ListPool<TechTreeUnlock>.Return(childs);
        }
    }
}
