using UnityEngine;

/// <summary>
/// The car wash's trigger, the twin of FireDepotTrigger: the player's vehicle trigger (tagged
/// IWTrigger) entering or leaving it shows or hides the car wash button.
/// </summary>
public class CarwashTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag != "IWTrigger")
            return;

        IWGameManager iwg = GameManager.Instance() as IWGameManager;
        if (iwg)
        {
            iwg.OnCarwash(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag != "IWTrigger")
            return;

        IWGameManager iwg = GameManager.Instance() as IWGameManager;
        if (iwg)
        {
            iwg.OnCarwash(false);
        }
    }
}
