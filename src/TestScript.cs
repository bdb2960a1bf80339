using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// Reads the first line of StreamingAssets/TEST.txt through an Android jar path and logs it.
/// </summary>
public class TestScript : MonoBehaviour
{
    public List<GameObject> TestList = new List<GameObject>();

    void Start()
    {
        // File.ReadAllLines throws on a jar: path, and list[0] throws on an empty file.
        string[] list= File.ReadAllLines("jar:file://" + Application.dataPath + "!/assets/StreamingAssets/TEST.txt");
        Debug.Log(list[0]);
    }
}
