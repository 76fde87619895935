/*
 * Draws collectable rings as camera-facing meshes animated from a shared sprite sheet. Callers
 * queue rings each frame through AddRing or AddSequence, which keep s_ringSequence sorted by
 * ascending z. The queue is drawn and then cleared in one of two ways. Update builds one combined
 * mesh while a run is in progress, and the public RenderSequences issues one DrawMesh or
 * DrawMeshNow call per ring. SetMaterialAndMesh, which Start calls, must come first: it makes a
 * copy of the ring mesh for each type and preallocates the combined buffers. All state is static
 * and shared across instances.
 */
using System;
using System.Collections.Generic;
using SonicDash.Cameras;
using UnityEngine;

namespace SonicDash.Rings
{
	public class Render : MonoBehaviour
	{
		public enum Mode
		{
			Batched,
			Immediate
		}

		/// <summary>
		/// The sheet is 8 by 8 frames, each 1/8 = 0.125 of the UV range. Each ring type owns 2
		/// rows, which gives 16 frames.
		/// </summary>
		private const int AnimationSheetDimensions = 8;

		private const int AnimationSheetRingRows = 2;

		private const float AnimationSheetFrameSize = 0.125f;

		private const int AnimationSheetFrames = 16;

		/// <summary>
		/// Only queue entries 0 to 199 are drawn, which are the lowest-z rings. Clearing the queue
		/// drops the rest.
		/// </summary>
		private const int s_maximumRingsToRender = 200;

		/// <summary>
		/// Applied after LookRotation, which aims the mesh's +Z axis at the camera. It adds a 90
		/// degree turn about X.
		/// </summary>
		private static readonly Quaternion RingOrientation;

		private static Camera s_activeCamera;

		private static int[] s_animationFrame;

		private static float[] s_animationTime;

		/// <summary>
		/// Holds four UV corners per type, reused every time a frame is written so no arrays are
		/// allocated.
		/// </summary>
		private static Vector2[][] s_animationUvs;

		private static Mesh[] s_ringMeshes;

		private static Material s_ringMaterial;

		private static List<Ring> s_ringSequence;

		private static int s_layerIndex;

		private static Mesh s_meshToRender;

		private static Vector3[] s_meshVertices;

		private static Vector2[] s_meshUvs;

		private static Vector3[] s_meshNormals;

		[SerializeField]
		private Mesh m_ringMesh;

		[SerializeField]
		private Material m_ringMaterial;

		static Render()
		{
			RingOrientation = Quaternion.Euler(90f, 0f, 0f);
			s_activeCamera = null;
			s_animationFrame = null;
			s_animationTime = null;
			s_animationUvs = null;
			s_ringMeshes = null;
			s_ringMaterial = null;
			s_ringSequence = null;
			// A value of -1 means the "Powerup" layer has not been looked up yet.
			s_layerIndex = -1;
			s_meshToRender = null;
			s_meshVertices = null;
			s_meshUvs = null;
			s_meshNormals = null;
			s_ringSequence = new List<Ring>(s_maximumRingsToRender);
			s_animationFrame = new int[Ring.TypeLength];
			s_animationTime = new float[Ring.TypeLength];
			s_animationUvs = new Vector2[Ring.TypeLength][];
			s_ringMeshes = new Mesh[Ring.TypeLength];
			for (int i = 0; i < Ring.TypeLength; i++)
			{
				s_animationUvs[i] = new Vector2[4];
			}
		}

