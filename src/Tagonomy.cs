/*
 * Models tags that imply other tags, forming a graph that may share or loop links. Tag<T> lets a
 * single tag test or visit its implications, and Tagsonomy<T> wraps an array of tags to test
 * membership or list everything they reach. Tagsonomy's walks use an explicit stack with a visited
 * set, so shared and circular implications are expanded once and the walk ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    public abstract class Tag<T> : ScriptableObject where T : Tag<T>
    {
        public bool onlyImplicit;

        [SerializeField]
        public T[] impliedTags;

        /// <summary>
        /// Checks if this and its implied tags contain the target.
        /// </summary>
        /// <param name="tag">Target tag.</param>
        /// <returns>True, if tag or any of its implied tags is the target.</returns>
        public bool Implies(T tag)
        {
            // Starts from the implied tags only, so a tag implies itself only if a cycle leads
            // back to it.
            return Tagsonomy<T>.Imply(this.impliedTags, tag);
        }

        public void Visit(Action<T> action)
        {
            Visit((T)this, action);
        }

        /// <summary>
        /// Recursive and depth-first, calling action on a tag before its implications; a tag
        /// reachable by two paths is visited once per path.
        /// </summary>
        private void Visit(T tag, Action<T> action)
        {
            action(tag);
            foreach (var implied in tag.impliedTags)
            {
                Visit(implied, action);
            }
        }

        public override string ToString()
        {
            return this.name;
        }
    }

    public class Tagsonomy<T> where T : Tag<T>
    {
        /// <summary>
        /// Holds the array reference passed in, not a copy.
        /// </summary>
        protected T[] tags;

        public Tagsonomy(T[] tagArray)
        {
            tags = tagArray;
        }

        /// <summary>
        /// True if the tag is among the wrapped tags or reached through their implications.
        /// </summary>
        public bool HasTag(T tag)
        {
            return Tagsonomy<T>.Imply(tags, tag);
        }

        /// <summary>
        /// Checks if the given tags imply the target.
        /// </summary>
        /// <param name="given">Given tags.</param>
        /// <param name="target">Target tag.</param>
        /// <returns>True, if any of the given tags imply the target.</returns>
        public static bool Imply(IEnumerable<T> given, T target)
        {
            // Direct match returns before any traversal.
            if (given.Contains(target))
            {
                return true;
            }

            Stack<T> pending = new Stack<T>();
            HashSet<T> visited = new HashSet<T>();

            foreach (var tag in given)
            {
                // Null entries in the given tags are skipped.
                if (tag != null)
                    pending.Push(tag);
            }

            while (pending.Count > 0)
            {
                var tag = pending.Pop();

                if (tag == target)
                {
                    return true;
                }

                // Stops cycles: with A implying B and B implying A, each is expanded once and the
                // search ends.
                if (visited.Contains(tag))
                {
                    continue;
                } 
                else
                {
                    visited.Add(tag);
                    foreach (var t in tag.impliedTags)
                    {
                        pending.Push(t);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the implied tags.
        /// </summary>
        /// <returns>The tags.</returns>
        public T[] GetTags()
        {
            // Returns the wrapped tags plus every tag they imply, each once and in no guaranteed
            // order; tags [Steel] where Steel implies Metal give Steel and Metal.
            HashSet<T> visited = new HashSet<T>();
            Stack<T> pending = new Stack<T>();

            foreach (T tag in tags)
            {
                if (tag != null)
                    pending.Push(tag);
            }

            while (pending.Count > 0)
            {
                var tag = pending.Pop();

                if (visited.Contains(tag))
                {
                    continue;
                }
                else
                {
                    visited.Add(tag);
                    foreach (var t in tag.impliedTags)
                    {
                        pending.Push(t);
                    }
                }
            }

            return visited.ToArray();
        }
    }
}
