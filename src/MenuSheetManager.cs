/*
 * Switches menu sheets with an overlay fade: ActivateSheet fades out over the old sheet,
 * OnFadeOutCompleted swaps sheets and starts the fade in, and OnFadeInCompleted ends the switch. A
 * finish handler left on the active overlay marks a fade in progress, and new switches are refused
 * until it is removed. AutoActivateSheet stores a refused sheet and retries it after the next fade
 * in.
 */
using UnityEngine;
using System.Collections;

public class MenuSheetManager : MonoBehaviour {

   public float DefaultTransitionTime = 2f;
   public TweenAlpha Overlay;
   public TweenAlpha BlackOverlay;

   public SSNotification Notification;


   private MenuSheet _active = null;
   private MenuSheet _prev = null;
   private TweenAlpha _activeOverlay;
   private MenuSheet _autoactivate = null;

   public MenuSheet ActiveSheet { get { return _active; } }

   private EventDelegate _fadeInEventDelegate;
   private EventDelegate _fadeOutEventDelegate;



   void Start()
   {
      Overlay.gameObject.SetActive(true);
      BlackOverlay.gameObject.SetActive(true);
      // Full value at start, so the first activation begins from the black overlay.
      BlackOverlay.value = 1f;         
      _activeOverlay = BlackOverlay;
      _fadeInEventDelegate = new EventDelegate(OnFadeInCompleted);
      _fadeOutEventDelegate = new EventDelegate(OnFadeOutCompleted);
   }

   // Update is called once per frame
   void Update()
   {
   }

   void OnFadeOutCompleted()
   {
      if (_prev)
      {
         _prev.DeactivateSheet();
      }
      if (_active)
      {
         _active.ActivateSheet();
         _active.OnFadeInStarted();
      }

      // The same overlay plays the fade in, so its fade-out handler is swapped for the fade-in
      // one.
      _activeOverlay.RemoveOnFinished(_fadeOutEventDelegate);
      _activeOverlay.SetOnFinished(_fadeInEventDelegate);

      StartCoroutine(StartFadeIn());
   }

   IEnumerator StartFadeIn()
   {
      yield return new WaitForEndOfFrame();
      _activeOverlay.PlayForward();
   }

   void OnFadeInCompleted()
   {
      if (_activeOverlay == BlackOverlay)
      {
         BlackOverlay.gameObject.SetActive(false);
      }

      _activeOverlay.RemoveOnFinished(_fadeInEventDelegate);

      if (_active)
      {
         _active.OnFadeInCompleted();
         // The pending sheet is cleared only once a retry is accepted.
         if (_autoactivate != null && ActivateSheet(_autoactivate))
            _autoactivate = null;
      }
   }

   public bool ActivateSheet(MenuSheet sheet, bool blackTransition = false, float transitionTime = 0f)
   {
      //wait for fade in
      if (_active == sheet)
         return true;

      //wait for fade out    
      if (_activeOverlay.onFinished.Count > 0)
         return false;
      
      if (blackTransition)
      {
         BlackOverlay.gameObject.SetActive(true);
         _activeOverlay = BlackOverlay;
      }
      else
         _activeOverlay = Overlay;
      
      // Halved because each switch plays the overlay twice: 3 seconds gives 1.5 per fade, and 0 or
      // less uses DefaultTransitionTime, 2 giving 1.
      if (transitionTime <= 0f)
         _activeOverlay.duration = DefaultTransitionTime / 2f;
      
      else
         _activeOverlay.duration = transitionTime / 2f;
      
      _prev = _active;
      _active = sheet;

      // With no previous sheet there is nothing to fade out, so the new sheet shows at once and
      // only the fade in plays.
      if (_prev)
      {
         _activeOverlay.SetOnFinished(_fadeOutEventDelegate);
         _prev.OnFadeOutStarted();
         _activeOverlay.tweenFactor = 1f;
         _activeOverlay.PlayReverse();
         return true;
      }
      
      sheet.ActivateSheet();
      sheet.OnFadeInStarted();
      _activeOverlay.SetOnFinished(_fadeInEventDelegate);
      _activeOverlay.value = 1f;
      _activeOverlay.PlayForward();
      return true;      
   }

   public void AutoActivateSheet(MenuSheet sheet)
   {
      if (!ActivateSheet(sheet))
         _autoactivate = sheet;
   }


}
