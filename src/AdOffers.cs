/// <summary>
/// Base class for ad offer providers whose defaults show nothing. Both readiness checks return
/// false, and ShowVideo and ShowWall only store their callbacks, which this class never invokes.
/// Initialize stores the user ID and the availability callback but does not set _init, so
/// IsInitialized stays false unless a subclass sets it. UnInitialize drops only the availability
/// callback, and GetTotalCredits returns the _totalCredits field.
/// </summary>
public class AdOffers
{
	protected string _userid;
	protected bool _init;

	protected int _totalCredits;

	protected SSTools.CallbackArg _onVideoSuccess;
	protected SSTools.Callback _onVideoFailed;
	protected SSTools.CallbackArg _onWallCompleted;
	protected SSTools.CallbackArg _onAvailabilityChanged;

	public bool IsInitialized()
	{
		return _init;
	}

	public virtual void Initialize(string userid, SSTools.CallbackArg onAvailabilityChanged = null)
	{
		_userid = userid;
		_onAvailabilityChanged = onAvailabilityChanged;
	}

    public virtual void UnInitialize()
    {
        _onAvailabilityChanged = null;
    }

	public virtual bool IsVideoReady()
	{
		return false;
	}

	public virtual void ShowVideo(SSTools.CallbackArg success, SSTools.Callback fail)
	{
		_onVideoSuccess = success;
		_onVideoFailed = fail;
	}

	public virtual bool IsWallReady()
	{
		return false;
	}

	public virtual void ShowWall(SSTools.CallbackArg onCompleted)
	{
		_onWallCompleted = onCompleted;
	}

	public virtual void OnPause(bool pause)
	{
	}

	public virtual string GetDefaultUserId()
	{
		return null;
	}

	public virtual void Tick()
	{
	}

	public virtual int GetTotalCredits()
	{
		return _totalCredits;
	}

	public virtual string GetProviderId()
	{
		return "adxp";
	}

	public virtual void SetUserId(string userid)
	{
	}
}
