/*
 * Declares a class holding one static method whose body is empty.
 */
using UnityEngine;

public class AOTDummy {
	public static void Dummy ()
	{
	}
}
