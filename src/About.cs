/*
 * Fills an about screen. Two labels get the company and game names from a ReleaseInf asset. Start
 * then maps the asset's download name to a CompanyName through GYManager, and uses that name as
 * the folder segment for a remote fetch. Load starts one DownloadText coroutine per text file; the
 * two run side by side, and each writes its label when its own download finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class About : MonoBehaviour
{
    public ReleaseInf releaseInf;
    private CompanyName companyName;
    public Text yh;
    public Text ys;
    public Text company;
    public Text game;

    // Start is called before the first frame update
    void Start()
    {
        company.text = "公司名称:" + releaseInf.baseInf_CompanyName;
        game.text = "游戏名称:" + releaseInf.gameName;

        // When no substring matches, GetName returns CompanyName.None, and that name still becomes
        // the folder segment of the URL.
        companyName = GYManager.GetName(releaseInf.yyDownloadName);
        Debug.Log("companyName========" + companyName.ToString());

        Load("https://downloads.example/apk/raw/", companyName.ToString());
    }
    public void Load(string path, string companyName)
    {
        string folder = path + companyName;
        StartCoroutine(DownloadText(folder, "yhxy"));
        StartCoroutine(DownloadText(folder, "yszc"));
    }
    public IEnumerator DownloadText(string path, string fileName)
    {
   
        string url = path + "/" + fileName + ".txt";
        Debug.Log("info==" + url);
        WWW w = new WWW(url);
        yield return w;
        Debug.Log("w==" + w.text);
        // The file name alone picks the target label, so a name other than these two is fetched
        // but written to no label.
        switch (fileName)
        {
            case "yhxy":
                yh.text = w.text;
                break;
            case "yszc":
                ys.text = w.text;
                break;
        }
        // The text has already been copied into the label, so the request can be released here.
        w.Dispose();
    }
}
