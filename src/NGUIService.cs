/*
 * Builds and owns an NGUI interface and places forms in it. CreateMainUI creates a root with a
 * fixed-height UIRoot, an orthographic UI camera, a top-left anchor, a panel, and center, right
 * and left anchors under that panel. CreateForm and CreateToolTip load a prefab from Resources,
 * add a copy under the anchor for the requested side, and replace its z with the value for the
 * requested FormDepth. CreateMainUI creates the anchors, cameras and panel those methods and the
 * accessors use, so it must run first. The service also keeps a lock that one named control can
 * hold at a time, and DeInitialize destroys the whole root.
 */
using UnityEngine;

public class NGUIService : GameService {

	/// <summary>
	/// GetFormDepthValue maps these in order to z values from 1 for Background down to -7 for
	/// Modal, so each later member gets a lower z.
	/// </summary>
	public enum FormDepth { Background, Level0, Level1, Level2, Level3, Level4, Level5, PreModal, Modal };
	
	GameObject  NGUIMainRoot;
	UIPanel     mainPanel;
	Camera      mainCamera;
	
	GameObject leftAnchorGameObject;
	GameObject topAnchorGameObject;
	UIGrid topAnchorGrid;
	GameObject rightAnchorGameObject;
	GameObject bottomAnchorGameObject;
	GameObject centerAnchorGameObject;
	
	Localization loc;
	
	/// <summary>
	/// While bLockEvents is true, lockerControlName names the control that holds the lock; it is
	/// empty when the lock is free.
	/// </summary>
	bool bLockEvents = false;
	string lockerControlName = string.Empty;
	
	/// <summary>
	/// Initialize sets this to 8 and NGUIHideLayer to 9; CreateMainUI sets the root's layer by
	/// looking up the layer named "NGUI".
	/// </summary>
	public int NGUILayer { get; private set; }
	public int NGUIHideLayer { get; private set; }
	
	public NGUIService() {}
		
	public override void Initialize(params object[] parameters)
	{
		Debug.Log("NGUIService::Initialize()");
		
		base.Initialize();
		
		NGUILayer = 8;
		NGUIHideLayer = 9;
	}
	
	public override void DeInitialize()
	{
		base.DeInitialize();
		
		// DeleteUI checks for null, so this does nothing to the UI if CreateMainUI never ran.
		DeleteUI();
	}
			
	public GameObject CreateForm(string prefab, UIAnchor.Side side, FormDepth depth, GUIActivity activity = null)
	{	
		// The name is relative to a Resources folder, e.g. "Shop" loads "Prefabs/NGUI/Forms/Shop";
		// an unknown name leaves resource null and the next line throws.
		prefab = "Prefabs/NGUI/Forms/" + prefab;
		
		GameObject newForm = null;
		GameObject resource = Resources.Load(prefab) as GameObject;
		
		// The prefab's own x and y are kept so the copy keeps its offset from the anchor; only z
		// is replaced by the depth value.
		Transform t = resource.transform;
		float localX = t.localPosition.x;
		float localY = t.localPosition.y;
		
		// Only these five sides are handled; any other side, such as TopLeft, leaves newForm null
		// and newForm.transform below throws.
		switch (side) {
		case UIAnchor.Side.Bottom:
			newForm = NGUITools.AddChild(bottomAnchorGameObject, resource);
			break;
		case UIAnchor.Side.Top:
			newForm = NGUITools.AddChild(topAnchorGameObject, resource);
			break;
		case UIAnchor.Side.Left:
			newForm = NGUITools.AddChild(leftAnchorGameObject, resource);
			break;
		case UIAnchor.Side.Right:
			newForm = NGUITools.AddChild(rightAnchorGameObject, resource);
			break;
		case UIAnchor.Side.Center:
			newForm = NGUITools.AddChild(centerAnchorGameObject, resource);
			break;	
		}
		
		Transform newTransform = newForm.transform;
		newTransform.localPosition = new Vector3(localX,localY,GetFormDepthValue(depth));
		// The prefab root must carry a FormScript; activity may be null, which is the default.
		newForm.GetComponent<FormScript>().Activity = activity;
		
		return newForm;
	}
	
