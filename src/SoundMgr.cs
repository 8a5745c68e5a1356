using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//
// 공통 게임 오브젝트에 붙일 턍
// 
public class SoundMgr : MonoBehaviour
{
	public enum Type : byte { BGM, GE, Effect,
		// Other names the callers use for these three kinds.
		Bgm = BGM,
		Sfx = BGM,          // plays the title music, SND_BGM_LOGIN_TITLE
		EFX = GE,
		Chanel = GE,
		UI = GE,
		Voice = GE,         // set with SE by the effect-sound option
		SE = Effect,
		Narration = Effect,
		SND_EFF = Effect,
	};

	/// <summary>
	/// Pairs an AudioSource with its category, so the category volume can be applied whenever a
	/// clip is assigned.
	/// </summary>
	public class AudioSourceEx
	{
		public Type             type;   // 타입
		public AudioSource      source; // 오디오 소스 컴포넌트
		public AudioClipEx      mClipEx;// 클립

		public AudioSourceEx(Type type)
		{
			this.type = type;
		}
		public AudioClipEx clipEx
		{ 
			get { return mClipEx;    } 
			// The final volume is the category volume times the clip volume, for example 0.5 × 0.6
			// = 0.3. The setter needs source to be set first, and value must not be null.
			set 
			{	
				mClipEx = value;
				source.clip = value.clip;
				source.volume = SoundMgr.vols[type] * value.vol;
			} 
		}
	}
	public class AudioClipEx
	{
		public AudioClip   clip;
		public float       vol;

		public AudioClipEx(AudioClip clip, float vol)
		{ 
			this.clip = clip;
			this.vol = vol;
		}
	}


	//
	// 멤버 변수
	//
	public GameObject   goMgr_;     // 자기자신
	public GameObject   goSound_;   // 사운드 컴포넌트
	public AudioSourceEx    asBGM_; // BGM 컴포넌트
	public AudioSourceEx    asGE_;  // 게임 사운드

	public Dictionary<Type, Dictionary<string, AudioClipEx>> clips_;
	public Dictionary<Type, float>                             vols_;



	//
	// 공개용 속성
	//
	private static SoundMgr s_Inst = null;
	/// <summary>
	/// This is a lazy singleton. It reuses a scene instance or creates one, then runs Init only
	/// when the instance is first resolved.
	/// </summary>
	public static SoundMgr Inst
	{
		get
		{
			if(s_Inst == null)
			{
				s_Inst = FindObjectOfType(typeof(SoundMgr)) as SoundMgr;
				if(s_Inst == null)
				{
					GameObject go = new GameObject("SoundMgr");
					s_Inst = go.AddComponent(typeof(SoundMgr)) as SoundMgr;
				}
				if(s_Inst)
					s_Inst.Init();
			}
			return s_Inst;
		}
	}

	public static GameObject goMgr
	{
		get { return Inst.goMgr_; }
		set { Inst.goMgr_ = value; }
	}
	public static GameObject goSound
	{
		get { return Inst.goSound_; }
		set { Inst.goSound_ = value; }
	}

	public static AudioSourceEx   asBGM
	{
		get { return Inst.asBGM_;      }
		set { Inst.asBGM_ = value;     }
	}
	public static AudioSourceEx   asGE
	{
		get { return Inst.asGE_;       }
		set { Inst.asGE_ = value;      }
	}

	public static Dictionary<Type, Dictionary<string, AudioClipEx>> clips
	{
		get { return Inst.clips_;      }
		set { Inst.clips_ = value;     }
	}

	public static Dictionary<Type, float> vols
	{
		get { return Inst.vols_;      }
		set { Inst.vols_ = value;     }
	}

	/// <summary>
	/// Clears the static reference on quit, so a later access does not return a destroyed
	/// component.
	/// </summary>
	void OnApplicationQuit()
	{
		s_Inst = null ;
	}


