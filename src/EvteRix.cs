using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public static class EvteRix
{
    /// <summary>
    /// With useTimeScale false, the clip is stepped by real time so it still moves while
    /// Time.timeScale is 0. A looping clip never ends, so onComplete only runs for clips that do
    /// not loop. With useTimeScale true, onComplete is never called.
    /// </summary>
    public static IEnumerator Play(this Animation animation, string clipName, bool useTimeScale, Action onComplete)
    {
        // Actions are delegates, defining void methods without params.
        
        if (!useTimeScale)
        {
            // get reference to current animation state via its name.
            AnimationState _currState = animation[clipName];
            //Boolean to track if the animation is playing
            bool isPlaying = true;
            //Set the default progress time to 0f;
            float _progressTime = 0f;
            //Set the default times.
            float _timeAtLastFrame = 0f;
            // The first delta is measured from the time taken right after Play, not from zero, so
            // the first frame does not jump.
            float _timeAtCurrentFrame = 0f;
            float deltaTime = 0f;
            
            //Start the animation playing.
            animation.Play(clipName);
            
            //Get the current frame time
            _timeAtLastFrame = Time.realtimeSinceStartup;
            
            // Run while the bool's true
            while (isPlaying)
            {
                // Get the time since the last frame
                _timeAtCurrentFrame = Time.realtimeSinceStartup;
                deltaTime = _timeAtCurrentFrame - _timeAtLastFrame;
                // Reset time for next frame.
                _timeAtLastFrame = _timeAtCurrentFrame;
                // Progress the animation by real time.
                _progressTime += deltaTime;
                // Set the animation to the correct time
                _currState.normalizedTime = _progressTime / _currState.length;
                // Sample the animation.
                animation.Sample();
                
                // End of animation
                if (_progressTime >= _currState.length)
                {
                    if (_currState.wrapMode != WrapMode.Loop)
                    {
                        // Animation finished
                        isPlaying = false;
                    }
                    else
                    {
                        // Start over
                        _progressTime = 0f;
                    }
                }
                
                // Suspend the coroutine at this point, resume
                // on the next frame step.
                yield return new WaitForEndOfFrame();
            } // end while
            
            // call final callback
            yield return null;
            if (onComplete != null)
            {
                onComplete();
            }
        }
        else
        {
            // use Animation system's build in timing
            
            animation.Play(clipName);
        }
    }
    
    
    
    /// <summary>
    /// FindChild takes a child name or a slash path such as "icon/pick". It returns null when
    /// nothing matches, so callers must check the result.
    /// </summary>
    public static GameObject Get(this Transform trans, string s)
    {
        Transform t = trans.FindChild(s);
        if (t)
        {
            return t.gameObject;
        }
        else
        {
            return null;
        }
    }
    
    public static GameObject Get(this GameObject go, string s)
    {
        return go.transform.Get(s);
    }
    
    public static C Get<C>(this GameObject go) where C : Component
    {
        return go.GetComponent<C>();
    }
    
    public static C Get<C>(this Transform t) where C : Component
    {
        return t.GetComponent<C>();
    }
    
    public static C Get<C>(this Transform trans, string s) where C : Component
    {
        Transform t = trans.FindChild(s);
        if (t)
        {
            return t.Get<C>();
        }
        else
        {
            return null;
        }
    }
    
    public static C Get<C>(this GameObject go, string s) where C : Component
    {
        return go.transform.Get<C>(s);
    }
    
    public static C Get<C>(this GameObject go, GameObject child) where C : Component
    {
        return child.Get<C>();
    }
    
    public static void SetChildActive(this GameObject go, string s)
    {
        go.Get(s).SetActive(true);
    }
    
    public static C Add<C>(this GameObject go) where C : Component
    {
        return go.AddComponent<C>();
    }
}
