/*
 * Picks, in Start, a random texture offset and scale between the min and max fields, writes them
 * to each named texture of the renderer's material, may set a random world rotation, and may fill
 * a second UV set by projecting the mesh onto XY. The public Apply methods reuse the values that
 * Start stored.
 */
using UnityEngine;

public class RandomizeUVs : MonoBehaviour {
    public Vector2 m_MinTexScale = new Vector2(1.0f, 1.0f);
    public Vector2 m_MaxTexScale = new Vector2(1.0f, 1.0f);
	
    public Vector2 m_MinTexOffset = new Vector2(0.0f, 0.0f);
    public Vector2 m_MaxTexOffset = new Vector2(0.0f, 0.0f);
	
    public bool m_RandomRotate = false;
	public bool m_CreateZProjectionUVs = false;
    public string[] m_AffectedTextures = new string[] { "_MainTex" };
	
	Vector2 m_DiffOffset;
	Vector2 m_DiffScale;
	Quaternion m_Rotate;
	
	public void ApplyMaterialChange(Material mat) 
	{
		foreach( string Tex in m_AffectedTextures ) 
		{
			mat.SetTextureOffset(Tex, m_MinTexOffset + m_DiffOffset);
			mat.SetTextureScale(Tex, m_MinTexScale + m_DiffScale);
		}
	}
	
	public void ApplyRotation( Transform trans )
	{
		if( m_RandomRotate )
		{
			trans.rotation = m_Rotate;
		}
	}
	
    void Start() 
	{
		// Random.value lies in 0 to 1 and is drawn separately for offset and scale, so for a range
		// of 0 to 2 and a draw of 0.25 the difference is 0.5.
		m_DiffOffset = (m_MaxTexOffset - m_MinTexOffset) * Random.value;
		m_DiffScale = (m_MaxTexScale - m_MinTexScale) * Random.value;
		
		// A zero difference, from equal limits or a zero draw, sets both limits to the material's
		// current scale, so the call below keeps that scale.
		if( m_DiffScale.sqrMagnitude == 0 )
		{
			m_MinTexScale = m_MaxTexScale = renderer.material.mainTextureScale;
		}
		
		ApplyMaterialChange(renderer.material);
		
		m_Rotate = Random.rotation;
		ApplyRotation( transform );
	
		if( m_CreateZProjectionUVs )
		{
			CreateZProjectionUVs();
		}
    }
	
	void CreateZProjectionUVs()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		if ( null == filter || null == filter.sharedMesh )
        	return;
			
		Mesh m = filter.sharedMesh;
		Vector2[] uvs = new Vector2[m.vertices.Length];
		// The bounds are those of the vertices as turned below, so each UV runs from 0 to 1.
		Vector3 MinBounds = Vector3.one * float.MaxValue;
		Vector3 MaxBounds = Vector3.one * float.MinValue;
		foreach( Vector3 VertexPos in m.vertices )
		{
			MinBounds = Vector3.Min(MinBounds, transform.rotation * VertexPos);
			MaxBounds = Vector3.Max(MaxBounds, transform.rotation * VertexPos);
		}
		Vector3 Bounds = (MaxBounds - MinBounds);
		int Index = 0;
		
		foreach( Vector3 VertexPos in m.vertices )
		{
			// Vertices are turned by the transform's rotation before being projected onto XY. An
			// axis the mesh is flat on gets 0.
			Vector3 NewPos = (transform.rotation * VertexPos);
			// For example, a vertex at x 1 within bounds of -1 to 3 gets a U of 0.5.
			uvs[Index].x = Bounds.x > 0.0f ? (NewPos.x - MinBounds.x) / Bounds.x : 0.0f;
			uvs[Index].y = Bounds.y > 0.0f ? (NewPos.y - MinBounds.y) / Bounds.y : 0.0f;
						
			Index++;
		}
		
		//Have to copy the actual mesh, can't edit the shared
		Mesh m2 = Instantiate(m) as Mesh;
		m2.uv2 = uvs;
		filter.sharedMesh = m2;
	}
}