	/// <summary>
	/// Works like CreateForm, but loads from the ToolTips subfolder and hands the activity to a
	/// ToolTip component.
	/// </summary>
	public GameObject CreateToolTip(string prefab, UIAnchor.Side side, NGUIService.FormDepth depth, GUIActivity activity)
	{
		prefab = "Prefabs/NGUI/Forms/ToolTips/" + prefab;
		
		GameObject newForm = null;
		GameObject resource = Resources.Load(prefab) as GameObject;
		
		Transform t = resource.transform;
		float localX = t.localPosition.x;
		float localY = t.localPosition.y;
		
		switch (side) {
		case UIAnchor.Side.Bottom:
			newForm = NGUITools.AddChild(bottomAnchorGameObject, resource);
			break;
		case UIAnchor.Side.Top:
			newForm = NGUITools.AddChild(topAnchorGameObject, resource);
			break;
		case UIAnchor.Side.Left:
			newForm = NGUITools.AddChild(leftAnchorGameObject, resource);
			break;
		case UIAnchor.Side.Right:
			newForm = NGUITools.AddChild(rightAnchorGameObject, resource);
			break;
		case UIAnchor.Side.Center:
			newForm = NGUITools.AddChild(centerAnchorGameObject, resource);
			break;	
		}
		
		Transform newTransform = newForm.transform;
		newTransform.localPosition = new Vector3(localX,localY,GetFormDepthValue(depth));
		newForm.GetComponent<ToolTip>().Activity = activity;
		
		return newForm;
	}
	
	public void DeleteForm(GameObject widget)
	{
		GameObject.Destroy(widget);
	}
	
	public void UpdateHeight(int h)
	{
		// The root is created with automatic off, so this manual height is the height the UI is
		// scaled to.
		NGUIMainRoot.GetComponent<UIRoot>().manualHeight = h;
	}
	
