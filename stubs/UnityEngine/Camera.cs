// Stand-in for the Unity engine: Camera as plain state with a pinhole projection; Render draws nothing.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture { get; set; }

		/// <summary>
		/// This is always the full target or screen width, unlike Unity, which also scales it by
		/// the camera's viewport rect.
		/// </summary>
		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

		// The first enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (Camera cam in FindObjectsOfType<Camera>())
				{
					if (cam.enabled && cam.tag == "MainCamera")
						return cam;
				}
				return null;
			}
		}

		public void Render()
		{
		}

		// Half the view height at distance 1.
		private float HalfHeight => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float scale = local.z == 0f ? HalfHeight : HalfHeight * local.z;
			return new Vector3(0.5f + local.x / (scale * aspect) * 0.5f, 0.5f + local.y / scale * 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float scale = HalfHeight * position.z;
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * scale * aspect, (position.y - 0.5f) * 2f * scale, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = near - transform.position;
			return new Ray(near, direction.normalized);
		}
	}
}
