/*
 * Shows entry and exit arrows on a depot cell. Every arrow is hidden first, then an entry or exit
 * arrow is chosen by matching a direction against the set right-turn and straight directions.
 */
using UnityEngine;

public class IWFireDepotCell : IWCell
{
    public Transform Spawn;

    public IWDirection TurnRightEntry;
    public IWDirection TurnRightExit;
    public IWDirection StraightEntry;
    public IWDirection StraightExit;

    public GameObject EnterTurnRight;
    public GameObject EnterTurnLeft;
    public GameObject EnterStraight;

    public GameObject ExitTurnRight;
    public GameObject ExitTurnLeft;
    public GameObject ExitStraight;

    /// <summary>
    /// Hides all six arrows, skipping any that are not assigned.
    /// </summary>
    public void ResetDirectionArrows()
    {
        if (EnterTurnLeft)
        {
            EnterTurnLeft.SetActive(false);
        }

        if (EnterTurnRight)
        {
            EnterTurnRight.SetActive(false);
        }

        if (ExitTurnLeft)
        {
            ExitTurnLeft.SetActive(false);
        }

        if (ExitTurnRight)
        {
            ExitTurnRight.SetActive(false);
        }

        if (ExitStraight)
        {
            ExitStraight.SetActive(false);
        }

        if (EnterStraight)
        {
            EnterStraight.SetActive(false);
        }
    }

    /// <summary>
    /// A direction matching neither TurnRightEntry nor StraightEntry shows the left-turn arrow.
    /// </summary>
    public void ShowDepotEntryDirection(IWDirection entry)
    {
        if (this.TurnRightEntry == entry)
        {
            if (this.EnterTurnRight)
            {
                EnterTurnRight.SetActive(true);
            }
        }
        else if (this.StraightEntry == entry)
        {
            if (this.EnterStraight)
            {
                EnterStraight.SetActive(true);
            }
        }
        else
        {
            if (this.EnterTurnLeft)
            {
                EnterTurnLeft.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Exit follows the same choice; an unmatched direction shows the left-turn arrow.
    /// </summary>
    public void ShowDepotExitDirection(IWDirection exit)
    {
        if (this.TurnRightExit == exit)
        {
            if (this.ExitTurnRight)
            {
                ExitTurnRight.SetActive(true);
            }
        }
        else if (this.StraightExit == exit)
        {
            if (this.ExitStraight)
            {
                ExitStraight.SetActive(true);
            }
        }
        else
        {
            if (this.ExitTurnLeft)
            {
                ExitTurnLeft.SetActive(true);
            }
        }
    }

    /// <summary>
    /// A newly enabled cell starts with every arrow hidden.
    /// </summary>
    void OnEnable()
    {
        this.ResetDirectionArrows();
    }

    /// <summary>
    /// Clears the depot arrows as well as whatever the base cell hides.
    /// </summary>
    public override void HideDirectionArrow()
    {
        base.HideDirectionArrow();
        this.ResetDirectionArrows();
    }
}
