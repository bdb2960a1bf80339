/*
 * Holds inspector references to a main object and an object array.
 */
using UnityEngine;

public class ExtractChildObjects : MonoBehaviour {
	public GameObject MainObject;
	public GameObject[] Objects;
}
