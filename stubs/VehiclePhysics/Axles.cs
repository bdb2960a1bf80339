// Stand-in for the vehicle physics package: the car's axles.
using System.Collections.Generic;
using UnityEngine;

public class Axles : MonoBehaviour
{
	public Axle frontAxle = new Axle();
	public Axle rearAxle = new Axle();
	public Axle[] otherAxles = new Axle[0];

	private Wheel[] _allWheels;

	public Wheel[] allWheels
	{
		get
		{
			if (_allWheels == null)
			{
				List<Wheel> wheels = new List<Wheel>(frontAxle.wheels);
				wheels.AddRange(rearAxle.wheels);
				foreach (Axle a in otherAxles)
					wheels.AddRange(a.wheels);
				_allWheels = wheels.ToArray();
			}
			return _allWheels;
		}
	}
}
