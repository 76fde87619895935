using System;
using System.Collections.Generic;
using SonicDash.Cameras;
using UnityEngine;

namespace SonicDash.Rings
{
	/// <summary>
	/// Draws rings facing the camera, each type animating through its own frames of a shared sprite
	/// sheet.
	/// </summary>
	public class Render : MonoBehaviour
	{
		public enum Mode
		{
			Batched,
			Immediate
		}

		/// <summary>
		/// The sheet is 8 by 8 frames of 0.125 UV each; each ring type uses two rows, giving 16
		/// frames.
		/// </summary>
		private const int AnimationSheetDimensions = 8;

		private const int AnimationSheetRingRows = 2;

		private const float AnimationSheetFrameSize = 0.125f;

		private const int AnimationSheetFrames = 16;

		/// <summary>
		/// All buffers and loops are sized for at most 200 rings a frame; rings beyond that are not
		/// drawn.
		/// </summary>
		private const int s_maximumRingsToRender = 200;

		private static readonly Quaternion RingOrientation;

		private static Camera s_activeCamera;

		private static int[] s_animationFrame;

		private static float[] s_animationTime;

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
			s_layerIndex = -1;
			s_meshToRender = null;
			s_meshVertices = null;
			s_meshUvs = null;
			s_meshNormals = null;
			s_ringSequence = new List<Ring>(200);
			s_animationFrame = new int[Ring.TypeLength];
			s_animationTime = new float[Ring.TypeLength];
			s_animationUvs = new Vector2[Ring.TypeLength][];
			s_ringMeshes = new Mesh[Ring.TypeLength];
			for (int i = 0; i < Ring.TypeLength; i++)
			{
				s_animationUvs[i] = new Vector2[4];
			}
		}

		/// <summary>
		/// Gives each ring type its own mesh copy, because each type's UVs are rewritten with its
		/// current frame.
		/// </summary>
		public static void SetMaterialAndMesh(Material ringMaterial, Mesh ringMesh)
		{
			s_ringMaterial = ringMaterial;
			for (int i = 0; i < Ring.TypeLength; i++)
			{
				s_ringMeshes[i] = new Mesh();
				s_ringMeshes[i].vertices = ringMesh.vertices;
				s_ringMeshes[i].triangles = ringMesh.triangles;
				s_ringMeshes[i].uv = ringMesh.uv;
				s_ringMeshes[i].normals = ringMesh.normals;
				s_ringMeshes[i].colors = ringMesh.colors;
				s_ringMeshes[i].tangents = ringMesh.tangents;
			}
			s_meshToRender = new Mesh();
			// Combined buffers hold 200 copies of the ring; a mesh of 4 vertices gives 800 slots.
			s_meshVertices = new Vector3[200 * ringMesh.vertices.Length];
			s_meshUvs = new Vector2[200 * ringMesh.vertices.Length];
			s_meshNormals = new Vector3[200 * ringMesh.normals.Length];
			Vector4[] array = new Vector4[200 * ringMesh.tangents.Length];
			Color32[] array2 = new Color32[200 * ringMesh.colors.Length];
			int[] array3 = new int[200 * ringMesh.triangles.Length];
			for (int j = 0; j < 200; j++)
			{
				Array.Copy(ringMesh.colors32, 0, array2, j * ringMesh.colors32.Length, ringMesh.colors32.Length);
				Array.Copy(ringMesh.tangents, 0, array, j * ringMesh.tangents.Length, ringMesh.tangents.Length);
				int num = j * ringMesh.vertices.Length;
				for (int k = 0; k < ringMesh.triangles.Length; k++)
				{
					// Offsets each copy's indices by its vertex start, so copy 2 of a 4-vertex
					// ring uses indices from 8.
					array3[j * ringMesh.triangles.Length + k] = ringMesh.triangles[k] + num;
				}
			}
			s_meshToRender.vertices = s_meshVertices;
			s_meshToRender.uv2 = s_meshUvs;
			s_meshToRender.colors32 = array2;
			s_meshToRender.normals = s_meshNormals;
			s_meshToRender.tangents = array;
			s_meshToRender.SetTriangles(array3, 0);
			// Huge bounds stop the combined mesh being culled, since its vertices are in world
			// space.
			s_meshToRender.bounds = new Bounds(Vector3.zero, Vector3.one * float.MaxValue);
		}

