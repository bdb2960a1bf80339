// Stand-in for the Unity engine: NavMeshAgent as plain state; with no navigation mesh it heads straight for its destination.
namespace UnityEngine.AI
{
	public class NavMeshAgent : Behaviour
	{
		private bool _hasPath;

		public float speed { get; set; } = 3.5f;
		public float stoppingDistance { get; set; }
		public Vector3 velocity { get; set; }
		public Vector3 destination { get; private set; }
		public bool isStopped { get; set; }

		// The velocity the agent wants: straight at the destination at full speed, until within stoppingDistance.
		public Vector3 desiredVelocity
		{
			get
			{
				if (!_hasPath || isStopped)
					return Vector3.zero;
				Vector3 to = destination - transform.position;
				return to.magnitude <= stoppingDistance ? Vector3.zero : to.normalized * speed;
			}
		}

		public bool SetDestination(Vector3 target)
		{
			destination = target;
			_hasPath = true;
			return true;
		}

		public void ResetPath() => _hasPath = false;
		public void Stop() => isStopped = true;
		public void Resume() => isStopped = false;
	}
}
