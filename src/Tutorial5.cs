/*
 * Sets child tween durations from the current progress bar's value.
 */
using UnityEngine;

public class Tutorial5 : MonoBehaviour
{
    public void SetDurationToCurrentProgress()
    {
        foreach (var tweener in GetComponentsInChildren<UITweener>())
        {
            // Progress 0 gives 2 s, 0.5 gives 1.25 s, and 1 gives 0.5 s.
            tweener.duration = Mathf.Lerp(2.0f, 0.5f, UIProgressBar.current.value);
        }
    }
}