		/// <summary>
		/// Keeps the list sorted by ascending z; a sequence past the current end is appended in one
		/// go.
		/// </summary>
		public static void AddSequence(Ring[] ringSequence)
		{
			if (s_ringSequence.Count == 0 || s_ringSequence[s_ringSequence.Count - 1].Position.z < ringSequence[0].Position.z)
			{
				s_ringSequence.AddRange(ringSequence);
				return;
			}
			for (int i = 0; i < ringSequence.Length; i++)
			{
				bool flag = false;
				// Scans from the back and inserts after the last ring nearer in z, or at the front
				// if none is.
				for (int num = s_ringSequence.Count - 1; num >= 0 && !flag; num--)
				{
					if (s_ringSequence[num].Position.z < ringSequence[i].Position.z)
					{
						if (num == s_ringSequence.Count - 1)
						{
							s_ringSequence.Add(ringSequence[i]);
						}
						else
						{
							s_ringSequence.Insert(num + 1, ringSequence[i]);
						}
						flag = true;
					}
				}
				if (!flag)
				{
					s_ringSequence.Insert(0, ringSequence[i]);
				}
			}
		}

		/// <summary>
		/// Same sorted insertion as AddSequence, for one ring.
		/// </summary>
		public static void AddRing(Ring ring)
		{
			if (s_ringSequence.Count == 0 || s_ringSequence[s_ringSequence.Count - 1].Position.z < ring.Position.z)
			{
				s_ringSequence.Add(ring);
				return;
			}
			for (int num = s_ringSequence.Count - 1; num >= 0; num--)
			{
				if (s_ringSequence[num].Position.z < ring.Position.z)
				{
					if (num == s_ringSequence.Count - 1)
					{
						s_ringSequence.Add(ring);
					}
					else
					{
						s_ringSequence.Insert(num + 1, ring);
					}
					break;
				}
				if (num == 0)
				{
					s_ringSequence.Insert(0, ring);
					break;
				}
			}
		}

		public static void RenderSequences(Mode renderMode)
		{
			UpdateCurrentCamera();
			// Batched mode needs the tagged main camera to face rings; immediate mode uses the
			// camera now rendering instead.
			if (s_activeCamera == null && renderMode == Mode.Batched)
			{
				return;
			}
			if (s_ringMaterial == null || s_ringMeshes[0] == null)
			{
				return;
			}
			for (int i = 0; i < Ring.TypeLength; i++)
			{
				UpdateTextureFrame((Ring.Type)i, renderMode);
			}
			Vector3[] scale = Settings.Scale;
			// The layer lookup is cached; -1 marks it as not yet looked up.
			if (s_layerIndex == -1)
			{
				s_layerIndex = LayerMask.NameToLayer("Powerup");
			}
			Ring.Type? type = null;
			Camera camera = ((CameraController.Instance != null) ? CameraController.Instance.MainCamera : null);
			// Drawing from the far end (largest z) down to the start; only the first 200 entries
			// are reachable.
			int num = Math.Min(s_ringSequence.Count - 1, 199);
			for (int num2 = num; num2 >= 0; num2--)
			{
				if (!s_ringSequence[num2].Active)
				{
					continue;
				}
				// UVs are rewritten only when the type changes between consecutive rings.
				if (s_ringSequence[num2].RingType != type.GetValueOrDefault() || !type.HasValue)
				{
					SetMeshTextureFrames(s_ringSequence[num2].RingType);
					type = s_ringSequence[num2].RingType;
				}
				int num3 = (int)s_ringSequence[num2].RingType;
				if (renderMode == Mode.Batched)
				{
					Vector3 vector = s_activeCamera.transform.position - s_ringSequence[num2].Position;
					Quaternion quaternion = Quaternion.LookRotation(vector, Vector3.up);
					// The extra 90 degree turn about x stands the ring mesh up to face the camera.
					quaternion *= RingOrientation;
					if (camera != null)
					{
						Graphics.DrawMesh(s_ringMeshes[num3], Matrix4x4.TRS(s_ringSequence[num2].Position, quaternion, scale[num3]), s_ringMaterial, s_layerIndex, camera, 0, null, false, false);
					}
					else
					{
						Graphics.DrawMesh(s_ringMeshes[num3], Matrix4x4.TRS(s_ringSequence[num2].Position, quaternion, scale[num3]), s_ringMaterial, 0);
					}
				}
				else
				{
					if (Camera.current == null)
					{
						continue;
					}
					Vector3 vector2 = Camera.current.transform.position - s_ringSequence[num2].Position;
					Quaternion quaternion2 = Quaternion.LookRotation(vector2, Vector3.up);
					quaternion2 *= RingOrientation;
					// Immediate drawing needs the material pass set before DrawMeshNow.
					s_ringMaterial.SetPass(0);
					Graphics.DrawMeshNow(s_ringMeshes[num3], Matrix4x4.TRS(s_ringSequence[num2].Position, quaternion2, scale[num3]));
				}
			}
			// The list is emptied after each draw, so rings must be added again every frame.
			s_ringSequence.Clear();
		}

