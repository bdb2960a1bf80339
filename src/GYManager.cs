/*
 * Maps a download name to a CompanyName by substring tests in a fixed order; the first match wins,
 * and None is returned when nothing matches. It also loads a text resource from a company folder
 * by file name.
 */
using UnityEngine;
using System;
using LitJson;



public static class GYManager
{
    /// <summary>
    /// When a name holds two of the keys, the earlier test wins. Contains compares
    /// case-sensitively, and a null name throws.
    /// </summary>
    public static CompanyName GetName(string companyName)
    {
        if (companyName.Contains("melvolix"))
        {
            return CompanyName.cchl;
        }
        if (companyName.Contains("fenlanex"))
        {
            return CompanyName.ccsk;
        }
        if (companyName.Contains("calrivio"))
        {
            return CompanyName.hs;
        }
        if (companyName.Contains("金凤凰"))
        {
            return CompanyName.jfh;
        }
        if (companyName.Contains("zensano"))
        {
            return CompanyName.lyt;
        }
        if (companyName.Contains("lorvano"))
        {
            return CompanyName.sns;
        }
        if (companyName.Contains("dortebex"))
        {
            return CompanyName.szlh;
        }
        if (companyName.Contains("milelor"))
        {
            return CompanyName.yly;
        }
        if (companyName.Contains("meltavel"))
        {
            return CompanyName.zjld;
        }
        if (companyName.Contains("mirobex"))
        {
            return CompanyName.zyhl;
        }
        if (companyName.Contains("telralia"))
        {
            return CompanyName.zytd;
        }
        return CompanyName.None;

    }
    public static string LoadInfo(string companyName, string fileName)
    {
        // Loads Resources path raw/{company}/{file} without an extension; Load returns null for a
        // missing asset, so reading .text then throws.
        return Resources.Load<TextAsset>("raw/" + companyName + "/" + fileName).text;
    }
}
