// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: Renderer, Material, Mesh, MeshFilter, trail and line renderers, RenderSettings, Gizmos.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Visible while enabled on an active object that is not under an EZ GUI panel moved off screen; sends OnBecameVisible / OnBecameInvisible when that changes.
	public class Renderer : Component
	{
		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		Material[] m_Materials = new Material[0];
		[NonSerialized] HashSet<Material> m_Instances = new HashSet<Material>();
		[NonSerialized] bool m_WasVisible;

		public bool isVisible { get { return enabled && gameObject.active && UIPanelBase.OnScreen(transform); } }

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = null == value ? new Material[0] : (Material[])value.Clone(); }
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}

		// Reading material(s) gives this renderer its own copies, as in Unity.
		public Material[] materials
		{
			get { for (int i = 0; i < m_Materials.Length; i++) m_Materials[i] = OwnCopy(m_Materials[i]); return (Material[])m_Materials.Clone(); }
			set { sharedMaterials = value; }
		}

		public Material material
		{
			get { if (m_Materials.Length == 0) return null; m_Materials[0] = OwnCopy(m_Materials[0]); return m_Materials[0]; }
			set { sharedMaterial = value; }
		}

		Material OwnCopy(Material shared)
		{
			if (null == shared || m_Instances.Contains(shared)) return shared;
			Material copy = new Material(shared);
			copy.name = shared.name + " (Instance)";
			m_Instances.Add(copy);
			return copy;
		}

		void Update()
		{
			bool visible = isVisible;
			if (visible == m_WasVisible) return;
			m_WasVisible = visible;
			SendMessage(visible ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
		}
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[2];

		public void SetVertexCount(int count) { Array.Resize(ref m_Positions, count); }
		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		public Vector3 GetPosition(int index) { return m_Positions[index]; }
		public int positionCount { get { return m_Positions.Length; } }
	}

	// Named colours, floats and texture offsets/scales; color and the main texture are "_Color" and "_MainTex".
	public class Material : Object
	{
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();

		public Material() { }
		/// <summary>
		/// Only the colours, floats and texture offsets and scales kept here are copied. This stub
		/// has no shader or textures, which Unity's copy also carries.
		/// </summary>
		public Material(Material source)
		{
			name = source.name;
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
			m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		public void SetColor(string property, Color value) { m_Colors[property] = value; }
		public Color GetColor(string property) { Color c; return m_Colors.TryGetValue(property, out c) ? c : Color.white; }
		public void SetFloat(string property, float value) { m_Floats[property] = value; }
		public float GetFloat(string property) { float f; return m_Floats.TryGetValue(property, out f) ? f : 0f; }
		public void SetTextureOffset(string property, Vector2 offset) { m_Offsets[property] = offset; }
		public Vector2 GetTextureOffset(string property) { Vector2 v; return m_Offsets.TryGetValue(property, out v) ? v : Vector2.zero; }
		public void SetTextureScale(string property, Vector2 scale) { m_Scales[property] = scale; }
		public Vector2 GetTextureScale(string property) { Vector2 v; return m_Scales.TryGetValue(property, out v) ? v : Vector2.one; }
	}

	// Arrays are copied in and out as in Unity; setting vertices recomputes the bounds.
	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_Uv = new Vector2[0];
		Vector2[] m_Uv2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

		public Bounds bounds { get; set; }

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = Copy(value); RecalculateBounds(); } }
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Copy(value); } }
		public Vector4[] tangents { get { return (Vector4[])m_Tangents.Clone(); } set { m_Tangents = Copy(value); } }
		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = Copy(value); } }
		public Vector2[] uv2 { get { return (Vector2[])m_Uv2.Clone(); } set { m_Uv2 = Copy(value); } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = Copy(value); } }

		public int subMeshCount
		{
			get { return m_SubMeshes.Count; }
			set
			{
				while (m_SubMeshes.Count > Math.Max(value, 0)) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
				while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
			}
		}

		public int[] triangles
		{
			get { List<int> all = new List<int>(); foreach (int[] t in m_SubMeshes) all.AddRange(t); return all.ToArray(); }
			set { m_SubMeshes = new List<int[]> { Copy(value) }; }
		}

		public int[] GetTriangles(int submesh) { return (int[])m_SubMeshes[submesh].Clone(); }

		public void Clear()
		{
			m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0];
			m_Uv = new Vector2[0]; m_Uv2 = new Vector2[0]; m_Colors = new Color[0];
			m_SubMeshes = new List<int[]> { new int[0] };
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		internal Mesh Duplicate()
		{
			Mesh copy = new Mesh();
			copy.name = name;
			copy.m_Vertices = m_Vertices; copy.m_Normals = m_Normals; copy.m_Tangents = m_Tangents;
			copy.m_Uv = m_Uv; copy.m_Uv2 = m_Uv2; copy.m_Colors = m_Colors;
			copy.m_SubMeshes = new List<int[]>(m_SubMeshes);
			copy.bounds = bounds;
			return copy;
		}

		static T[] Copy<T>(T[] a) { return null == a ? new T[0] : (T[])a.Clone(); }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		[NonSerialized] Mesh m_Own;

		// Reading mesh gives this filter its own copy of the shared mesh (an empty one if there is none).
		public Mesh mesh
		{
			get
			{
				if (null == sharedMesh || sharedMesh != m_Own)
				{
					m_Own = null == sharedMesh ? new Mesh() : sharedMesh.Duplicate();
					sharedMesh = m_Own;
				}
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}

	public static class RenderSettings
	{
		public static bool fog;
	}

	// Drawing does nothing here.
	public static class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
