/*
 * Shared constants and helpers. ADsID holds the string codes that UnityCallSDK sends to the native
 * plugin and matches again in its reply switch. PlayerPrefsIDS holds preference keys; a
 * CheckFirstInGame value of 0 holds ad screens back. Utils shuffles lists, loads Resources text
 * and returns the data path.
 */
using System.Collections;
using System.Collections.Generic;
using System;

internal class ADsID
{
    public static readonly string kefu = "100";
    public static readonly string DontOpen = "暂不开放";
    public static readonly string KaiPing = "103";
    public static readonly string InformationBoard = "132";
    public static readonly string Loading = "113";
    public static readonly string OpenBannerTop = "104";
    public static readonly string OpenBannerBottom = "126";
    public static readonly string CloseBanner = "112";
    public static readonly string InsertAD_01 = "106";
	public static readonly string StorePannel = "118";
	public static readonly string SelectLvel = "108";
    public static readonly string Pause = "105";
    public static readonly string Win = "114";
    public static readonly string Faild = "131";
    public static readonly string ADForWater = "50";
    public static readonly string ADForFuel = "51";
    public static readonly string ADForMoney = "52";
    public static readonly string Coin_2w = "1";
    public static readonly string Coin_5w = "2";
    public static readonly string Coin_10w = "3";
    public static readonly string initAndroid = "800";
}
public class PlayerPrefsIDS
{
    public static readonly string CheckFirstInGame = "CheckFirstInGame";

    public static readonly string CommonLevel = "Level";
    public static readonly string DoubleCoinDNA = "DoubleCoinDNATime";

}
public static class Utils
{
    /// <summary>
    /// Fisher–Yates shuffle: n walks down from Count - 1 to 1 and swaps slot n with a random slot
    /// in 0..n. Integer Random.Range excludes its max, hence n + 1. For three items, n = 2 picks k
    /// in 0..2, then n = 1 picks k in 0..1.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = UnityEngine.Random.Range(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Resources.Load takes paths without an extension, so .xml is stripped first; a missing asset
    /// returns null.
    /// </summary>
    public static string LoadConfig(string assetFile)
    {
        if (assetFile.EndsWith(".xml"))
        {
            assetFile = assetFile.Replace(".xml", String.Empty);
        }
        UnityEngine.TextAsset text = (UnityEngine.TextAsset)UnityEngine.Resources.Load(assetFile, typeof(UnityEngine.TextAsset));

        if (text == null)
        {
            return null;
        }

        return text.text;
    }

    public static string getDataPath()
    {
        return UnityEngine.Application.persistentDataPath;
    }
}
