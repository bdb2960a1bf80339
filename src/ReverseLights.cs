using UnityEngine;

public class ReverseLights : MonoBehaviour
{
	[HideInInspector]public Drivetrain drivetrain;
	public Material ReverseMat;
    public float InitialIntensity = 0f;
    private float startValue;
    private float intensityValue;

    void Awake()
    {
        drivetrain = transform.GetComponent<Drivetrain>();
        // When the material is set and no initial intensity is given, the material's own value is
        // the resting level. Otherwise the given value is written to the material, if there is one
        // yet; Initialize supplies a later one.
        if (ReverseMat && InitialIntensity == 0f)
        {
            startValue = ReverseMat.GetFloat("_Intensity");
        }
        else
        {
            startValue = InitialIntensity;
            if (ReverseMat)
                ReverseMat.SetFloat("_Intensity", startValue);
        }
    }

    public void Initialize(Material mat)
    {
        ReverseMat = mat;

        if (InitialIntensity == 0f)
        {
            // The new material's own value is the resting level, as in Awake.
            startValue = intensityValue = mat.GetFloat("_Intensity");
        }
        else
        {
            intensityValue = InitialIntensity;
            ReverseMat.SetFloat("_Intensity", intensityValue);
        }
    }

    void FixedUpdate()
	{
		if(ReverseMat)
		{
			if(drivetrain.firstReverse == drivetrain.gear)
			{
				if(intensityValue < startValue + 1f)
				{
					// The light moves at 10 units per second, so reaching the +1 target takes
					// about 0.1 s.
					intensityValue += Time.deltaTime / 0.1f;
					ReverseMat.SetFloat("_Intensity", intensityValue);
				}
			}
			else
			{
				if(intensityValue > startValue)
				{
					intensityValue -= Time.deltaTime / 0.1f;
					ReverseMat.SetFloat("_Intensity", intensityValue);
				}
			}
		}
	}

}
