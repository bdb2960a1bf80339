/*
 * Picks which direction arrow an intersection cell shows for a given entry side and exit side.
 * Straight passes and four of the turns go to the base cell's handling. The other four turns
 * choose between the ArrowOff and ArrowOn objects, depending on which further side of the cell is
 * an exit. The chosen object then replaces the arrow recorded as active.
 */
using UnityEngine;

public class IWRTIntersection : IWCell
{
	public GameObject ArrowOff, ArrowOn;

    public override void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
    {
        // Entry opposite exit is a straight pass, and the four turns below it (N→E, S→W, W→N, E→S)
        // are also left to the base class; every other pair falls through to the arrow choice.
        if (cellentry == IWManager.GetOppositeDirection(cellexit))
        {
            base.ShowDirectionArrow(cellentry, cellexit);
            return;
        }

        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast)
        {
            base.ShowDirectionArrow(cellentry, cellexit);
            return;
        }

        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest)
        {
            base.ShowDirectionArrow(cellentry, cellexit);
            return;
        }

        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth)
        {
            base.ShowDirectionArrow(cellentry, cellexit);
            return;
        }

        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth)
        {
            base.ShowDirectionArrow(cellentry, cellexit);
            return;
        }

        // The checks run in order and a later match overwrites an earlier one. For S→E, ArrowOff
        // is picked if North is an exit, then ArrowOn if West is; with both exits ArrowOn wins.
        GameObject arrow = null;
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWNorth))
        {
            arrow = ArrowOff;
        }

        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWSouth))
        {
            arrow = ArrowOff;
        }

        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWEast))
        {
            arrow = ArrowOff;
        }

        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWWest))
        {
            arrow = ArrowOff;
        }

        // If no check matches, arrow stays null and the arrow currently shown is left as it is.
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWWest))
        {
            arrow = ArrowOn;
        }

        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWEast))
        {
            arrow = ArrowOn;
        }

        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWNorth))
        {
            arrow = ArrowOn;
        }

        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWSouth))
        {
            arrow = ArrowOn;
        }

        // The previous arrow is hidden only when a new one has been chosen, so exactly one arrow
        // object stays active after a successful pick.
        if(arrow != null)
        {
            if(_activeDirectionArrow)
				_activeDirectionArrow.SetActive(false);
        }

        if (arrow != null)
        {
            arrow.SetActive(true);
            _activeDirectionArrow = arrow;
        }
    }
}
