// Stand-in for SlimDX (Direct3D 9): the frame hierarchy of a skinned .x file (frames, mesh
// containers, skin info), filled through an IAllocateHierarchy; the file is read in XFile.cs.
// Animations are not read: the animation controller comes back null.
using System;

namespace SlimDX.Direct3D9
{
	/// <summary>
	/// Makes the frames and mesh containers of a hierarchy as it is loaded.
	/// </summary>
	public interface IAllocateHierarchy
	{
		Frame CreateFrame(string name);
		MeshContainer CreateMeshContainer(string name, MeshData meshData, ExtendedMaterial[] materials, SkinInfo skinInfo);
	}

	public interface ILoadUserData
	{
	}

	public class AnimationController : ComObject
	{
	}

	public class Frame
	{
		public string Name { get; set; }
		public Matrix TransformationMatrix { get; set; }
		public Frame FirstChild { get; set; }
		public Frame Sibling { get; set; }
		public MeshContainer MeshContainer { get; set; }

		public static Frame LoadHierarchyFromX(Device device, string fileName, MeshFlags options, IAllocateHierarchy allocator, ILoadUserData userDataLoader, out AnimationController animationController)
		{
			animationController = null;
			return Mesh.LoadHierarchy(device, fileName, options, allocator);
		}
	}

	public class MeshData
	{
		public Mesh Mesh { get; private set; }

		public MeshData(Mesh mesh)
		{
			Mesh = mesh;
		}
	}

	public class MeshContainer
	{
		public string Name { get; set; }
		public MeshData MeshData { get; set; }
		public SkinInfo SkinInfo { get; set; }
	}

	/// <summary>
	/// The bones of a skinned mesh: each bone's name and the vertices it moves with their weights.
	/// </summary>
	public class SkinInfo : ComObject
	{
		string[] m_boneNames;
		int[][] m_vertices;
		float[][] m_weights;

		internal SkinInfo(string[] boneNames, int[][] vertices, float[][] weights)
		{
			m_boneNames = boneNames;
			m_vertices = vertices;
			m_weights = weights;
		}

		public int BoneCount
		{
			get { return m_boneNames.Length; }
		}

		public string GetBoneName(int bone)
		{
			return m_boneNames[bone];
		}

		public void GetBoneInfluence(int bone, out int[] vertices, out float[] weights)
		{
			vertices = (int[])m_vertices[bone].Clone();
			weights = (float[])m_weights[bone].Clone();
		}
	}

	/// <summary>
	/// A run of faces of a skinned mesh drawn with one attribute (material).
	/// </summary>
	public struct BoneCombination
	{
		public int AttributeId { get; set; }
		public int FaceCount { get; set; }
	}
}
