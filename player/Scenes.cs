// The scene table: what each of the game's three scenes held in the editor. Each builder creates the
// objects the code finds by name or tag, with the project's components on them and the references a
// scene would set, then wakes them all at once as a scene load does.
using UnityEngine;

public static class Scenes
{
	public static void Register()
	{
		Host.RegisterScene(SceneMgr.LoadScene, () => BuildMenu<UILoadMgr>());
		Host.RegisterScene(SceneMgr.Menu.Scene, () => BuildMenu<UIMenuMgr>());
		Host.RegisterScene(SceneMgr.GameScene, BuildGame);
	}

	static GameObject Child(GameObject parent, string name, float x = 0, float y = 0, float z = 0)
	{
		GameObject go = new GameObject(name);
		if (parent)
			go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	/// <summary>The 2D UI: "UI Root (2D)" with its NGUI camera.</summary>
	static Camera UIRoot(GameObject parent)
	{
		GameObject root = Child(parent, "UI Root (2D)");
		root.AddComponent<UIRoot>();
		int ngui = LayerMask.NameToLayer("NGUI");
		root.layer = ngui;
		GameObject cam = Child(root, "Camera");
		cam.layer = ngui;
		Camera camera = cam.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 1;
		camera.cullingMask = 1 << ngui;
		return camera;
	}

	static Camera MainCamera(GameObject parent)
	{
		GameObject go = Child(parent, "Main Camera", 0, 0, -10);
		go.tag = "MainCamera";
		Camera camera = go.AddComponent<Camera>();
		camera.cullingMask = ~(1 << LayerMask.NameToLayer("NGUI"));
		return camera;
	}

	/// <summary>Load and Menu: the UI manager with the UI root and the main camera under it.</summary>
	static void BuildMenu<T>() where T : UIMgrBase
	{
		GameObject mgr = new GameObject(typeof(T).Name);
		mgr.SetActive(false);
		UIRoot(mgr);
		MainCamera(mgr);
		mgr.AddComponent<T>();
		mgr.SetActive(true);
	}

	/// <summary>SeesawPang: the game controller, the stage with the seesaw and the hammer, the weights and the cameras.</summary>
	static void BuildGame()
	{
		var roots = new System.Collections.Generic.List<GameObject>();
		System.Func<string, float, float, GameObject> Root = (name, x, y) =>
		{
			GameObject go = Child(null, name, x, y);
			go.SetActive(false);
			roots.Add(go);
			return go;
		};

		GameObject cameras = Root("Cameras", 0, 0);
		Camera cam3D = MainCamera(cameras);
		cam3D.orthographic = true;
		cam3D.orthographicSize = GameManager.DEFAULT_ORTHO_SIZE;
		GameObject effect = Child(cameras, "Effect Camera", 0, 0, -10);
		effect.tag = "Effect Camera";
		effect.AddComponent<Camera>().orthographic = true;
		Camera cam2D = UIRoot(null);
		cam2D.transform.parent.gameObject.SetActive(false);
		roots.Add(cam2D.transform.parent.gameObject);

		GameObject stage = Root("Stage", 0, 0);
		stage.AddComponent<BGMgr>();
		Child(stage, "Fever");
		GameObject seesaw = Child(stage, "Seesaw", 0, -1.2f);
		foreach (string side in new[] { "left", "right" })
		{
			GameObject pan = Child(seesaw, "Obj_Ball_001_" + side, side == "left" ? -1.2f : 1.2f, 0.1f);
			pan.AddComponent<BoxCollider>().size = new Vector3(1.0f, 0.2f, 1.0f);
		}
		GameObject hammer = Child(stage, "Hammer", 0, 1.5f);
		Child(hammer, "Head");
		GameObject weights = Child(Root("Object", 0, 0), "Weights", 0, -2.2f);
		Child(weights, "Pick");
		GameObject preview = Root("Preview", 0, 2.0f);

		GameObject controller = Root("GameController", 0, 0);
		controller.tag = "GameController";
		GameManager game = controller.AddComponent<GameManager>();
		game.cam3D_ = cam3D;
		game.cam2D_ = cam2D;
		game.root_ = cam2D.transform.parent;
		game.hammer_ = hammer.transform;
		game.preview = preview;
		ItemManager items = controller.AddComponent<ItemManager>();
		// Items start in the band the bird flies through (y 2.8 to 3.5), 4.5 above the pans.
		items.sideLeft_ = Child(stage, "SpawnLeft", -1.2f, 3.5f).transform;
		items.sideRight_ = Child(stage, "SpawnRight", 1.2f, 3.5f).transform;
		controller.AddComponent<WeightManager>();
		controller.AddComponent<EffectManager>();

		foreach (GameObject go in roots)
			go.SetActive(true);
	}
}
