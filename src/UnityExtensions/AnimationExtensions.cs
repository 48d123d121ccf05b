/*
 * Extension methods on Unity's Animation that set the time and speed of every AnimationState so
 * clips can be reversed, sped up, reset or snapped to their end. Every method does nothing on a
 * null Animation. The two ToEnd methods return Task.Create(...).UntilDone for an iterator that
 * yields each frame while the Animation is playing. Speeds set here stay on the states until Reset
 * or another call overwrites them.
 */
using EvbeDor;
using System.Collections;
using UnityEngine;

namespace UnityExtensions
{
    public static class AnimationExtensions
    {
        /// <summary>
        /// Setting time to length with speed -1 runs each clip from its last frame back to its
        /// first; an empty name plays the default clip.
        /// </summary>
        public static void Reverse(this Animation animation, string name = "")
        {
            if (animation != null)
            {
                foreach (AnimationState animState in animation)
                {
                    animState.time = animState.length;
                    animState.speed = -1f;
                }

                if (name != string.Empty)
                {
                    animation.Play(name);
                }
                else
                {
                    animation.Play();
                }
            }
        }

        /// <summary>
        /// Speeds change on every state even when already playing, so a running clip speeds up at
        /// once without restarting; speedMul 2 gives speed 2.
        /// </summary>
        public static void PlayWithSpeedup(this Animation animation, float speedMul, string name = "")
        {
            if (animation != null)
            {
                foreach (AnimationState animState in animation)
                {
                    animState.speed = 1.0f * speedMul;
                }
                
                // return if the animation is already playing
                if (animation.isPlaying)
                {
                    return;
                }

                if (name != string.Empty)
                {
                    animation.Play(name);
                }
                else
                {
                    animation.Play();
                }
            }
        }

        /// <summary>
        /// Undoes Reverse and any speed-up by putting every state at time 0 and speed 1; playback
        /// is neither started nor stopped.
        /// </summary>
        public static void Reset(this Animation animation)
        {
            if (animation != null)
            {
                foreach (AnimationState animState in animation)
                {
                    animState.time = 0;
                    animState.speed = 1f;
                }
            }
        }

        /// <summary>
        /// Moves every state to its last frame without touching speed or stopping playback.
        /// </summary>
        public static void JumpToEnd(this Animation animation)
        {
            if (animation != null)
            {
                foreach (AnimationState animState in animation)
                {
                    animState.time = animState.length;
                }
            }
        }

        /// <summary>
        /// A named clip the Animation does not hold is skipped without error; an empty name plays
        /// the default clip.
        /// </summary>
        public static void TryPlayClip(this Animation animation, string clipName)
        {
            if (animation != null)
            {
                if (clipName != string.Empty)
                {
                    AnimationState animState = animation[clipName];
                    if (animState != null)
                    {
                        animation.Play(clipName);
                    }
                }
                else
                {
                    animation.Play();
                }
            }
        }

        /// <summary>
        /// A named clip gets WrapMode.Loop on its own state; an empty name changes the wrap mode of
        /// animation.clip instead.
        /// </summary>
        public static void Loop(this Animation animation, string clipName = "")
        {
            if (animation != null)
            {
                if (clipName != string.Empty)
                {
                    AnimationState animState = animation[clipName];
                    if (animState != null)
                    {
                        animState.wrapMode = WrapMode.Loop;
                        animation.Play(clipName);
                    }
                }
                else
                {
                    animation.clip.wrapMode = WrapMode.Loop;
                    animation.Play();
                }
            }
        }

        /// <summary>
        /// monoClass may be left null; it goes straight to Task.Create with the PlayTillEnd
        /// iterator.
        /// </summary>
        public static Coroutine PlayAnimationToEnd(this Animation animation, string clipName = "", bool startNow = false, MonoBehaviour monoClass = null)
        {
            return Task.Create(monoClass, PlayTillEnd(animation, clipName, startNow)).UntilDone;
        }

        private static IEnumerator PlayTillEnd(Animation animation, string clipName = "", bool startNow = false)
        {
            // A null Animation or an inactive object ends the wait at once without playing.
            if (animation == null || animation.gameObject.activeSelf == false)
            {
                yield break;
            }

            // With startNow false nothing is started and the loop only waits for whatever is
            // already playing; if nothing is, it ends on the first check.
            if (startNow)
            {
                if (clipName != string.Empty)
                {
                    AnimationState animState = animation[clipName];
                    if (animState != null)
                    {
                        animation.Play(clipName);
                    }
                    else
                    {
                        // An unknown clip name ends the wait without playing anything.
                        yield break;
                    }
                }
                else
                {
                    animation.Play();
                }
            }

            // Checked each frame; a destroyed Animation compares equal to null in Unity and ends
            // the wait, while a clip on WrapMode.Loop keeps isPlaying true until it is stopped.
            while (animation != null && animation.isPlaying)
            {
                yield return null;
            }
        }

        public static Coroutine PlaySpeedUpAnimationToEnd(this Animation animation, string clipName = "", bool startNow = false, float speedUp = 1f, MonoBehaviour monoClass = null)
        {
            return Task.Create(monoClass, PlaySpeedupTillEnd(animation, clipName, startNow, speedUp)).UntilDone;
        }

        private static IEnumerator PlaySpeedupTillEnd(Animation animation, string clipName = "", bool startNow = false, float speedUp = 1f)
        {
            if (animation == null || animation.gameObject.activeSelf == false)
            {
                yield break;
            }

            if (startNow)
            {
                if (clipName != string.Empty)
                {
                    AnimationState animState = animation[clipName];

                    if (animState != null)
                    {
                        // Only the named clip's speed changes here, while the default branch below
                        // sets every state; neither speed is restored afterwards.
                        animState.speed = 1.0f * speedUp;
                        animation.Play(clipName);
                    }
                    else
                    {
                        yield break;
                    }
                }
                else
                {
                    foreach (AnimationState animState in animation)
                    {
                        animState.speed = 1.0f * speedUp;
                    }
                    animation.Play();
                }
            }

            while (animation != null && animation.isPlaying)
            {
                yield return null;
            }
        }
    }
}
