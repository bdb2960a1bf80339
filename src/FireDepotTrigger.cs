/*
 * Tells the IWGameManager the player is inside a depot when a collider tagged IWTrigger enters,
 * and outside when it leaves. Other colliders, or a game manager of another type, are ignored.
 */
using UnityEngine;

public class FireDepotTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag != "IWTrigger")
            return;

        IWGameManager iwg = GameManager.Instance() as IWGameManager;
        if (iwg)
        {
            iwg.EnterDepot(true); //Entra dentro a un deposito
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag != "IWTrigger")
            return;

        IWGameManager iwg = GameManager.Instance() as IWGameManager;
        if (iwg)
        {
            iwg.EnterDepot(false); //Esce da un deposito
        }
    }

}
