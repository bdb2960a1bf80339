/*
 * Asset created in the editor that holds release text. About reads the game name and company line,
 * and passes the download name to GYManager to find the company.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ReleaseInf", menuName = "ReleaseInformation", order = 2)]
public class ReleaseInf : ScriptableObject
{
    //游戏名称
    [Space(10)]
    public string gameName;

    [Space(10)]
    public string yyDownloadName;

    [Space(10)]
    [TextAreaAttribute(1, 2)]
    public string baseInf_CompanyName;
    [TextAreaAttribute(3, 7)]
    public string totalInf;

    void OnValidate()
    {

    }
}
