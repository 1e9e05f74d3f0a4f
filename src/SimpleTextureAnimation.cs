/*
 * Cycles a SpriteRenderer through a sprite array in a coroutine, at a frame rate drawn at random
 * between the min and max on Start, so copies don't animate in lockstep.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class SimpleTextureAnimation:MonoBehaviour {
        [Header("Config")]
        public Sprite[] sprites;
        public SpriteRenderer spriteRenderer;
        public float minAnimationFps = 4;
        public float maxAnimationFps = 6;

        [Header("Debug")]
        public float animationFps = 5;

        public void Start() {
            animationFps = Random.Range(minAnimationFps, maxAnimationFps);
            StartCoroutine(AnimationRoutine());
        }

        IEnumerator AnimationRoutine() {
            int i = 0;

            // The loop ends the first time it resumes with the component disabled. Only Start
            // launches the coroutine, so re-enabling the component does not restart it.
            while (enabled) {
                spriteRenderer.sprite = sprites[i];

                // For example, 5 fps waits 0.2 s per sprite, and the index wraps to 0 after the
                // last one.
                yield return new WaitForSeconds((float)1 / animationFps);
                i++;

                if (i >= sprites.Length)
                    i = 0;
            }
        }
    }
}
