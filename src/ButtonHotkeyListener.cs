/*
 * Lets buttons share a hotkey so that only the highest priority one fires: during Update a button
 * seen by a camera whose key goes down broadcasts its key and index, listening buttons keep the
 * highest index announced for their own key, and in LateUpdate, which Unity runs after all
 * Updates, the button whose index equals that highest one presses itself with a fake tap.
 */
using UnityEngine;

public class ButtonHotkeyListener : MonoBehaviour
{
    public KeyCode m_HotKey = KeyCode.Escape;
    public int m_PriorityIndex = 0;

    protected UIButton m_MyButton = null;

    /// <summary>
    /// Highest index announced this frame for m_HotKey; -1 means none, and it is restored each
    /// LateUpdate, so a button already outranked this frame does not broadcast.
    /// </summary>
    protected int m_HighestPriority = -1;

    // Use this for initialization
    void Awake()
    {
        m_MyButton = GetComponent<UIButton>();
    }
    
    void OnEnable()
    {
        Messenger<KeyCode, int>.AddListener(gameObject, "HotKeyAttempted", OnHotKeyAttempted);
    }
 
    void OnDisable()
    {
        Messenger<KeyCode, int>.RemoveListener(gameObject, "HotKeyAttempted", OnHotKeyAttempted);
    }

    // Update is called once per frame
    void Update()
    {
        CheckForHotkeyAttempt();
    }

    void LateUpdate()
    {
        if (m_HighestPriority == m_PriorityIndex)
        {
            ActivateButton();
        }
        m_HighestPriority = -1;
    }

    void OnHotKeyAttempted(ref KeyCode Key, ref int PriorityIndex)
    {
        // A button with index 0 that hears index 2 for its key keeps 2 and does not fire.
        if ((Key == m_HotKey) && (PriorityIndex > m_HighestPriority))
        {
            m_HighestPriority = PriorityIndex;
        }
    }

    void CheckForHotkeyAttempt()
    {
        if ((null != renderer) && (renderer.isVisible) && Input.GetKeyDown(m_HotKey) && (m_HighestPriority < m_PriorityIndex))
        {
            Messenger<KeyCode, int>.BroadcastToAllListeners("HotKeyAttempted", ref m_HotKey, ref m_PriorityIndex);
        }
    }

    void ActivateButton()
    {
        // do inputs
        if (null != m_MyButton)
        {
            // set a fake input event to activate
            POINTER_INFO Evt = new POINTER_INFO();
            Evt.evt = POINTER_INFO.INPUT_EVENT.TAP;
            Evt.type = POINTER_INFO.POINTER_TYPE.TOUCHPAD;
            m_MyButton.OnInput(Evt);
        }
    }
}
