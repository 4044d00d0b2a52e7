/*
 * Merges the meshes of enabled child renderers by material once, at Start. Each child's mesh and
 * sub-mesh index are grouped under every material it uses, with its transform converted into this
 * object's local space, and the child renderer is then disabled. Each group is combined by
 * MeshCombineUtility.Combine. The group whose material equals this object's own renderer material
 * goes onto this object's filter and renderer. Every other group gets a new "Combined mesh" child
 * with an identity local transform.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Optimizations:
/// combine child-meshes with the same material into a single mesh => faster transform + less draw calls.
/// combining child-meshes happens in local-space (for optimal runtime performance).
/// </summary>
[AddComponentMenu("Mesh/Combine Children")]
public class MeshCombine : MonoBehaviour
{
    /// <summary>
    /// Passed straight to MeshCombineUtility.Combine for every combined mesh.
    /// </summary>
    public bool generateTriangleStrips = true;
    /// <summary>
    /// Copied onto whichever renderer draws each combined mesh.
    /// </summary>
    public bool castShadows = true;
    public bool receiveShadows = true;

	// Use this for initialization
	void Start ()
    {
        // This includes a MeshFilter on this object itself, so its mesh is merged as well.
        Component[] filters = GetComponentsInChildren(typeof(MeshFilter));
        // World-to-local of this object times each child's local-to-world gives
        // child-to-this-object space, so the combined vertices stay correct when this object
        // moves.
        Matrix4x4 myTransform = transform.worldToLocalMatrix;
        Hashtable materialToMesh = new Hashtable();

        for (int i=0; i <filters.Length; i++)
        {
            MeshFilter filter = (MeshFilter) filters[i];
            Renderer curRenderer = filters[i].GetComponent<Renderer>();
            MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance();
            instance.mesh = filter.sharedMesh;
            if (curRenderer != null && curRenderer.enabled && instance.mesh != null)
            {
                instance.transform = myTransform*filter.transform.localToWorldMatrix;
                
                Material[] materials = curRenderer.sharedMaterials;
                for (int m = 0; m < materials.Length; m++)
                {
                    // Clamps to the mesh's last sub-mesh: with three materials on a two-sub-mesh
                    // mesh, m = 2 uses sub-mesh 1.
                    instance.subMeshIndex = Math.Min(m, instance.mesh.subMeshCount - 1);

                    // Groups are keyed by the Material reference, so children sharing one material
                    // asset end up in a single combined mesh.
                    ArrayList objects = (ArrayList) materialToMesh[materials[m]];
                    if (objects != null)
                    {
                        objects.Add(instance);
                    }
                    else
                    {
                        objects = new ArrayList ();
                        objects.Add(instance);
                        materialToMesh.Add(materials[m], objects);
                    }
                }
                
                // Disabled so the originals do not draw on top of the combined result; their
                // filters are left in place.
                curRenderer.enabled = false;
            }
        }
        
        foreach (DictionaryEntry de in materialToMesh)
        {
            ArrayList elements = (ArrayList) de.Value;
            MeshCombineUtility.MeshInstance[] instances = (MeshCombineUtility.MeshInstance[]) elements.ToArray(typeof(MeshCombineUtility.MeshInstance));
            
            // We have a maximum of one material, so just attach the mesh to our own game object
            if (renderer != null && de.Key == renderer.sharedMaterial)
            {
                // Make sure we have a mesh filter & renderer
                if (GetComponent<MeshFilter>() == null)
                    gameObject.AddComponent<MeshFilter>();
                // Components are added only when missing, because this object may already have its
                // own filter and renderer.
                if (!GetComponent("MeshRenderer"))
                    gameObject.AddComponent<MeshRenderer>();
                
                MeshFilter filter = GetComponent<MeshFilter>() ;
                // The old mesh is cleared before the combined mesh replaces it.
                filter.mesh.Clear();
                filter.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
                
                renderer.castShadows = castShadows;
                renderer.receiveShadows = receiveShadows;
                renderer.enabled = true;
                renderer.sharedMaterial = (Material) de.Key;
            }
                // We have multiple materials to take care of, build one mesh / gameobject for each material
                // and parent it to this object
            else
            {
                // An identity local transform under this object is needed because the combined
                // vertices are already in this object's local space.
                var go = new GameObject("Combined mesh");
                
                go.transform.parent = transform;
                go.transform.localScale = Vector3.one;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localPosition = Vector3.zero;
                go.AddComponent<MeshFilter>();
                go.AddComponent<MeshRenderer>();
                MeshRenderer curRenderer = go.GetComponent<MeshRenderer>();
                curRenderer.castShadows = castShadows;
                curRenderer.receiveShadows = receiveShadows;
                curRenderer.material = (Material) de.Key;
                MeshFilter filter = go.GetComponent<MeshFilter>() ;
                filter.mesh.Clear();
                filter.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
            }
        }
	}
	

}
