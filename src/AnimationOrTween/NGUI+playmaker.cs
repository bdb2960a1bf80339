using UnityEngine;

/// <summary>
/// General callback delegates taking no argument, one argument or two typed arguments.
/// </summary>
public delegate void CallBack();
public delegate void CallBack<T>(T arg1);
public delegate void CallBack<T, K>(T arg1, K arg2);

namespace AnimationOrTween
{
	/// <summary>
	/// Direction that a tween will play.
	/// </summary>
	[DoNotObfuscateNGUI]
	public enum Direction
	{
		/// <summary>
		/// Reverse direction.
		/// </summary>
		Reverse = -1,

		/// <summary>
		/// Play the tween in the last known direction.
		/// </summary>
		Toggle = 0,

		/// <summary>
		/// Forward direction.
		/// </summary>
		Forward = 1,
	}

	/// <summary>
	/// When this tween should be enabled or disabled.
	/// </summary>
	[DoNotObfuscateNGUI]
	public enum EnableCondition
	{
		/// <summary>
		/// Do not do a thing -- leave component states as they are and play the animation.
		/// </summary>
		DoNothing = 0,

		/// <summary>
		/// Temporarily enable the animation if its components are currently disabled.
		/// </summary>
		EnableThenPlay = 1,

		/// <summary>
		/// The active state is ignored -- the animation will be played regardless.
		/// </summary>
		IgnoreDisabledState = 2,
	}

	/// <summary>
	/// Setting this variable will enable or disable what components get disabled automatically.
	/// </summary>
	[DoNotObfuscateNGUI]
	public enum DisableCondition
	{
		/// <summary>
		/// Completely disable all components when the animation finishes playing in reverse.
		/// </summary>
		DisableAfterReverse = -1,

		/// <summary>
		/// Don't do anything. Leave the animation and all components enabled.
		/// </summary>
		DoNotDisable = 0,

		/// <summary>
		/// Completely disable all components the animation finishes playing in the forward direction.
		/// </summary>
		DisableAfterForward = 1,
	}

	/// <summary>
	/// Specify the trigger condition that causes tweening playback.
	/// </summary>
	[DoNotObfuscateNGUI]
	public enum Trigger
	{
		/// <summary>
		/// Invokes callback.
		/// </summary>
		OnClick,

		/// <summary>
		/// Plays animation if the mouse hovers over the collider, reversing the animation if the mouse stops hovering over the collider.
		/// </summary>
		OnHover,

		/// <summary>
		/// Plays animation if the mouse presses down or releases over the collider, reversing the animation if the mouse holds down or releases outside the collider.
		/// </summary>
		OnPress,

		/// <summary>
		/// Plays animation if the mouse hovers over the collider. Does not reverse.
		/// </summary>
		OnHoverTrue,

		/// <summary>
		/// Plays animation if the mouse no longer hovers over the collider. Does not reverse.
		/// </summary>
		OnHoverFalse,

		/// <summary>
		/// Plays animation if the mouse puts the collider into a pressed state or releases the collider. Does not reverse.
		/// </summary>
		OnPressTrue,

		/// <summary>
		/// Plays animation if the mouse holds or releases the collider outside of it, reversing the animation if the mouse goes over the collider and holds it. Does not reverse.
		/// </summary>
		OnPressFalse,

		/// <summary>
		/// Plays animation if the mouse presses down or un-presses over the collider. Does not reverse.
		/// </summary>
		OnActivate,

		/// <summary>
		/// Plays animation if the mouse end presses the collider. Does not reverse.
		/// </summary>
		OnActivateTrue,

		/// <summary>
		/// Plays animation if the mouse releases the collider outside of it. Does not reverse.
		/// </summary>
		OnActivateFalse,

		/// <summary>
		/// Invokes callback if the mouse double-presses the collider.
		/// </summary>
		OnDoubleClick,

		/// <summary>
		/// Plays animation when the collider gets selected (useful for input fields).
		/// </summary>
		OnSelect,

		/// <summary>
		/// Plays animation when the collider gets selected (useful for input fields).
		/// </summary>
		OnSelectTrue,

		/// <summary>
		/// Plays animation when the collider gets deselected (useful for input fields).
		/// </summary>
		OnSelectFalse,
	}

}
