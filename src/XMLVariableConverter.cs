/*
 * An empty class with no fields, methods or behaviour of its own.
 */
using UnityEngine;
using System.Xml.Serialization;


public class XMLVariableConverter { 
}