	//
	// 멤버 함수
	//
	void Init()
	{
		// Set is called here, before the clip and volume tables exist. It must not touch clips_ or
		// vols_.
		DontDestroyOnLoad(gameObject);
		goMgr_ = gameObject;
		Set();
		
		clips_ = new Dictionary<Type, Dictionary<string, AudioClipEx>>();

		// A disabled option means volume 0, not muting. GE and Effect share the effect-sound
		// option.
		bool bBGM = Settings.GetBool("Option_BGM", true);
		bool bFX = Settings.GetBool("Option_EffectSound", true);

		vols_ = new Dictionary<Type, float>();
		vols_.Add(Type.BGM, bBGM ? 1.0f : 0.0f);
		vols_.Add(Type.GE, bFX ? 1.0f : 0.0f);
		vols_.Add(Type.Effect, bFX ? 1.0f : 0.0f);
	}

	/// <summary>
	/// 사운드 오브젝트를 부모 밑에 붙인다.
	/// </summary>
	/// <param name='go'>
	/// 부모 오브젝트.
	/// </param>
	public static GameObject Set(GameObject go = null)
	{
		// 게임에서 필요한 사운드 클래스를 붙여준다.
		if( goSound == null )	{
			// A name of its own: SetGO takes a child named "Sound" of the parent as its effect source.
			goSound = new GameObject("GlobalSound");
			goSound.Add<AudioListener>();
			goSound.transform.parent = goMgr.transform;
			asBGM = new AudioSourceEx(Type.BGM);    // 사운드 매니져에 BGM 게임 오브젝트를 지정해줌
			asGE  = new AudioSourceEx(Type.GE);     // 사운드 매니져에 gameEffect 게임 오브젝트를 지정해줌
			
			asBGM.source = goSound.Add<AudioSource>();
			asGE.source  = goSound.Add<AudioSource>();
		}

		// Passing a parent moves the shared sound object, along with its AudioListener, under that
		// object.
		if(go)
			goSound.transform.parent = go.transform;

		return goSound;
	}

	/// <summary>
	/// 사운드 파일을 MAP에 로드해준다.
	/// </summary>
	/// <returns>
	/// 사운드 파일.
	/// </returns>
	/// <param name='type'>
	/// 타입 BGM 또는 SoundEffect, Effect
	/// </param>
	/// <param name='name'>
	/// Name.
	/// </param>
	public static AudioClipEx SetClip(Type type, string name, float vol)
	{
		if(!Inst.clips_.ContainsKey(type))
			Inst.clips_.Add(type, new Dictionary<string, AudioClipEx>());

		AudioClipEx exClip = null;
		if(Inst.clips_[type].ContainsKey(name))
		{
			exClip = Inst.clips_[type][name];
			if(exClip.vol != vol)
				exClip.vol = vol;
		}
		else
		{
			string str;
			switch(type)
			{
			// BGM clips load from Sound/BGM/name. GE and Effect both load from Sound/Effect/name,
			// so they share files but not caches.
			case Type.BGM:
				str = string.Format("Sound/BGM/{0}", name);
				break;
			default:
				str = string.Format("Sound/Effect/{0}", name);
				break;
			}
			AudioClip clip = Resources.Load(str) as AudioClip;
			if(clip != null)
			{
				exClip = new AudioClipEx(clip, vol);
				Inst.clips_[type].Add(name, exClip);
			}
		}

		return exClip;
	}

	/// <summary>
	/// Stores the category volume and applies it right away to the matching global source. Effect
	/// sources pick up the new volume only when they are next set. BGM and GE need a clip to have
	/// been assigned already.
	/// </summary>
	public static void SetVol(Type type, float vol)
	{
		if(goSound == null)
			Set ();
		
		SoundMgr.vols[type] = vol;
		switch(type)
		{
		case Type.BGM:
			SoundMgr.asBGM.source.volume = SoundMgr.asBGM.mClipEx.vol * vol;
			break;
		case Type.GE:
			SoundMgr.asGE.source.volume = SoundMgr.asGE.mClipEx.vol * vol;
			break;
		}
	}

