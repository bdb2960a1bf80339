/*
 * While a collider tagged IWTrigger is inside this trigger and the parent IWFire has an active
 * level, this sets IWFire.current to that fire and shows the fire button; leaving clears the fire
 * and hides the button. The game manager and the fire are looked up on first use and then cached.
 */
using UnityEngine;

public class FireTriggerHelper : MonoBehaviour
{
    private IWFire _fire;
    private IWGameManager _iwg;

    private void Awake()
    {
    }

    private IWGameManager IWG
    {
        get
        {
            // Only a non-null result stays cached; if the cast fails, the lookup runs again on the
            // next access.
            if (_iwg == null)
                _iwg = GameManager.Instance() as IWGameManager;
            return _iwg;
        }
    }
    private IWFire Fire
    {
        get
        {
            if (_fire == null)
                _fire = GetComponentInParent<IWFire>();
            return _fire;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag != "IWTrigger")
            return;

        if (Fire.ActiveLod == null)
            return;

        IWFire.current = Fire;
        IWG.ShowFireButton(true);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag != "IWTrigger")
            return;

        // If the fire has no active level at exit time, IWFire.current and the button are left as
        // they were.
        if (Fire.ActiveLod == null)
            return;

        IWFire.current = null;
        IWG.ShowFireButton(false);
    }

}