		public static void SetMaterialAndMesh(Material ringMaterial, Mesh ringMesh)
		{
			s_ringMaterial = ringMaterial;
			for (int i = 0; i < Ring.TypeLength; i++)
			{
				// Each type gets its own copy so its UVs can show a different frame without
				// altering the source mesh.
				s_ringMeshes[i] = new Mesh();
				s_ringMeshes[i].vertices = ringMesh.vertices;
				s_ringMeshes[i].triangles = ringMesh.triangles;
				s_ringMeshes[i].uv = ringMesh.uv;
				s_ringMeshes[i].normals = ringMesh.normals;
				s_ringMeshes[i].colors = ringMesh.colors;
				s_ringMeshes[i].tangents = ringMesh.tangents;
			}
			s_meshToRender = new Mesh();
			// The buffers are sized for 200 copies of the mesh; a 4-vertex quad gives 800
			// vertices.
			s_meshVertices = new Vector3[s_maximumRingsToRender * ringMesh.vertices.Length];
			s_meshUvs = new Vector2[s_maximumRingsToRender * ringMesh.vertices.Length];
			s_meshNormals = new Vector3[s_maximumRingsToRender * ringMesh.normals.Length];
			Vector4[] tangents = new Vector4[s_maximumRingsToRender * ringMesh.tangents.Length];
			Color32[] colors = new Color32[s_maximumRingsToRender * ringMesh.colors.Length];
			int[] triangles = new int[s_maximumRingsToRender * ringMesh.triangles.Length];
			for (int j = 0; j < s_maximumRingsToRender; j++)
			{
				Array.Copy(ringMesh.colors32, 0, colors, j * ringMesh.colors32.Length, ringMesh.colors32.Length);
				Array.Copy(ringMesh.tangents, 0, tangents, j * ringMesh.tangents.Length, ringMesh.tangents.Length);
				int vertexStart = j * ringMesh.vertices.Length;
				for (int k = 0; k < ringMesh.triangles.Length; k++)
				{
					// Triangle indices are offset by each ring's vertex start. For a 4-vertex
					// mesh, ring 2 uses vertices 8 to 11.
					triangles[j * ringMesh.triangles.Length + k] = ringMesh.triangles[k] + vertexStart;
				}
			}
			s_meshToRender.vertices = s_meshVertices;
			// The buffer goes into uv2 here; RenderSequences later also assigns it to uv with the
			// current frame's coordinates.
			s_meshToRender.uv2 = s_meshUvs;
			s_meshToRender.colors32 = colors;
			s_meshToRender.normals = s_meshNormals;
			s_meshToRender.tangents = tangents;
			s_meshToRender.SetTriangles(triangles, 0);
			// These effectively unbounded bounds keep the combined mesh, whose vertices move every
			// frame, from being culled.
			s_meshToRender.bounds = new Bounds(Vector3.zero, Vector3.one * float.MaxValue);
		}

		public static void AddSequence(Ring[] ringSequence)
		{
			// The fast path compares only the incoming first element. The queue stays sorted only
			// if the array is already in ascending z. The array must be non-empty unless the queue
			// is empty.
			if (s_ringSequence.Count == 0 || s_ringSequence[s_ringSequence.Count - 1].Position.z < ringSequence[0].Position.z)
			{
				s_ringSequence.AddRange(ringSequence);
				return;
			}
			for (int i = 0; i < ringSequence.Length; i++)
			{
				bool inserted = false;
				// Scans from the end for the last ring with a smaller z and inserts after it.
				// Example: with queue z values [1,3,5], a ring with z 3 stops at index 0 and lands
				// at index 1, ahead of the existing 3.
				for (int j = s_ringSequence.Count - 1; j >= 0 && !inserted; j--)
				{
					if (s_ringSequence[j].Position.z < ringSequence[i].Position.z)
					{
						if (j == s_ringSequence.Count - 1)
						{
							s_ringSequence.Add(ringSequence[i]);
						}
						else
						{
							s_ringSequence.Insert(j + 1, ringSequence[i]);
						}
						inserted = true;
					}
				}
				if (!inserted)
				{
					// No queued ring has a smaller z, so this ring goes to the front.
					s_ringSequence.Insert(0, ringSequence[i]);
				}
			}
		}

		public static void AddRing(Ring ring)
		{
			// This is the single-ring form of AddSequence, with the same ordering and tie rule.
			if (s_ringSequence.Count == 0 || s_ringSequence[s_ringSequence.Count - 1].Position.z < ring.Position.z)
			{
				s_ringSequence.Add(ring);
				return;
			}
			for (int index = s_ringSequence.Count - 1; index >= 0; index--)
			{
				if (s_ringSequence[index].Position.z < ring.Position.z)
				{
					if (index == s_ringSequence.Count - 1)
					{
						s_ringSequence.Add(ring);
					}
					else
					{
						s_ringSequence.Insert(index + 1, ring);
					}
					break;
				}
				if (index == 0)
				{
					// Reached index 0 without a smaller z, so the ring belongs at the front.
					s_ringSequence.Insert(0, ring);
					break;
				}
			}
		}

