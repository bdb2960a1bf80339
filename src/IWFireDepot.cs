/*
 * An asset type with no added fields or behaviour.
 */
using UnityEngine;

public class IWFireDepot : IWAsset
{

}
