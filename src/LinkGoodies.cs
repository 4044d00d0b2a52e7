using UnityEngine;

public class LinkGoodies : MonoBehaviour {
	
	public GoodiesManager m_GoodiesObject;
	public string m_PanelManagerName = "Panel-Manager";
	
	private void Awake()
	{
		// Subscribed in Awake and never removed.
		Messenger.AddListener(gameObject, "DoneLoading", OnDoneLoading);			
	}
	
	private void OnDisable() {
		CancelInvoke();
	}
	
	private void Update()
	{
		// Reparent the goodies prefab to the root object - so it stays alive during
		// scene loading.
		if( Application.isLoadingLevel ) {
			// Checked every frame, so the goodies object sits under the root for as long as a
			// level is loading.
			m_GoodiesObject.transform.parent = transform.root;
		}
	}
	
	private void OnDoneLoading()
	{
		// A pending LinkPanel retry means a chain is already running.
		if(!IsInvoking()) {
			LinkPanel();
		}
	}
	
	private void LinkPanel()
	{
		GameObject panelManager = GameObject.Find(m_PanelManagerName);
		if(null == panelManager) {
			// Retries every 0.01 s until the panel manager exists; OnDisable cancels it.
			Invoke("LinkPanel", 0.01f);
			return;	
		}
		
		GoodiesManager goodies = m_GoodiesObject;
		
		// An object that is already linked is neither reparented nor reloaded.
		if(goodies.transform.parent != panelManager.transform) {
			goodies.transform.parent = panelManager.transform;
		
			UIPanelManager panel = panelManager.GetComponent<UIPanelManager>();
			goodies.m_BackButton.panelManager = panel;
			panel.AddChild(goodies.gameObject);
			
			// We've LINKED the goodies/upgrade panels, time to populate them
			// by downloading the data from the player!
			StartCoroutine(goodies.GetGameData());
		}
	}
}
