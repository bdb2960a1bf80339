/*
 * Base for menu screens: a sheet shows or hides its Objs and receives the shared API, player and
 * data objects through Initialize. It moves to NextSheet or PrevSheet by asking MenuSheetManager
 * to switch, playing the matching camera path only when the switch is accepted. The manager calls
 * the fade hooks, and _sheetVisible is true from fade-in completion until deactivation.
 */
using UnityEngine;

public class MenuSheet : MonoBehaviour {

   public GameObject [] Objs;
   public MenuSheet NextSheet;
   public MenuSheet PrevSheet;
   public CameraPathAnimator NextAnim;
   public bool ReverseNextAnim;
   public CameraPathAnimator PrevAnim;
   public bool ReversePrevAnim;

   protected MenuSheetManager _manager = null;
   protected LocalPlayer _local = null;
   protected APIManager _api = null;
   protected bool _sheetVisible = false;
   protected GameDataProperties _data;
   // Use this for initialization
   protected virtual void Awake()
   {
      // The parent's manager is used until Initialize replaces it; every sheet starts hidden.
      _manager = GetComponentInParent<MenuSheetManager>();
      DeactivateSheet();

   }
   protected virtual void Start () {
	}
	
	// Update is called once per frame
   protected virtual void Update () {
	
	}

   public virtual void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd)
   {
      _manager = mgr;
      _api = api;
      _local = local;
      _data = gd;
   }

   public virtual void ActivateSheet()
   {

      foreach (GameObject go in Objs)
      {
         go.SetActive(true);
      }
   }

   public virtual void DeactivateSheet()
   {
      foreach (GameObject go in Objs)
      {
         go.SetActive(false);
      }

      _sheetVisible = false;
   }

   public virtual void OnFadeInCompleted()
   {
      _sheetVisible = true;
   }
   public virtual void OnFadeInStarted()
   {
      
   }

   public virtual void OnFadeOutStarted()
   {
      
   }

   public virtual void OnNextButton()
   {
      if (NextSheet)
      {
         
         // The camera path's duration is the transition time, which the manager halves per fade;
         // without a path, 0 selects the default time.
         if (_manager.ActivateSheet(NextSheet, false, NextAnim != null ? NextAnim.animationDuration : 0f))
         {
            if (NextAnim)
            {
               if (ReverseNextAnim)
                  NextAnim.PlayReverse();
               else
                  NextAnim.PlayForward();
            }
         }
      }
   }

   public virtual void OnPrevButton()
   {
      if (PrevSheet)
      {
         if (_manager.ActivateSheet(PrevSheet, false, PrevAnim != null ? PrevAnim.animationDuration : 0f))
         {
            if (PrevAnim)
            {
               if (ReversePrevAnim)
                  PrevAnim.PlayReverse();
               else
                  PrevAnim.PlayForward();
            }
         }
      }
   }

   protected virtual void OnDestroy()
   {
      
   }
}
