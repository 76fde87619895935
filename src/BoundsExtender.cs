/*
 * Grows the bounds of this GameObject's mesh, taken from a MeshFilter or else a
 * SkinnedMeshRenderer, by m_boundsExtension. On devices with scenic and batching support, it also
 * writes the new corners into the mesh as vertices. The caller passes a shared list, so a mesh
 * used by several objects is grown only once per list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SonicDash;
using SonicDash.Utils;

public class BoundsExtender : MonoBehaviour
{
    public Vector3 m_boundsExtension = new Vector3(0,0,0);

	public void ExtendBounds(List<Mesh> meshes)
	{
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		// sharedMesh is edited in place, so the new bounds and vertices reach every object that
		// uses that mesh asset.
		Mesh mesh = meshFilter != null ? meshFilter.sharedMesh : null;
		
		if(mesh == null)
		{
			SkinnedMeshRenderer skinnedRenderer = GetComponent<SkinnedMeshRenderer>();
			if(skinnedRenderer != null)
			{
				mesh = skinnedRenderer.sharedMesh;
			}
		}

		if(mesh != null)
		{
			//does the mesh already exist in the list
			if (meshes.Contains(mesh))
			{
				return;
			}
			
			meshes.Add(mesh);
			
			//extend the bounds
			Bounds bounds = mesh.bounds;
			Bounds newBounds = new Bounds();
			
			// Half the extension goes on each side, so an extension of (2,0,0) on bounds spanning
			// x -1..1 gives x -2..2.
			Vector3 halfExtension = m_boundsExtension * 0.5f;
			Vector3 min = bounds.min - halfExtension;
			Vector3 max = bounds.max + halfExtension;
			
			newBounds.SetMinMax(min, max);
			
			mesh.bounds = newBounds;
			
            if (SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.HighEndScenics) ||
                SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.LowEndScenics) )
			{
				if(SupportedFeatures.IsBatchingAndCombiningSupported())
				{
					// Vertex data can only be read back and rewritten when the mesh is readable.
					if(mesh.isReadable && mesh.vertices != null)
					{
						//add the extended corners as vertices and triangles so the mesh keeps the bounds
						
						List<Vector3> vertices = new List<Vector3>(mesh.vertices);
						
						vertices.Add(min);
						vertices.Add(max);
						
						mesh.vertices = vertices.ToArray();
						
						//add a triangle for each sub mesh
						for(int i = 0; i < mesh.subMeshCount; i++)
						{
							List<int> triangles = new List<int>(mesh.GetTriangles(i));
							
							// Indices point at max, min and max, a zero-area triangle that draws
							// nothing but still references both corners in every sub mesh.
							triangles.Add(vertices.Count - 1);
							triangles.Add(vertices.Count - 2);
							triangles.Add(vertices.Count - 1);
							
							mesh.SetTriangles(triangles.ToArray(), i);			
						}
					}
				}
			}	
		}
	}
}
