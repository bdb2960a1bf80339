/*
 * Component that only holds an integer ID on its game object.
 */
using UnityEngine;

public class EngineProperties : MonoBehaviour
{
	public int ID;
}