	/// <summary>
	/// Depth-first search that tests parentNode itself before its children and returns the first
	/// match in child order, or null; e.g. with root A, children B then C, and B having a child
	/// named "X", "X" is found before C is visited.
	/// </summary>
	public Transform FindChild(Transform parentNode, string childName)
	{
		if (parentNode.name == childName)
		{
			return parentNode;
		}
		
		int count = parentNode.childCount;
		Transform curChildNode;
		for (int i = 0; i < count; i++)
		{
			curChildNode = parentNode.GetChild(i);
			Transform  childFindIt = FindChild(curChildNode, childName);
			if (childFindIt != null)
			{
				return childFindIt;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Tests t itself, then walks up its parents; t must have a parent unless its own name matches,
	/// because parent.name is read before the first null check.
	/// </summary>
	public Transform FindParentInHierarchy(Transform t, string parentName)
	{
		if (t.name == parentName)
		{
			return t;
		}
		
		Transform parent = t.parent;
		
		while (parent.name != parentName)
		{
			parent = parent.parent;
			// Stepping past the scene root gives null, which ends the walk and is returned when no
			// ancestor has the name.
			if (parent == null)
			{
				break;
			}	
		}
		
		return parent;
	}
	
	public UIPanel GetPanel
	{
		get 
		{
			return mainPanel;
		}
	}
	
	public Camera GetMainCamera
	{
		get
		{
			return mainCamera;
		}
	}
	
	public string GetCurrentLanguaje()
	{
		return loc.currentLanguage;
	}
	
	/// <summary>
	/// The first caller takes the lock and gets true; the holder calling again gets true only with
	/// fewer than two touches, and every other control gets false while the lock is held.
	/// </summary>
	public bool Lock(string controlName)
	{
		bool bRet = false;
		if (bLockEvents==false)
		{
			lockerControlName = controlName;
			bLockEvents = true;
			bRet = true;
		}
		else if (controlName == lockerControlName)
		{
			if (Input.touchCount >= 0 &&  Input.touchCount < 2)
			{
				bRet = true;
			}
			else
			{
				bRet = false;
			}
		}
		return bRet;
	}

	/// <summary>
	/// Only the holder can release the lock; another name gets false and the lock stays. When
	/// nothing is locked the call returns true and changes nothing.
	/// </summary>
	public bool UnLock(string controlName)
	{
		bool bRet = false;
		if (bLockEvents == true)
		{
			if (controlName == lockerControlName)
			{
				Debug.Log ("UNLOCK: "+controlName);
				
				bLockEvents = false;
				lockerControlName = string.Empty;
				bRet = true;
			}
			else
			{
				bRet = false;
			}
		}
		else
		{
			Debug.Log ("UNLOCK: "+controlName);
			bRet = true;
		}
		
		return bRet;
	}
	
	/// <summary>
	/// Clears the lock whichever control holds it.
	/// </summary>
	public void ForceUnLock()
	{
		bLockEvents = false;
		lockerControlName = string.Empty;
	}
	
	public void EnableAudioListener(bool bEnable)
	{
		// Needs CreateMainUI to have run, since that adds the AudioListener to the UI camera
		// stored in mainCamera.
		mainCamera.GetComponent<AudioListener>().enabled = bEnable;
	}
	
	public void CreateMainUI(bool bDontDestroyOnLoad = false)
	{
		// The Localization component is read from the loaded prefab asset without instantiating
		// it; GetCurrentLanguaje reads its current language.
		GameObject prefabLocalization = Resources.Load("Prefabs/NGUI/Localization/Localization") as GameObject;
		loc = prefabLocalization.GetComponent<Localization>();
				
		NGUIMainRoot = new GameObject("Main UI Root (2D)");
		
		NGUIMainRoot.AddComponent<UIRoot>();		
		// With the flag set the root, and every form under it, survives scene loads.
		if (bDontDestroyOnLoad) GameObject.DontDestroyOnLoad(NGUIMainRoot);
		
		NGUIMainRoot.layer = LayerMask.NameToLayer("NGUI");
		
		UIRoot rootScript = NGUIMainRoot.GetComponent<UIRoot>();
		rootScript.automatic = false;
		rootScript.manualHeight = 768;
		
		// Mask with only the root's layer bit; if that layer is 8 the mask is 256, so the UI
		// camera renders only that layer.
		int mask = 1 << NGUIMainRoot.layer;
		
		float baseDepth = -1.0f;		
		Camera mUICamera = NGUITools.AddChild<Camera>(NGUIMainRoot);
		// baseDepth is -1, so the UI camera gets depth 0 and draws after cameras with lower
		// depth.
		mUICamera.depth = baseDepth + 1;
		mUICamera.backgroundColor = Color.grey;
		mUICamera.cullingMask = mask;	
		mUICamera.orthographicSize = 1;
		mUICamera.orthographic = true;
		mUICamera.nearClipPlane = -2;
		mUICamera.farClipPlane = 2;
		// Clearing only depth keeps what earlier cameras drew visible behind the UI.
		mUICamera.clearFlags = CameraClearFlags.Depth;	
		mUICamera.gameObject.AddComponent<UICamera>();
		mUICamera.gameObject.AddComponent<AudioListener>();
		
		// The top-left anchor holds mainPanel, which in turn holds the center, right and left
		// anchors that CreateForm parents forms to.
		UIAnchor mainRootAnchor = NGUITools.AddChild<UIAnchor>(mUICamera.gameObject);
		mainRootAnchor.side = UIAnchor.Side.TopLeft;
		mainRootAnchor.uiCamera = mUICamera;
		
		mainCamera = mUICamera;
		
		mainPanel = NGUITools.AddChild<UIPanel>(mainRootAnchor.gameObject);
			
		UIAnchor center = NGUITools.AddChild<UIAnchor>(mainPanel.gameObject);
		center.side = UIAnchor.Side.Center;
		center.uiCamera = mUICamera;
		centerAnchorGameObject = center.gameObject;
		centerAnchorGameObject.name = "AnchorCenter";	
			
		UIAnchor right = NGUITools.AddChild<UIAnchor>(mainPanel.gameObject);
		right.side = UIAnchor.Side.Right;
		right.uiCamera = mUICamera;
		rightAnchorGameObject = right.gameObject;
		rightAnchorGameObject.name = "AnchorRight";
		
		UIAnchor left = NGUITools.AddChild<UIAnchor>(mainPanel.gameObject);
		left.side = UIAnchor.Side.Left;
		left.uiCamera = mUICamera;
		leftAnchorGameObject = left.gameObject;
		leftAnchorGameObject.name = "AnchorLeft";
	}
	
	/// <summary>
	/// Background gives 1, Level0 gives 0 and each later member one less, e.g. Level3 gives -3 and
	/// Modal gives -7.
	/// </summary>
	float GetFormDepthValue(FormDepth depth)
	{
		float depthValue = 0.0f;
		
		switch(depth)
		{
		case FormDepth.Background:
			depthValue = 1.0f;
			break;
		case FormDepth.Level0:
			depthValue = 0.0f;
			break;
		case FormDepth.Level1:
			depthValue = -1.0f;
			break;
		case FormDepth.Level2:
			depthValue = -2.0f;
			break;
		case FormDepth.Level3:
			depthValue = -3.0f;
			break;
		case FormDepth.Level4:
			depthValue = -4.0f;
			break;
		case FormDepth.Level5:
			depthValue = -5.0f;
			break;
		case FormDepth.PreModal:
			depthValue = -6.0f;
			break;
		case FormDepth.Modal:
			depthValue = -7.0f;
			break;
		}
		
		return depthValue;
	}
	
	void DeleteUI()
	{
		if (NGUIMainRoot != null)
		{
			GameObject.Destroy(NGUIMainRoot);
		}
	}
}
