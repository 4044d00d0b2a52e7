/*
 * On every trigger entry, announces a collected star, plays the optional collect effect here and
 * destroys this object.
 */
using UnityEngine;

public class EatCarrot : MonoBehaviour {
    public BasicEffect m_EffectCollectStar;

    void OnTriggerEnter(Collider other) {
        Messenger.BroadcastToAllListeners("CollectedStar");
        if( null != m_EffectCollectStar ) {
            BasicEffect.PlayEffect(gameObject, m_EffectCollectStar);
        }
        UnityEngine.Object.Destroy(gameObject);
    }
}
