/*
 * Shows the one direction arrow that matches a path entering this intersection cell from one side
 * and leaving by another. Each arrow is a separate scene object stored in the fields below.
 * ShowDirectionArrow picks one from the entry and exit directions. It hides the arrow it showed
 * last, tracked in the inherited _activeDirectionArrow, and then activates the new one.
 */
using UnityEngine;

public class IWIntersection : IWCell
{ 
	/// <summary>
	/// Each field is named entry-to-exit, so N2S is the arrow for entering from North and leaving
	/// South. The twelve fields cover every ordered pair of different directions.
	/// </summary>
	[SerializeField][HideInInspector] public GameObject N2S;
	[SerializeField][HideInInspector] public GameObject S2N;	
	[SerializeField][HideInInspector] public GameObject E2W;
	[SerializeField][HideInInspector] public GameObject W2E;
	[SerializeField][HideInInspector] public GameObject N2E;
	[SerializeField][HideInInspector] public GameObject N2W;
	[SerializeField][HideInInspector] public GameObject S2W;
	[SerializeField][HideInInspector] public GameObject S2E;
	[SerializeField][HideInInspector] public GameObject E2N;
	[SerializeField][HideInInspector] public GameObject E2S;
	[SerializeField][HideInInspector] public GameObject W2N;
	[SerializeField][HideInInspector] public GameObject W2S;

	[HideInInspector] public bool ArrowsFoldout;


	public override void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
	{
		// Stays null when entry equals exit or when the matching field is unassigned, and then the
		// shown arrow is left unchanged.
		GameObject arrow=null;

		if(cellentry==IWDirection.IWNorth && cellexit==IWDirection.IWSouth) {arrow = this.N2S;}
		if(cellentry==IWDirection.IWNorth && cellexit==IWDirection.IWWest) {arrow =  this.N2W;}
		if(cellentry==IWDirection.IWNorth && cellexit==IWDirection.IWEast) {arrow =  this.N2E;}

		if(cellentry==IWDirection.IWSouth && cellexit==IWDirection.IWNorth) {arrow =  this.S2N;}
		if(cellentry==IWDirection.IWSouth && cellexit==IWDirection.IWWest) {arrow =  this.S2W;}
		if(cellentry==IWDirection.IWSouth && cellexit==IWDirection.IWEast) {arrow =  this.S2E;}

		if(cellentry==IWDirection.IWEast && cellexit==IWDirection.IWSouth) {arrow =  this.E2S;}
		if(cellentry==IWDirection.IWEast && cellexit==IWDirection.IWWest) {arrow =  this.E2W;}
		if(cellentry==IWDirection.IWEast && cellexit==IWDirection.IWNorth) {arrow =  this.E2N;}

		if(cellentry==IWDirection.IWWest && cellexit==IWDirection.IWSouth) {arrow =  this.W2S;}
		if(cellentry==IWDirection.IWWest && cellexit==IWDirection.IWNorth) {arrow =  this.W2N;}
		if(cellentry==IWDirection.IWWest && cellexit==IWDirection.IWEast) {arrow =  this.W2E;}

		if(arrow != null)
		{
			// The previous arrow is hidden before the new one is shown, so repeated calls leave
			// just one arrow from this method visible.
			if(_activeDirectionArrow) {_activeDirectionArrow.SetActive(false);}
			arrow.SetActive(true);
			_activeDirectionArrow=arrow;
		}
	}
}
