// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: Camera (perspective projection).
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public int cullingMask = -1;

		public float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Object found in Object.FindObjectsOfType(typeof(Camera)))
				{
					Camera camera = found as Camera;
					if (camera != null && camera.enabled && camera.gameObject.active && camera.gameObject.tag == "MainCamera") return camera;
				}
				return null;
			}
		}

		public static Camera mainCamera { get { return main; } }

		// Viewport (0,0) is bottom-left, (1,1) top-right; z is the distance in front of the camera along its +z.
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfWidth = halfHeight * aspect;
			Vector3 local = new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewport(position));
		}

		// From the near plane, away from the camera's position.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 viewport = ScreenToViewport(position);
			Vector3 onNearPlane = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, nearClipPlane));
			return new Ray(onNearPlane, onNearPlane - transform.position);
		}

		static Vector3 ScreenToViewport(Vector3 position)
		{
			return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
		}
	}
}
