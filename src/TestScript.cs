using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// Reads the first line of StreamingAssets/TEST.txt (inside the package's jar on Android) and logs it.
/// </summary>
public class TestScript : MonoBehaviour
{
    public List<GameObject> TestList = new List<GameObject>();

    IEnumerator Start()
    {
        // File cannot read a jar: URL; WWW can. On Android the folder's files lie at the jar's assets/.
        WWW w = new WWW(Application.streamingAssetsPath + "/TEST.txt");
        yield return w;
        string[] list= w.text.Split('\n');
        Debug.Log(list[0]);
        w.Dispose();
    }
}
