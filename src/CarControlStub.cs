/// <summary>
/// The set of driving inputs a traffic car works out before handing them to its controller.
/// </summary>
public class CarControlStub
{
	public float steerInput;
	public float motorInput;
	public float brakeInput;
	public int gearInput;
	// Steering angle in degrees that gives full steer.
	public float steerMax = 35f;
}
