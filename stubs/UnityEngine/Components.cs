// Stand-in of the Unity engine: the built-in components without a renderer (Camera with its projection
// math, audio state, legacy Animation with clip timing, Renderer, ParticleEmitter).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic { get; set; }
		public bool isOrthoGraphic { get { return orthographic; } set { orthographic = value; } }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture { get; set; }
		public float aspect { get { return Screen.width * rect.width / (Screen.height * rect.height); } }

		public void Render() { }

		// Half extents of the view at distance z (the orthographic box, or the slice of a 60 degree frustum).
		void Half(float z, out float hw, out float hh)
		{
			hh = orthographic ? orthographicSize : z * (float)Math.Tan(Math.PI / 6.0);
			hw = hh * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 d = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float hw, hh;
			Half(d.z, out hw, out hh);
			if (hh == 0) return new Vector3(0.5f, 0.5f, d.z);
			return new Vector3(d.x / (2 * hw) + 0.5f, d.y / (2 * hh) + 0.5f, d.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float hw, hh;
			Half(v.z, out hw, out hh);
			var d = new Vector3((v.x - 0.5f) * 2 * hw, (v.y - 0.5f) * 2 * hh, v.z);
			return transform.position + transform.rotation * d;
		}
	}

	public class AudioListener : Behaviour { }

	/// <summary>Playback state only: a clip plays for its length (in real time), looping clips until stopped.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		bool playing;
		double startedAt;

		public bool isPlaying
		{
			get
			{
				if (!playing || clip == null) return false;
				return loop || (Time.realD - startedAt) * Math.Abs(pitch) < clip.length;
			}
		}

		public void Play()
		{
			playing = clip != null;
			startedAt = Time.realD;
		}
		public void Stop() { playing = false; }
	}

	/// <summary>One clip of an Animation and its timing.</summary>
	[Serializable]
	public class AnimationState : TrackedReference
	{
		public AnimationClip clip;
		public string name;
		internal bool playing;
		float time_, speed_ = 1f;
		double setAt;

		public float length { get { return clip != null ? clip.length : 0f; } }
		public WrapMode wrapMode { get; set; }

		public float speed
		{
			get { return speed_; }
			set { time_ = time; setAt = Time.timeD; speed_ = value; }
		}

		/// <summary>Seconds into the clip; advances with scaled time while playing.</summary>
		public float time
		{
			get { return playing ? time_ + (float)(Time.timeD - setAt) * speed_ : time_; }
			set { time_ = value; setAt = Time.timeD; }
		}

		public float normalizedTime
		{
			get { return length > 0 ? time / length : 0f; }
			set { time = value * length; }
		}

		internal bool Running { get { return playing && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || time < length); } }
	}

	/// <summary>The legacy animation component: clips by name; Play marks a clip playing for its length.</summary>
	public class Animation : Behaviour
	{
		List<AnimationState> states = new List<AnimationState>();
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;

		public AnimationState this[string name] { get { return Find(name); } }

		AnimationState Find(string name)
		{
			foreach (AnimationState s in states) if (s.name == name) return s;
			// The default clip is one of the animation's states under its own name, as in the editor.
			if (clip != null && clip.name == name) { states.Add(new AnimationState { name = name, clip = clip }); return states[states.Count - 1]; }
			return null;
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = Find(name);
			return s != null ? s.clip : null;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null) { Debug.LogError("AddClip: the clip is null (" + newName + ")"); return; }
			AnimationState s = Find(newName);
			if (s == null) { s = new AnimationState { name = newName }; states.Add(s); }
			s.clip = clip;
		}


		public bool Play()
		{
			if (clip == null) return false;
			AnimationState s = null;
			foreach (AnimationState x in states) if (x.clip == clip) { s = x; break; }
			if (s == null) { AddClip(clip, clip.name); s = Find(clip.name); }
			return Play(s);
		}

		public bool Play(string name)
		{
			AnimationState s = Find(name);
			if (s == null) { Debug.Log("The animation state " + name + " could not be played because it couldn't be found!"); return false; }
			return Play(s);
		}

		bool Play(AnimationState s)
		{
			foreach (AnimationState x in states) x.playing = false;
			s.time = 0f;
			s.playing = true;
			return true;
		}

		public bool IsPlaying(string name) { AnimationState s = Find(name); return s != null && s.Running; }
		public void Sample() { }
	}

	public class Renderer : Component { }

	public class ParticleEmitter : Component
	{
		public float minSize { get; set; } = 0.1f;
		public float maxSize { get; set; } = 0.1f;
		public float minEnergy { get; set; } = 3f;
		public float maxEnergy { get; set; } = 3f;
	}
}
