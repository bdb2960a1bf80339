/*
 * Opens the accessory picker for one accessory type. The pressed button's Tag carries the type as
 * an int. The vehicle manager's accessories of that type are gathered, and the matching camera
 * path is chosen. All of this is handed to AccessorySheet, and the path is played once the sheet
 * manager accepts the switch. VIM must be set before OnAccessory runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class AccessoriesSheet : SSMenuSheet
{

    public AccessorySheet           Accessory;
    public CameraPathAnimator       ToMisc;
    public CameraPathAnimator       ToBeacons;
    public CameraPathAnimator       ToExhaust;
    public CameraPathAnimator       ToBullbar;
    public CameraPathAnimator       ToSunshade;

    private VehicleInputManager     _vim;
    public VehicleInputManager VIM { get { return _vim; } set { _vim = value; } }

    public void OnAccessory()
    {
        // UIButton.current is the button whose click is being handled, so this works only when
        // called from a button event.
        Tag tag = UIButton.current.GetComponent<Tag>();

        List<AccessoryProperties> accessories = new List<AccessoryProperties>();

        foreach (AccessoryProperties a in _vim.Accessories)
        {
            if (a.Type == (AccessoryType)tag.IntValue)
            {
                accessories.Add(a);
            }
        }
        
        // A type with no case here keeps null, so the sheet switches with the default
        // TransitionTime and no camera move.
        CameraPathAnimator  accAnim     = null;
        AccessoryType       accType    = (AccessoryType)tag.IntValue;
        if (accType == AccessoryType.eBeacons)
        {
            accAnim = ToBeacons;
        }
        else if (accType == AccessoryType.eBullbar)
        {
            accAnim = ToBullbar;
        }
        else if (accType == AccessoryType.eExhaust)
        {
            accAnim = ToExhaust;
        }
        else if (accType == AccessoryType.eMisc)
        {
            accAnim = ToMisc;
        }
        else if (accType == AccessoryType.eSunshade)
        {
            accAnim = ToSunshade;
        }

        Accessory.Accessories       = accessories;
        Accessory.AccessoryType     = accType;
        Accessory.PrevAnim          = accAnim;

        // With a path, the transition lasts as long as the path's animation; the path plays only
        // if ActivateSheet reports success.
        bool res = _manager.ActivateSheet(Accessory, false, accAnim == null ? TransitionTime : accAnim.animationDuration);
        if (res && accAnim != null)
        {
            accAnim.PlayForward();
        }
    }
}
