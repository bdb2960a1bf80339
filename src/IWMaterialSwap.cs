using System;
using UnityEngine;

/// <summary>
/// For one level, Base takes on the look of Override.
/// </summary>
[Serializable]
public class IWMaterialSwap
{
	public Material Base;
	public Material Override;
}
