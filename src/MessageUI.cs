/*
 * Drives one modal dialog: Show fills title, text and button label and fades in; OnOk fades out
 * once and runs the OK callback. When the fade ends, the dialog deactivates and calls the closed
 * callback, which MessageManager uses to show its next message.
 */
using UnityEngine;

public class MessageUI : MonoBehaviour{
   public UILabel Title;
   public UILabel Message;
   public UILabel OkLabel;
   private string _defaultOkLabel;


   private SSTools.Callback _okCallback;
   private SSTools.Callback _closedCallback;

   private EventDelegate _onFinishedDelegate;

   /// <summary>
   /// Blocks repeated OK presses while the dialog fades out.
   /// </summary>
   private bool _done = false;

   private void Hide()
   {
      TweenAlpha tween = GetComponent<TweenAlpha>();
      if (_onFinishedDelegate == null)
         _onFinishedDelegate = new EventDelegate(OnFinished);

      tween.SetOnFinished(_onFinishedDelegate);
      tween.PlayReverse();
      _done = true;
   }

   private void OnFinished()
   {
      GetComponent<TweenAlpha>().RemoveOnFinished(_onFinishedDelegate);
      gameObject.SetActive(false);
      if (_closedCallback != null)
         _closedCallback();
   }

   public void OnOk()
   {
      if (_done)
         return;
      // Hidden first, so that a message the callback shows stays open.
      Hide();
      if (_okCallback != null)
         _okCallback();
   }	

	public void Show(string title, string message, SSTools.Callback okCallback = null, SSTools.Callback onClosedCallback = null, string oktext = null)
   {
      _done = false;
      // The label's first text is kept as default, so a custom oktext does not carry over to later
      // messages.
      if (string.IsNullOrEmpty(_defaultOkLabel))
      {
         _defaultOkLabel = OkLabel.text;
      }
      _okCallback = okCallback;
      _closedCallback = onClosedCallback;
      Title.text = title;
      Message.text = message;
      
      if(!string.IsNullOrEmpty(oktext))
         OkLabel.text = oktext;
      else
         OkLabel.text = _defaultOkLabel;

      gameObject.SetActive(true);
      TweenAlpha tween = GetComponent<TweenAlpha>();
      // Clearing drops a pending OnFinished from an earlier hide before fading in.
      tween.onFinished.Clear();
      tween.value = 0f;
      tween.PlayForward();
   }
}
