/*
 * Shows a confirmation overlay when a "ShowPurchaseConfirm" message arrives, and remembers which
 * panel was showing. The answer is broadcast as "PurchaseConfirm" with the stored option ID.
 * Before that, the overlay is dismissed and the remembered panel is brought back.
 */
using UnityEngine;

public class PurchaseConfirm : MonoBehaviour {
    
    //Public
    public SpriteText _header;
    public SpriteText _description;
    
    //Private
    UIPanelManager _myPanelManager;           //Reference to the panel manager where this overlay is added
    UIPanel _myPanel;                 //Reference to the panel on top of which the overaly will be added
    
    private int _optionID = -1;
    
    private int _previousPanelIndex = -1;
    
    #region MonoBehaviour Events
    //-------------------------------------------------------------------
    void Awake()
    {
        // The manager is found among the parent objects. If none exists, show requests are
        // ignored.
        _myPanelManager = Utilities.GetComponentInParents<UIPanelManager>(gameObject);
        _myPanel = GetComponent<UIPanel>();
        
        Messenger<int, string, string>.AddListener(gameObject, "ShowPurchaseConfirm", OnShowPurchaseConfirm);
    }
    //-------------------------------------------------------------------
    void OnEnable()
    {
    }

    //-------------------------------------------------------------------
    void OnDestroy()
    {
       // Pairs with the registration in Awake, so a destroyed overlay no longer receives show
       // requests.
       Messenger<int, string, string>.RemoveListener(gameObject, "ShowPurchaseConfirm", OnShowPurchaseConfirm);
    }
    #endregion
    
    void OnShowPurchaseConfirm(ref int option, ref string header, ref string description)
    {
        if (null != _myPanelManager)
        {
           // Saved before BringIn replaces the current panel, so GotoPreviousPanel can return to
           // it.
           _previousPanelIndex = _myPanelManager.CurrentPanel.index;
           
           _myPanelManager.BringIn(_myPanel);
           _header.Text = header;
           _description.Text = description;
           _optionID = option;
        }
    }
    private void OnYes()
    {
        // The earlier panel is restored before listeners hear the answer.
        GotoPreviousPanel();
        
        bool b = true;
        // Listeners receive the requested option ID and true for acceptance.
        Messenger<int, bool>.BroadcastToAllListeners("PurchaseConfirm", ref _optionID, ref b);
    }
    
    private void OnNo()
    {
        GotoPreviousPanel();
        
        bool b = false;
        Messenger<int, bool>.BroadcastToAllListeners("PurchaseConfirm", ref _optionID, ref b);
    }
    
    public void GotoPreviousPanel()
    {
        if (null != _myPanelManager)
        {
            _myPanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
            _myPanelManager.BringIn(_previousPanelIndex);
            
            _previousPanelIndex = -1;
        }
    }
}