		/// <summary>
		/// Builds one world-space mesh from every active ring so all rings are drawn in a single
		/// call.
		/// </summary>
		private static void RenderSequences()
		{
			if (!MonoSingleton<GameFlow>.Instance.RunInProgress)
			{
				return;
			}
			Ring.Type? type = null;
			Vector3[] array = null;
			Vector2[] array2 = null;
			int num = Math.Min(s_ringSequence.Count - 1, 199);
			int num2 = 0;
			Camera camera = ((CameraController.Instance != null) ? CameraController.Instance.MainCamera : null);
			if (s_layerIndex == -1)
			{
				s_layerIndex = LayerMask.NameToLayer("Powerup");
			}
			for (int num3 = num; num3 >= 0; num3--)
			{
				if (!s_ringSequence[num3].Active)
				{
					continue;
				}
				int num4 = (int)s_ringSequence[num3].RingType;
				if (s_ringSequence[num3].RingType != type.GetValueOrDefault() || !type.HasValue)
				{
					SetMeshTextureFrames(s_ringSequence[num3].RingType);
					type = s_ringSequence[num3].RingType;
					array = s_ringMeshes[num4].vertices;
					array2 = s_ringMeshes[num4].uv;
				}
				Vector3 vector = s_activeCamera.transform.position - s_ringSequence[num3].Position;
				Vector3 normalized = vector.normalized;
				Quaternion quaternion = Quaternion.LookRotation(vector, Vector3.up);
				quaternion *= RingOrientation;
				Matrix4x4 matrix4x = Matrix4x4.TRS(s_ringSequence[num3].Position, quaternion, Settings.Scale[num4]);
				for (int i = 0; i < array.Length; i++)
				{
					s_meshUvs[num2] = array2[i];
					s_meshVertices[num2] = matrix4x.MultiplyPoint3x4(array[i]);
					// Every vertex of a ring gets the same normal, pointing at the camera.
					s_meshNormals[num2] = normalized;
					num2++;
				}
			}
			// Unused slots are collapsed to the origin so leftover rings from earlier frames do
			// not show.
			for (; num2 < s_meshVertices.Length; num2++)
			{
				s_meshVertices[num2] = Vector3.zero;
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

		/// <summary>
		/// Play mode only: steps the animation, draws the combined mesh, then empties the list.
		/// </summary>
		private void Update()
		{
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
			s_ringSequence.Clear();
		}

		/// <summary>
		/// Finds the camera tagged MainCamera once and keeps it until it is destroyed.
		/// </summary>
		private static void UpdateCurrentCamera()
		{
			if (s_activeCamera != null)
			{
				return;
			}
			GameObject gameObject = GameObject.FindGameObjectWithTag("MainCamera");
			if (gameObject != null)
			{
				s_activeCamera = gameObject.GetComponent<Camera>();
			}
		}

		/// <summary>
		/// Only batched mode advances frames; at speed 8, each frame lasts 0.125 s and the excess
		/// time carries over.
		/// </summary>
		private static void UpdateTextureFrame(Ring.Type type, Mode renderMode)
		{
			int num = (int)type;
			float num2 = 1f / Settings.AnimationSpeed[num];
			if (renderMode == Mode.Batched)
			{
				s_animationTime[num] += Time.deltaTime;
				if (s_animationTime[num] >= num2)
				{
					s_animationFrame[num]++;
					if (s_animationFrame[num] >= 16)
					{
						s_animationFrame[num] = 0;
					}
					s_animationTime[num] -= num2;
				}
			}
		}

		/// <summary>
		/// Frame 11 of type 1 gives x = 0.375 and y = 0.125 + 0.25 = 0.375; the four corners span
		/// one 0.125 cell.
		/// </summary>
		private static void SetMeshTextureFrames(Ring.Type type)
		{
			int num = (int)type;
			int num2 = s_animationFrame[(int)type];
			float num3 = 0.125f * (float)(num2 % 8);
			float y = 0.125f * Mathf.Floor(num2 / 8);
			y += (float)type * 0.25f;
			s_animationUvs[num][0].x = num3;
			s_animationUvs[num][0].y = y;
			s_animationUvs[num][1].x = num3 + 0.125f;
			s_animationUvs[num][1].y = y;
			s_animationUvs[num][2].x = num3;
			s_animationUvs[num][2].y = y + 0.125f;
			s_animationUvs[num][3].x = num3 + 0.125f;
			s_animationUvs[num][3].y = y + 0.125f;
			s_ringMeshes[num].uv = s_animationUvs[num];
		}
	}
}
