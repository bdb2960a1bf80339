/*
 * Draws a click-to-open single-choice list in immediate-mode GUI. A mouse-down inside the label
 * opens a one-column selection grid, and the next mouse-up closes it and returns true. The caller
 * keeps showList and listEntry across frames through the ref parameters.
 */
using System.Collections.Generic;
using UnityEngine;

public class Popup
{
	static private int popupListHash =  "PopupList".GetHashCode();
	
	public static bool List (Rect position, ref bool showList, ref int listEntry, string[] listContent)
	{
		// The fixed hash keeps this control's ID steady between frames, so each event reaches the
		// same control.
		var controlID = GUIUtility.GetControlID( popupListHash, FocusType.Passive );
		var done = false;
		
		switch (Event.current.GetTypeForControl(controlID))
		{
			case EventType.MouseDown:
				if (position.Contains(Event.current.mousePosition))
				{
					GUIUtility.hotControl = controlID;
					showList = true;
				}
				break;
			case EventType.MouseUp:
				if (showList) {
					done = true;
				}
			    break;
		}
		
		// listEntry has to be a valid index into listContent.
		GUI.Label(position, listContent[listEntry]);
		
		if (showList) {
			// With height 20 and three entries, the grid is (20 + 20) * 3 = 120 tall.
			var listRect = new Rect(position.x, position.y, position.width, (position.height + 20) * listContent.Length);
			GUI.Box(listRect, string.Empty);
			listEntry = GUI.SelectionGrid(listRect, listEntry, listContent, 1);
		}
		
		if (done) {
			showList = false;
		}
		
		return done;
	} 
}
