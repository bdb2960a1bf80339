/*
 * Plain string records for ad state, with no behavior.
 */
using UnityEngine;

public class AdsState
{
    public string id;
    public string state;
}

public class Data
{
    public string id;
    public string state;
    public string timeInterval;
    public string totalClickTime;
    public string act;
}
