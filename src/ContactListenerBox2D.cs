/*
 * Turns Box2D contacts into SendMessage calls on the GameObjects stored as body user data,
 * skipping any pair where either one is missing. A new contact sends HandleCollision to each
 * non-sensor side. A persisting contact sends HandleTrigger to each sensor side on every step it
 * lasts.
 */
using Box2DX.Dynamics;
using UnityEngine;

public class ContactListenerBox2D : ContactListener
{
    public override void Add(ContactPoint point)
    {
        GameObject Body1 = (GameObject) point.Shape1.GetBody().GetUserData();
        GameObject Body2 = (GameObject) point.Shape2.GetBody().GetUserData();

        if(null != Body1 && null != Body2) 
        {
            if (!point.Shape1.IsSensor) Body1.SendMessage("HandleCollision", Body2, SendMessageOptions.DontRequireReceiver);
            if (!point.Shape2.IsSensor) Body2.SendMessage("HandleCollision", Body1, SendMessageOptions.DontRequireReceiver);
        }

    }

    public override void Persist(ContactPoint point)
    {
        GameObject Body1 = (GameObject)point.Shape1.GetBody().GetUserData();
        GameObject Body2 = (GameObject)point.Shape2.GetBody().GetUserData();

        if (null != Body1 && null != Body2)
        {
            if (point.Shape1.IsSensor) Body1.SendMessage("HandleTrigger", Body2, SendMessageOptions.DontRequireReceiver);
            if (point.Shape2.IsSensor) Body2.SendMessage("HandleTrigger", Body1, SendMessageOptions.DontRequireReceiver);
        }
    }
}
