/*
 * Plays a named UI animation clip on a GameObject as a coroutine. On first use it adds an
 * Animation component and loads the clip from Resources under UI/Animation.
 */
using UnityEngine;
using System.Collections;

public class AniMgr : MonoBehaviour
{
	public const string FrameInRight = "Frame_open";
	public const string FrameOutLeft = "Frame_close";
    
	public const string FrameInLeft = "Frame_3_open";
	public const string FrameOutRight = "Frame_4_close";
    
	public const string FrameInBtn = "Button_3_scale";

	public const string TopIn = "Frame_2_open";
	public const string TopOut = "Frame_3_close";

	public static IEnumerator Play(GameObject go, string str)
    {
        Animation ani = go.Get<Animation>();
        if (ani == null)
        {
            ani = go.Add<Animation>();
            // attach
        }
        ani.playAutomatically = false;
        
        // GetClip is null until a clip of this name has been added, so only the first call per
        // object loads it from Resources.
        ani.clip = ani.GetClip(str);
        if (ani.clip == null)
        {
            AnimationClip clip = Resources.Load("UI/Animation/" + str) as AnimationClip;
            ani.AddClip(clip, str);
            // addClip
            ani.clip = ani.GetClip(str);
        }
        
        ani.Play();
        
        // Finishes after one clip length in scaled time.
        yield return new WaitForSeconds(ani.clip.length);
	}

}
