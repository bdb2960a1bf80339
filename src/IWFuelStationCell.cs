/*
 * Shows fuel-station entry and exit arrows, picking right or left by comparing a direction with
 * RightTurnEntry, after hiding all arrows.
 */
using UnityEngine;

public class IWFuelStationCell : IWCell
{
    public IWDirection RightTurnEntry;

    public GameObject EnterRightArrow;
    public GameObject EnterLeftArrow;
    public GameObject ExitRightArrow;
    public GameObject ExitLeftArrow;

    /// <summary>
    /// Adds nothing to the base behaviour.
    /// </summary>
    public override void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
    {
        base.ShowDirectionArrow(cellentry, cellexit);
    }

    public void ResetDirectionArrows()
    {
        if (EnterRightArrow)
        {
            EnterRightArrow.SetActive(false);
        }

        if (EnterLeftArrow)
        {
            EnterLeftArrow.SetActive(false);
        }

        if (ExitRightArrow)
        {
            ExitRightArrow.SetActive(false);
        }

        if (ExitLeftArrow)
        {
            ExitLeftArrow.SetActive(false);
        }
    }

    public void ShowFuelEntryDirection(IWDirection entry)
    {
        // A direction equal to RightTurnEntry shows the right entry arrow; any other shows the
        // left one.
        if (this.RightTurnEntry == entry)
        {
            if (this.EnterRightArrow)
            {
                EnterRightArrow.SetActive(true);
            }
        }
        else
        {
            if (this.EnterLeftArrow)
            {
                EnterLeftArrow.SetActive(true);
            }
        }
    }

    public void ShowFuelExitDirection(IWDirection exit)
    {
        // Exit is also compared with RightTurnEntry, and a match shows the left exit arrow, the
        // opposite side to entry.
        if (this.RightTurnEntry == exit)
        {
            if (this.ExitLeftArrow)
            {
                ExitLeftArrow.SetActive(true);
            }
        }
        else
        {
            if (this.ExitRightArrow)
            {
                ExitRightArrow.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Enabling the cell hides every arrow.
    /// </summary>
    void OnEnable()
    {
        this.ResetDirectionArrows();
    }

    /// <summary>
    /// Hides the fuel arrows too, after the base cell's own hiding.
    /// </summary>
    public override void HideDirectionArrow()
    {
        base.HideDirectionArrow();
        this.ResetDirectionArrows();
    }
}
