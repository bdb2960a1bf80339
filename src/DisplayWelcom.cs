/*
 * Start runs as a coroutine and hides the health notice panel two seconds after the object starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DisplayWelcom : MonoBehaviour
{
    public GameObject healthNoticePanel;
    public ReleaseInf releaseInf;
    public Text inf;


    IEnumerator Start()
    {
        // WaitForSeconds follows scaled time, so while timeScale is 0 the panel stays up.
        yield return new WaitForSeconds(2);
        healthNoticePanel.SetActive(false);
        yield return new WaitForSeconds(2);
    }
}