		public static void RenderSequences(Mode renderMode)
		{
			UpdateCurrentCamera();
			// Immediate mode faces each ring toward Camera.current instead, so it does not need
			// the cached camera.
			if (s_activeCamera == null && renderMode == Mode.Batched)
			{
				return;
			}
			if (s_ringMaterial == null || s_ringMeshes[0] == null)
			{
				return;
			}
			// In Immediate mode UpdateTextureFrame changes nothing, so the animation holds its
			// current frame.
			for (int i = 0; i < Ring.TypeLength; i++)
			{
				UpdateTextureFrame((Ring.Type)i, renderMode);
			}
			Vector3[] scale = Settings.Scale;
			if (s_layerIndex == -1)
			{
				s_layerIndex = LayerMask.NameToLayer("Powerup");
			}
			Ring.Type? type = null;
			Camera camera = ((CameraController.Instance != null) ? CameraController.Instance.MainCamera : null);
			// Walks from the highest queued z down to 0, capped at 200 rings.
			int lastIndex = Math.Min(s_ringSequence.Count - 1, s_maximumRingsToRender - 1);
			for (int index = lastIndex; index >= 0; index--)
			{
				if (!s_ringSequence[index].Active)
				{
					continue;
				}
				// The HasValue check is needed because GetValueOrDefault returns type 0 on the
				// first pass. Without it, a first ring of type 0 would never get its UVs set.
				if (s_ringSequence[index].RingType != type.GetValueOrDefault() || !type.HasValue)
				{
					SetMeshTextureFrames(s_ringSequence[index].RingType);
					type = s_ringSequence[index].RingType;
				}
				int typeIndex = (int)s_ringSequence[index].RingType;
				if (renderMode == Mode.Batched)
				{
					Vector3 toCamera = s_activeCamera.transform.position - s_ringSequence[index].Position;
					Quaternion rotation = Quaternion.LookRotation(toCamera, Vector3.up);
					rotation *= RingOrientation;
					// With a main camera from CameraController, the draw is limited to that camera
					// on the Powerup layer. Otherwise it goes to layer 0 for all cameras.
					if (camera != null)
					{
						Graphics.DrawMesh(s_ringMeshes[typeIndex], Matrix4x4.TRS(s_ringSequence[index].Position, rotation, scale[typeIndex]), s_ringMaterial, s_layerIndex, camera, 0, null, false, false);
					}
					else
					{
						Graphics.DrawMesh(s_ringMeshes[typeIndex], Matrix4x4.TRS(s_ringSequence[index].Position, rotation, scale[typeIndex]), s_ringMaterial, 0);
					}
				}
				else
				{
					if (Camera.current == null)
					{
						continue;
					}
					Vector3 toCamera = Camera.current.transform.position - s_ringSequence[index].Position;
					Quaternion rotation = Quaternion.LookRotation(toCamera, Vector3.up);
					rotation *= RingOrientation;
					// DrawMeshNow draws with whichever pass is currently set, so the material's
					// pass is set right before each draw.
					s_ringMaterial.SetPass(0);
					Graphics.DrawMeshNow(s_ringMeshes[typeIndex], Matrix4x4.TRS(s_ringSequence[index].Position, rotation, scale[typeIndex]));
				}
			}
			// The queue is emptied after drawing, so callers must re-queue rings every frame.
			s_ringSequence.Clear();
		}

		private static void RenderSequences()
		{
			// Nothing is drawn outside a run, and the queue is left for Update to clear.
			if (!MonoSingleton<GameFlow>.Instance.RunInProgress)
			{
				return;
			}
			Ring.Type? type = null;
			Vector3[] vertices = null;
			Vector2[] uvs = null;
			int lastIndex = Math.Min(s_ringSequence.Count - 1, s_maximumRingsToRender - 1);
			int vertexIndex = 0;
			Camera camera = ((CameraController.Instance != null) ? CameraController.Instance.MainCamera : null);
			if (s_layerIndex == -1)
			{
				s_layerIndex = LayerMask.NameToLayer("Powerup");
			}
			for (int index = lastIndex; index >= 0; index--)
			{
				if (!s_ringSequence[index].Active)
				{
					continue;
				}
				int typeIndex = (int)s_ringSequence[index].RingType;
				if (s_ringSequence[index].RingType != type.GetValueOrDefault() || !type.HasValue)
				{
					SetMeshTextureFrames(s_ringSequence[index].RingType);
					type = s_ringSequence[index].RingType;
					// These are fetched after SetMeshTextureFrames so that uvs hold the current
					// frame for this type.
					vertices = s_ringMeshes[typeIndex].vertices;
					uvs = s_ringMeshes[typeIndex].uv;
				}
				// Update has already made sure s_activeCamera is not null before calling this.
				Vector3 toCamera = s_activeCamera.transform.position - s_ringSequence[index].Position;
				Vector3 toCameraDirection = toCamera.normalized;
				Quaternion rotation = Quaternion.LookRotation(toCamera, Vector3.up);
				rotation *= RingOrientation;
				// The vertices are baked into world space because the combined mesh is drawn with
				// the identity matrix.
				Matrix4x4 ringMatrix = Matrix4x4.TRS(s_ringSequence[index].Position, rotation, Settings.Scale[typeIndex]);
				for (int i = 0; i < vertices.Length; i++)
				{
					s_meshUvs[vertexIndex] = uvs[i];
					s_meshVertices[vertexIndex] = ringMatrix.MultiplyPoint3x4(vertices[i]);
					// Every normal points at the camera, not along the mesh's own normals.
					s_meshNormals[vertexIndex] = toCameraDirection;
					vertexIndex++;
				}
			}
			// Unused slots are collapsed to the origin, so geometry left from earlier, fuller
			// frames becomes degenerate and draws nothing.
			for (; vertexIndex < s_meshVertices.Length; vertexIndex++)
			{
				s_meshVertices[vertexIndex] = Vector3.zero;
			}
			s_meshToRender.vertices = s_meshVertices;
			s_meshToRender.uv = s_meshUvs;
			s_meshToRender.normals = s_meshNormals;
			Graphics.DrawMesh(s_meshToRender, Matrix4x4.identity, s_ringMaterial, s_layerIndex, camera, 0, null, false, false);
		}