	public void SetPitch(Type type, float pitch)
	{
		if(goSound == null)
			Set ();
		
		switch(type)
		{
		case Type.BGM:
			SoundMgr.asBGM.source.pitch = pitch;
			break;
		case Type.GE:
			SoundMgr.asGE.source.pitch = pitch;
			break;
		}
	}

	/// <summary>
	/// 배경 음악 또는 게임 사운드 효과 설정
	/// </summary>
	/// <param name="name">파일 명</param>
	public static AudioSourceEx SetGlobal(Type type, string name, float vol = -2.0f)
	{
		if(goSound == null)
			Set ();

		AudioSourceEx as_Global = null;
		switch (type)
		{
		case Type.BGM:
			as_Global = asBGM;
			if(vol < 0.0f)
				vol = 0.6f;
			break;
		case Type.GE:
		case Type.Effect:   // without an object, an effect plays on the shared game-sound source
			as_Global = asGE;
			if(vol < 0.0f)
				vol = 1.0f;
			break;
		default:
			return null;
		}
		as_Global.clipEx = SetClip(type, name, vol);;

		return as_Global;
	}

    /// <summary>
    /// Gives go a child named "Sound" holding its own AudioSource and reuses it on later calls.
    /// Returns null for non-Effect types or a null object.
    /// </summary>
    public static AudioSource SetGO(Type type, GameObject go, string name, float vol = 1.0f)
	{
		if(goSound == null)
			Set ();

        if (type != Type.Effect)
            return null;

        if (go == null)
            return null;

        AudioSource asSource = null;
        GameObject goEffectSound = go.Get("Sound");
        if (goEffectSound == null)
        {
			goEffectSound = new GameObject("Sound");
            asSource = goEffectSound.Add<AudioSource>();
            asSource.playOnAwake = false;
            Transform tr = goEffectSound.transform;    // 컴포넌트 Transform 객체 생성
            tr.parent = go.transform;                  // 부모 Transform을 지정함
            tr.localPosition = Vector3.zero;           // 부모의 원점에 있도록 함
        }
        else
            asSource = goEffectSound.Get<AudioSource>();

        // Assumes the Effect clip exists; a missing resource makes SetClip return null.
        asSource.clip = SetClip(type, name, vol).clip;
        asSource.volume = vols[Type.Effect] * vol;

		return asSource;
	}

    public static AudioSourceEx Play(Type type, string name, float vol = -2.0f)
	{
		AudioSourceEx ase = SetGlobal (type, name, vol);
		switch (type)
		{
		case Type.BGM:
			// Only BGM loops.
			ase.source.loop = true;
			break;
		}
		ase.source.Play();

        return ase;
	}

    public static AudioSource Play(Type type, GameObject go, string name, float vol = 1.0f)
	{
		AudioSource asSource = SetGO(type, go, name, vol);
        asSource.Play();

		return asSource;
	}

	string Reserve_ = string.Empty;

    /// <summary>
    /// Turns off looping so the current track can finish. The queued name is stored on the
    /// instance, so a later call replaces the track that gets played.
    /// </summary>
    public static AudioSourceEx ReserveBGM(string name)
	{
		Inst.Reserve_ = name;
		asBGM.source.loop = false;
		Inst.StartCoroutine( Inst.Cor_WaitPlay(SoundMgr.asBGM, name));
        return asBGM;
	}

	IEnumerator Cor_WaitPlay(AudioSourceEx sourceEx, string name)
	{
		// The first wait of 1 s lets a just-started track register as playing. After that,
		// playback is polled every 0.2 s.
		yield return new WaitForSeconds (1.0f);

		while(sourceEx.source.isPlaying)
			yield return new WaitForSeconds (0.2f);

		// Plays the latest reserved name, not the name argument.
		sourceEx = Play(SoundMgr.Type.BGM, Reserve_);
	}
}
