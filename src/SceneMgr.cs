/*
 * Keeps one persistent SceneMgr that loads scenes by name and records which menu panel the Menu
 * scene should open. Inst finds or creates the instance on first use and marks it to survive scene
 * loads. LoadLevel maps the menu names onto the Menu scene and sets menu.state before loading.
 */
using UnityEngine;
using System.Diagnostics;
using System.Collections.Generic;

/// <summary>
/// Init discards every stored entry by replacing the map.
/// </summary>
public class save : MonoBehaviour
{
	public Dictionary<string, Vector3> Vec3s = new Dictionary<string, Vector3>();
	
	public void Init()
	{
		Vec3s = new Dictionary<string, Vector3>();
	}
}

public class SceneMgr : MonoBehaviour
{
    public class Menu
    {
        public enum State : byte
        {
            None = 0,
			Tutorial,
            Lobby,
            Result
        }
        
        public const string Scene = "Menu";
        public const string Lobby = "Lobby";
        public const string Result = "Result";
        
        public State state;
        public UIMenuMgr Mgr;

        /// <summary>
        /// True only when a panel state is set and a UIMenuMgr is registered.
        /// </summary>
        public bool isLive()
        {
            if (state != State.None && Mgr != null)
                return true;

            return false;
        }
    }
    
    private Menu menu_ = new Menu();
    
    public const string LoadScene = "Load";
    public const string GameScene = "SeesawPang";
    
    private static SceneMgr s_Inst = null;
    public static SceneMgr Inst
    {
        get
        {
            if (s_Inst == null)
            {
                s_Inst = FindObjectOfType(typeof(SceneMgr)) as SceneMgr;
                if(s_Inst == null)
                {
                    GameObject manager = new GameObject("SceneMgr");
                    s_Inst = manager.AddComponent(typeof(SceneMgr)) as SceneMgr;
                }

				// Init runs only when s_Inst was null: on first access, or after OnApplicationQuit
				// cleared it.
				if(s_Inst)
				{
					s_Inst.Init();
				}
            }

            return s_Inst;
        }
    }

    void OnApplicationQuit()
    {
        s_Inst = null;
    }
    
    private void Init()
    {
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
    }

    public static Menu menu
    {
        get{ return Inst.menu_;}
    }
    
    public AsyncOperation async_;

    public static void LoadLevel(string scene)
    {
        switch (scene)
        {
        case Menu.Lobby:
            menu.state = Menu.State.Lobby;
            Application.LoadLevel("Menu");
            break;
        
        case Menu.Result:
            menu.state = Menu.State.Result;
            Application.LoadLevel("Menu");
            break;
        
        // The game scene is loaded additively and asynchronously, keeping the current scene
        // loaded. async_ lets callers poll its progress, and the state None means no menu panel is
        // wanted.
        case GameScene:
            Inst.isDestroyDone = false;
            menu.state = Menu.State.None;
            Inst.async_ = Application.LoadLevelAdditiveAsync(GameScene); 
            break;

        default:
            Application.LoadLevel(scene);
            break;
        }
    }
    
    public bool isDestroyDone = true;
    
    /// <summary>
    /// Process.Kill ends the process at once, so OnApplicationQuit and other shutdown callbacks do
    /// not run.
    /// </summary>
    public static void ExitApplication()
    {
		Process.GetCurrentProcess().Kill();
    }
}