		public static void ClearSequence()
		{
			s_ringSequence.Clear();
		}

		private void Start()
		{
			SetMaterialAndMesh(m_ringMaterial, m_ringMesh);
		}

		private void Update()
		{
			// Only runs in play mode.
			if (!Application.isPlaying)
			{
				return;
			}
			UpdateCurrentCamera();
			if (s_activeCamera == null)
			{
				return;
			}
			if (s_ringMaterial == null || s_ringMeshes[0] == null)
			{
				return;
			}
			for (int i = 0; i < Ring.TypeLength; i++)
			{
				UpdateTextureFrame((Ring.Type)i, Mode.Batched);
			}
			RenderSequences();
			// Cleared after drawing, just as the public RenderSequences does.
			s_ringSequence.Clear();
		}

		private static void UpdateCurrentCamera()
		{
			// The camera is cached. A destroyed camera compares equal to null in Unity, so it is
			// looked up again.
			if (s_activeCamera != null)
			{
				return;
			}
			GameObject cameraObject = GameObject.FindGameObjectWithTag("MainCamera");
			if (cameraObject != null)
			{
				s_activeCamera = cameraObject.GetComponent<Camera>();
			}
		}

		private static void UpdateTextureFrame(Ring.Type type, Mode renderMode)
		{
			int typeIndex = (int)type;
			// frameTime is the seconds per frame. For example, a speed of 20 gives 0.05 s.
			float frameTime = 1f / Settings.AnimationSpeed[typeIndex];
			if (renderMode == Mode.Batched)
			{
				s_animationTime[typeIndex] += Time.deltaTime;
				// Advances at most one frame per call. Subtracting frameTime keeps the remainder
				// for the next frame.
				if (s_animationTime[typeIndex] >= frameTime)
				{
					s_animationFrame[typeIndex]++;
					// Wraps after frame 15, back to 0.
					if (s_animationFrame[typeIndex] >= AnimationSheetFrames)
					{
						s_animationFrame[typeIndex] = 0;
					}
					s_animationTime[typeIndex] -= frameTime;
				}
			}
		}

		private static void SetMeshTextureFrames(Ring.Type type)
		{
			int typeIndex = (int)type;
			int frame = s_animationFrame[typeIndex];
			// Frame 11 of type 1 gives x = 0.125 × 3 = 0.375 and y = 0.125 × 1 = 0.125, plus 1 × 2
			// × 0.125, so y = 0.375. The tile spans 0.375 to 0.5 on both axes. The integer
			// division already floors, so Floor changes nothing.
			float x = AnimationSheetFrameSize * (frame % AnimationSheetDimensions);
			float y = AnimationSheetFrameSize * Mathf.Floor(frame / AnimationSheetDimensions);
			y += (float)type * AnimationSheetRingRows * AnimationSheetFrameSize;
			// The corners are written in this order: (x,y), (x+s,y), (x,y+s), (x+s,y+s). This
			// matches a four-vertex mesh whose vertices are in the same order.
			s_animationUvs[typeIndex][0].x = x;
			s_animationUvs[typeIndex][0].y = y;
			s_animationUvs[typeIndex][1].x = x + AnimationSheetFrameSize;
			s_animationUvs[typeIndex][1].y = y;
			s_animationUvs[typeIndex][2].x = x;
			s_animationUvs[typeIndex][2].y = y + AnimationSheetFrameSize;
			s_animationUvs[typeIndex][3].x = x + AnimationSheetFrameSize;
			s_animationUvs[typeIndex][3].y = y + AnimationSheetFrameSize;
			s_ringMeshes[typeIndex].uv = s_animationUvs[typeIndex];
		}
	}
}
