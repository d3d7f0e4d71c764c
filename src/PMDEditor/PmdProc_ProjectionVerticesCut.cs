/*
 * Static helpers for a PMX model editor: projecting 3D points to screen space with Direct3D9
 * transforms, hit tests and nearest-point picks in that screen space, left/right mirror matching
 * for rigid bodies and joints, and mesh edits that merge, delete, split, bridge and cut vertices
 * and faces. The device-free projection overloads read a combined world-view-projection matrix and
 * viewport held in shared static state, so BeginProjected must run first. The merge, removal,
 * bridge and cut edits share one order: build per-material face objects with CreateMaterialFace,
 * edit faces and vertices, then normalize and call ClearMaterialFace. Index removals sit between
 * UpdateRef and NormalizeFromRef.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using SlimDX;
using SlimDX.Direct3D9;
using PEPlugin.SDX;
using PEPlugin.Pmx;
using SDXLib;

namespace PMDEditor
{
	public static partial class PmdProc
	{
		/// <summary>
		/// 重複するインデックスを範囲Aから取り除く
		/// </summary>
		public static int[] RemoveIndices(int[] ix1, int[] ix2)
		{
			// The result keeps the order of ix1 but also drops repeats within ix1, because each
			// kept index is added to the lookup. Example: ix1 {4,2,4,7} with ix2 {7} gives {4,2}.
			List<int> newIX = new List<int>(ix1.Length);
			Dictionary<int, int> ixdic = new Dictionary<int, int>(ix2.Length);
			for (int i = 0; i < ix2.Length; i++) ixdic.Add(ix2[i], 0);
			for (int i = 0; i < ix1.Length; i++)
			{
				if (!ixdic.ContainsKey(ix1[i]))
				{
					ixdic.Add(ix1[i], 0);
					newIX.Add(ix1[i]);
				}
			}
			return newIX.ToArray();
		}

		public static Vector3[] GetProjectedPosition(Vector3[] pos, Device d)
		{
			Matrix w = d.GetTransform(TransformState.World);
			Matrix v = d.GetTransform(TransformState.View);
			Matrix p = d.GetTransform(TransformState.Projection);
			// SlimDX uses row vectors, so the product runs world, then view, then projection. The
			// result carries screen X and Y in viewport pixels, and Z mapped into MinZ..MaxZ.
			Matrix projMat = w * v * p;
			Viewport vp = d.Viewport;

			Vector3[] ret = new Vector3[pos.Length];

			for (int i = 0; i < pos.Length; i++)
			{
				Vector3 projpos = Vector3.Project(pos[i], vp.X, vp.Y, vp.Width, vp.Height, vp.MinZ, vp.MaxZ, projMat);
				ret[i] = projpos;
			}

			return ret;
		}

		public static Matrix DeviceProjectedMatrix
		{
			get { return TransformMatrix; }
			set { TransformMatrix = value; }
		}

		public static Viewport DeviceViewport
		{
			get { return ScreenViewport; }
			set { ScreenViewport = value; }
		}

		/// <summary>
		/// Caches the device transforms and viewport for the device-free GetProjectedPosition
		/// overloads. Call it again whenever the camera or viewport changes, or the later
		/// projections use stale values.
		/// </summary>
		public static void BeginProjected(Device d)
		{
			Matrix w = d.GetTransform(TransformState.World);
			Matrix v = d.GetTransform(TransformState.View);
			Matrix p = d.GetTransform(TransformState.Projection);

			DeviceProjectedMatrix = w * v * p;
			DeviceViewport = d.Viewport;
		}

		public static Vector3[] GetProjectedPosition(Vector3[] pos)
		{
			Vector3[] ret = new Vector3[pos.Length];
			for (int i = 0; i < pos.Length; i++)
			{
				Vector3 projpos = Vector3.Project(pos[i],
					DeviceViewport.X, DeviceViewport.Y,
					DeviceViewport.Width, DeviceViewport.Height,
					DeviceViewport.MinZ, DeviceViewport.MaxZ,
					DeviceProjectedMatrix);

				ret[i] = projpos;
			}
			return ret;
		}

		public static Vector3 GetProjectedPosition(Vector3 pos)
		{
			return Vector3.Project(pos,
				DeviceViewport.X, DeviceViewport.Y,
				DeviceViewport.Width, DeviceViewport.Height,
				DeviceViewport.MinZ, DeviceViewport.MaxZ,
				DeviceProjectedMatrix);
		}

		/// <summary>
		/// Takes the three matrices and the viewport explicitly, so it touches neither the device
		/// nor the cached static state.
		/// </summary>
		public static Vector3 GetProjectedPosition(Vector3 pos, Matrix world, Matrix view, Matrix pj, Viewport vp)
		{
			Matrix projMat = world * view * pj;
			return Vector3.Project(pos, vp.X, vp.Y, vp.Width, vp.Height, vp.MinZ, vp.MaxZ, projMat);
		}

		public static bool InBoxPosition(Vector3 pos, Rectangle rect)
		{
			// Adding 0.5 and truncating rounds to the nearest pixel for positive coordinates. For
			// negatives the cast truncates toward zero, so -0.7 becomes 0.
			int x = (int)(pos.X + 0.5f);
			int y = (int)(pos.Y + 0.5f);
			return rect.Contains(x, y);
		}

		/// <summary>
		/// r2 is the squared radius, so no square root is taken, and a point exactly on the circle
		/// counts as inside. Only the screen X and Y are compared.
		/// </summary>
		public static bool InArcPosition(Vector3 pos, float cx, float cy, float r2)
		{
			float xlen = pos.X - cx;
			float yleb = pos.Y - cy;
			float pr = xlen * xlen + yleb * yleb;
			return pr <= r2;
		}

		/// <summary>
		/// Returns -1 for an empty array. On equal distances the earlier index wins, since the
		/// comparison is strict. Depth (Z) is ignored.
		/// </summary>
		public static int GetMostNearIndex(Vector3[] pos, float cx, float cy)
		{
			float minPr = float.MaxValue;
			int mnidx = -1;
			for (int i = 0; i < pos.Length; i++)
			{
				float xlen = pos[i].X - cx;
				float yleb = pos[i].Y - cy;
				float pr = xlen * xlen + yleb * yleb;
				if (pr < minPr)
				{
					minPr = pr;
					mnidx = i;
				}
			}
			return mnidx;
		}

		public static Vector3 MatrixToEuler_ZXY(ref Matrix m)
		{
			Vector3 rot = Vector3.Zero;
			// At M32 = ∓1 the X rotation is ±90° (gimbal lock), -asin(M32) as below. Y is left at
			// 0 and the whole remaining rotation goes into Z.
			if (m.M32 == 1.0f)
			{
				rot.X = (float)-Math.PI / 2.0f;
				rot.Z = (float)Math.Atan2(-m.M21, m.M11);
			}
			else if (m.M32 == -1.0f)
			{
				rot.X = (float)Math.PI / 2.0f;
				rot.Z = (float)Math.Atan2(-m.M21, m.M11);
			}
			else
			{
				// General case: X comes from M32, Y from M31 and M33, and Z from M12 and M22, with
				// the signs chosen for Z-X-Y order.
				rot.X = (float)-Math.Asin(m.M32);
				rot.Y = (float)-Math.Atan2(-m.M31, m.M33);
				rot.Z = (float)-Math.Atan2(-m.M12, m.M22);
			}
			return rot;
		}

		/// <summary>
		/// Each body is matched first by name. Only when that fails and range is positive is the
		/// nearest other body taken to the position mirrored across X=0. Example: a body at
		/// (1.2,5,0) is searched for near (-1.2,5,0). Unmatched entries are -1.
		/// </summary>
		public static int[] GetMirrorBodyIndex(List<PmxBody> bodyList, float range)
		{
			int[] idx = new int[bodyList.Count];
			for (int i = 0; i < bodyList.Count; i++)
			{
				idx[i] = -1;

				idx[i] = GetMirrorBody(bodyList, i);
				if (idx[i] < 0 && range > 0f)
				{
					Vector3 pos = bodyList[i].Position;
					pos.X = -pos.X;
					idx[i] = GetNearBody(bodyList, pos, i, range);
				}
			}
			return idx;
		}

		public static int GetMirrorBody(List<PmxBody> bodyList, int index)
		{
			int ret = -1;

			PmxBody body = bodyList[index];
			string mname = "";
			char[] cc = body.Name.ToCharArray();
			// The left/right character is swapped at the start of the name, or else at the end.
			// Example: "右腕" becomes "左腕". A name with neither returns -1 at once. The first body
			// with the swapped name wins.
			if (cc[0] == '右') cc[0] = '左';
			else if (cc[0] == '左') cc[0] = '右';
			else if (cc[cc.Length - 1] == '右') cc[cc.Length - 1] = '左';
			else if (cc[cc.Length - 1] == '左') cc[cc.Length - 1] = '右';
			else return ret;

			mname = new string(cc);

			int len = bodyList.Count;
			for (int i = 0; i < len; i++)
			{
				if (bodyList[i].Name == mname)
				{
					ret = i;
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Distances are squared and the limit is strict, so a body exactly maxRange away is
		/// rejected. The body at exIndex is skipped so that a body on the centre line does not
		/// match itself. Ties keep the lower index.
		/// </summary>
		public static int GetNearBody(List<PmxBody> bodyList, Vector3 pos, int exIndex, float maxRange)
		{
			int nIndex = -1;
			float minPower = float.MaxValue;

			float maxRange2 = maxRange * maxRange;

			for (int i = 0; i < bodyList.Count; i++)
			{
				if (i == exIndex) continue;

				Vector3 bpos = bodyList[i].Position;

				float x = bpos.X - pos.X;
				float y = bpos.Y - pos.Y;
				float z = bpos.Z - pos.Z;

				float dpow = x * x + y * y + z * z;
				if (dpow < maxRange2)
				{
					if (dpow < minPower)
					{
						nIndex = i;
						minPower = dpow;
					}
				}
			}

			return nIndex;
		}

		/// <summary>
		/// Unlike bodies, joints are paired by mirrored position only, without names, and stay -1
		/// whenever range is not positive.
		/// </summary>
		public static int[] GetMirrorJointIndex(List<PmxJoint> jointList, float range)
		{
			int[] idx = new int[jointList.Count];
			for (int i = 0; i < jointList.Count; i++)
			{
				idx[i] = -1;
				if (range > 0f)
				{
					Vector3 pos = jointList[i].Position;
					pos.X = -pos.X;
					idx[i] = GetNearJoint(jointList, pos, i, range);
				}
			}
			return idx;
		}

		/// <summary>
		/// Same squared, strict-limit nearest search as GetNearBody, over joints.
		/// </summary>
		public static int GetNearJoint(List<PmxJoint> jointList, Vector3 pos, int exIndex, float maxRange)
		{
			int nIndex = -1;
			float minPower = float.MaxValue;

			float maxRange2 = maxRange * maxRange;

			for (int i = 0; i < jointList.Count; i++)
			{
				if (i == exIndex) continue;

				Vector3 mpos = jointList[i].Position;

				float x = mpos.X - pos.X;
				float y = mpos.Y - pos.Y;
				float z = mpos.Z - pos.Z;

				float dpow = x * x + y * y + z * z;
				if (dpow < maxRange2)
				{
					if (dpow < minPower)
					{
						nIndex = i;
						minPower = dpow;
					}
				}
			}

			return nIndex;
		}

		public static Bitmap LoadBitmapFromDX(Device d, string path)
		{
			// The texture is loaded only to be converted and is disposed right after. The returned
			// Bitmap belongs to the caller.
			Texture tex = Texture.FromFile(d, path);
			Bitmap retBmp = LoadBitmapFromTexture(tex);
			if (tex != null) tex.Dispose();
			return retBmp;
		}

		public static Bitmap LoadBitmapFromTexture(Texture tex)
		{
			Surface surf = tex.GetSurfaceLevel(0);
			Stream strm = Surface.ToStream(surf, ImageFileFormat.Bmp);

			// GDI+ needs the source stream to stay open for an image read from it. Drawing into a
			// fresh Bitmap lets the stream, the decoded image and the surface all be disposed
			// before returning.
			Bitmap img = (Bitmap)Image.FromStream(strm, false);
			Bitmap bmp = new Bitmap(img.Width, img.Height, img.PixelFormat);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.DrawImage(img, 0, 0, img.Width, img.Height);
			}
			img.Dispose();
			strm.Dispose();
			surf.Dispose();
			return bmp;
		}

		public static Vector3 GetFaceNormal(Vector3 p0, Vector3 p1, Vector3 p2)
		{
			Vector3 va = p1 - p0;
			Vector3 vb = p2 - p0;
			// The winding sets the direction: counter-clockwise p0, p1, p2 in a right-handed view
			// gives the normal facing the viewer. Degenerate triangles give a zero cross product
			// before normalizing.
			Vector3 normal = Vector3.Cross(va, vb);
			normal.Normalize();
			return normal;
		}

		public static Matrix GetScreenFitMatrix(Camera camera)
		{
			Vector3 ax, ay, az;
			// The rows hold the camera right, up and forward axes, with right = up × forward. Up
			// is only normalized and not re-orthogonalized against forward, so the rows are
			// orthonormal only when the up vector is perpendicular to the view direction.
			az = camera.CameraTarget - camera.CameraPosition;
			az.Normalize();
			ay = camera.CameraUpVector;
			ay.Normalize();
			ax = Vector3.Cross(ay, az);
			ax.Normalize();

			Matrix m = Matrix.Identity;
			m.M11 = ax.X; m.M12 = ax.Y; m.M13 = ax.Z;
			m.M21 = ay.X; m.M22 = ay.Y; m.M23 = ay.Z;
			m.M31 = az.X; m.M32 = az.Y; m.M33 = az.Z;

			return m;
		}

		public static bool IsSameIndices(int[] arr1, int[] arr2)
		{
			// Order matters: {1,2} and {2,1} are not the same.
			if (arr1.Length != arr2.Length) return false;
			for (int i = 0; i < arr1.Length; i++) if (arr1[i] != arr2[i]) return false;
			return true;
		}

		/// <summary>
		/// 頂点インデックスの列を一つの頂点にまとめます
		/// </summary>
		public static void JoinVertex(Pmx pmx, int[] ix)
		{
			// ix[0] is the survivor. Its position becomes the mean of all listed vertices.
			// Example: (0,0,0), (3,0,0) and (0,3,0) average to (1,1,0).
			if (ix.Length <= 1) return;

			PmxVertex v0 = pmx.VertexList[ix[0]];
			Vector3 p = new Vector3(v0.Position.X, v0.Position.Y, v0.Position.Z);

			Dictionary<PmxVertex, int> dic = new Dictionary<PmxVertex, int>(ix.Length);
			for (int i = 1; i < ix.Length; i++)
			{
				var v = pmx.VertexList[ix[i]];
				dic.Add(v, i);
				p += v.Position;
			}
			p /= ix.Length;

			v0.Position = (Vector3)new V3(p.X, p.Y, p.Z);

			pmx.UpdateRef(PmxObjectIndexManager.ObjectType.All);
			pmx.CreateMaterialFace();
			for (int i = 0; i < pmx.MaterialList.Count; i++)
			{
				for (int j = pmx.MaterialList[i].FaceList.Count - 1; j >= 0; j--)
				{
					var f = pmx.MaterialList[i].FaceList[j];
					int n = 0;
					// n counts only corners that hit a vertex being removed, not the survivor. A
					// face is dropped only when all three corners pointed at removed vertices.
					// Faces that touched the survivor stay, even if two corners now coincide.
					if (dic.ContainsKey(f.V0)) { f.V0 = v0; n++; }
					if (dic.ContainsKey(f.V1)) { f.V1 = v0; n++; }
					if (dic.ContainsKey(f.V2)) { f.V2 = v0; n++; }
					if (n == 3) pmx.MaterialList[i].FaceList.RemoveAt(j);
				}
			}

			// Removal runs from the end of ix, so when ix is ascending the earlier removals do not
			// shift the later indices.
			for (int i = ix.Length - 1; i >= 1; i--) pmx.VertexList.RemoveAt(ix[i]);

			pmx.NormalizeFromRef(true);
			pmx.ClearMaterialFace();
		}

		/// <summary>
		/// Greedy clustering: each listed vertex not yet used seeds a group of every other unused
		/// listed vertex strictly closer than d to the seed, not to the group centre. Each group
		/// collapses onto its seed at the group's mean position.
		/// </summary>
		public static int JoinNearVertex(Pmx pmx, int[] ix, float d)
		{
			if (ix.Length <= 1) return 0;

			List<List<int>> joinIndices = new List<List<int>>(ix.Length);
			Dictionary<int, int> joinedIndices = new Dictionary<int, int>(ix.Length);
			float lenLim = d * d;
			for (int i = 0; i < ix.Length; i++)
			{
				int a = ix[i];
				if (!joinedIndices.ContainsKey(a))
				{
					// The seed is marked before the inner scan so it cannot add itself. Vertices
					// taken by an earlier group are never reconsidered.
					joinedIndices.Add(a, 0);
					var ji = new List<int>(ix.Length);

					var pa = pmx.VertexList[a].Position;
					for (int j = 0; j < ix.Length; j++)
					{
						int b = ix[j];
						if (!joinedIndices.ContainsKey(b))
						{
							var pb = pmx.VertexList[b].Position;
							var pd = pb - pa;
							float len = (pd.X * pd.X + pd.Y * pd.Y + pd.Z * pd.Z);
							if (len < lenLim)
							{
								ji.Add(b);
								joinedIndices.Add(b, 0);
							}
						}
					}
					if (ji.Count > 0)
					{
						ji.Insert(0, a);
						joinIndices.Add(ji);
					}
				}
			}
			if (joinIndices.Count <= 0) return 0;

			int removeCount = 0;
			List<int> removeIndices = new List<int>(ix.Length);
			pmx.CreateMaterialFace();
			for (int i = 0; i < joinIndices.Count; i++)
			{
				// The count includes the kept seed of each group. Example: ix {3,5,9} with only 5
				// within d of 3 forms one group {3,5}, returns 2 and removes only vertex 5.
				removeCount += joinIndices[i].Count;

				ix = joinIndices[i].ToArray();

				PmxVertex v0 = pmx.VertexList[ix[0]];
				Vector3 p = new Vector3(v0.Position.X, v0.Position.Y, v0.Position.Z);

				Dictionary<PmxVertex, int> dic = new Dictionary<PmxVertex, int>(ix.Length);
				for (int j = 1; j < ix.Length; j++)
				{
					var v = pmx.VertexList[ix[j]];
					dic.Add(v, j);
					p += v.Position;
				}

				p /= ix.Length;

				v0.Position = (Vector3)new V3(p.X, p.Y, p.Z);

				for (int j = 0; j < pmx.MaterialList.Count; j++)
				{
					for (int k = pmx.MaterialList[j].FaceList.Count - 1; k >= 0; k--)
					{
						var f = pmx.MaterialList[j].FaceList[k];
						if (dic.ContainsKey(f.V0)) f.V0 = v0;
						if (dic.ContainsKey(f.V1)) f.V1 = v0;
						if (dic.ContainsKey(f.V2)) f.V2 = v0;
					}
				}

				for (int j = ix.Length - 1; j >= 1; j--) removeIndices.Add(ix[j]);
			}

			// Faces whose three corners all collapsed onto one vertex are dropped. Faces with only
			// two merged corners remain.
			for (int i = 0; i < pmx.MaterialList.Count; i++)
			{
				for (int j = pmx.MaterialList[i].FaceList.Count - 1; j >= 0; j--)
				{
					var f = pmx.MaterialList[i].FaceList[j];
					if (f.V0 == f.V1 && f.V1 == f.V2)
						pmx.MaterialList[i].FaceList.RemoveAt(j);
				}
			}

			// Groups add their indices in arbitrary order, so sorting and then removing from the
			// end keeps every pending index valid.
			removeIndices.Sort();

			pmx.UpdateRef(PmxObjectIndexManager.ObjectType.All);
			for (int i = removeIndices.Count - 1; i >= 0; i--) pmx.VertexList.RemoveAt(removeIndices[i]);

			pmx.NormalizeFromRef(true);
			pmx.ClearMaterialFace();

			return removeCount;
		}

		public static void RemoveVertex(Pmx pmx, int[] ix)
		{
			ix = SortIndexForRemove(ix);

			pmx.CreateMaterialFace();
			pmx.UpdateRef(PmxObjectIndexManager.ObjectType.All);

			for (int i = 0; i < ix.Length; i++)
				pmx.VertexList.RemoveAt(ix[i]);

			pmx.NormalizeFromRef(true);
			pmx.ClearMaterialFace();
		}

		/// <summary>
		/// faceIx holds positions in the flat corner list, three per triangle. A selected corner
		/// gets a fresh copy of its vertex when that vertex is also used by an unselected face.
		/// Those are the split points along the outline of the selection.
		/// </summary>
		public static void SeparateShareVertex(Pmx pmx, int[] faceIx, bool onlyOutline)
		{
			if (faceIx.Length < 3) return;

			Dictionary<int, int> faceIxDic = new Dictionary<int, int>(faceIx.Length);
			int i;
			for (i = 0; i < faceIx.Length; i++) faceIxDic.Add(faceIx[i], 0);

			// Holds the vertex indices used by any corner outside the selection.
			Dictionary<int, int> relatedDic = new Dictionary<int, int>(pmx.FaceList.Count);
			int n;
			for (i = 0; i < pmx.FaceList.Count; i++)
				if (!faceIxDic.ContainsKey(i))
				{
					n = pmx.FaceList[i];
					if (!relatedDic.ContainsKey(n))
						relatedDic.Add(n, 0);
				}

			Dictionary<int, List<int>> separateDic = new Dictionary<int, List<int>>(faceIx.Length);
			for (int j = 0; j < faceIx.Length; j++)
			{
				int fix = pmx.FaceList[faceIx[j]];
				if (relatedDic.ContainsKey(fix))
				{
					// Each qualifying corner gets its own copy, so a vertex shared with outside
					// faces and used by three selected corners gains three copies.
					PmxVertex v = new PmxVertex(pmx.VertexList[fix]);
					pmx.VertexList.Add(v);
					int num = pmx.VertexList.Count - 1;
					pmx.FaceList[faceIx[j]] = num;

					if (separateDic.ContainsKey(fix))
					{
						separateDic[fix].Add(num);
					}
					else
					{
						List<int> list = new List<int>();
						list.Add(num);
						separateDic.Add(fix, list);
					}
				}
				// Unless onlyOutline is set, the first selected use of a vertex marks it as
				// shared, so every later selected corner on that vertex is also split. The
				// selected faces then come apart from each other as well.
				if (!onlyOutline && !relatedDic.ContainsKey(fix))
					relatedDic.Add(fix, 0);
			}

			// Vertex and UV morph offsets on an original vertex are copied onto each of its
			// copies, so the split pieces still deform alike. The loop bound is re-read, so it
			// also visits the new offsets, but their indices are not keys in separateDic.
			for (int k = 0; k < pmx.MorphList.Count; k++)
			{
				PmxMorph pm = pmx.MorphList[k];
				if (pm.IsVertex)
				{
					for (int m = 0; m < pm.OffsetList.Count; m++)
					{
						PmxVertexMorph vm = pm.OffsetList[m] as PmxVertexMorph;
						int offIndex = vm.Index;
						if (separateDic.ContainsKey(offIndex))
						{
							List<int> list = separateDic[offIndex];
							for (int j = 0; j < list.Count; j++)
							{
								PmxVertexMorph newvm = new PmxVertexMorph(vm);
								newvm.Index = list[j];
								pm.OffsetList.Add(newvm);
							}
						}
					}
				}
				else if (pm.IsUV)
				{
					for (int m = 0; m < pm.OffsetList.Count; m++)
					{
						PmxUVMorph vm = pm.OffsetList[m] as PmxUVMorph;
						int offIndex = vm.Index;
						if (separateDic.ContainsKey(offIndex))
						{
							List<int> list = separateDic[offIndex];
							for (int j = 0; j < list.Count; j++)
							{
								PmxUVMorph newvm = new PmxUVMorph(vm);
								newvm.Index = list[j];
								pm.OffsetList.Add(newvm);
							}
						}
					}
				}
			}
		}

		public static void SetVertexNormal_FaceNormal(Pmx pmx, int[] faceIx)
		{
			if (faceIx.Length < 3) return;

			// Corners are taken three at a time as triangles. A vertex shared by several listed
			// triangles ends up with the normal of the last one processed.
			for (int i = 0; i < faceIx.Length; i += 3)
			{
				int i0 = pmx.FaceList[faceIx[i]];
				int i1 = pmx.FaceList[faceIx[i + 1]];
				int i2 = pmx.FaceList[faceIx[i + 2]];

				PmxVertex v0 = pmx.VertexList[i0];
				PmxVertex v1 = pmx.VertexList[i1];
				PmxVertex v2 = pmx.VertexList[i2];

				Vector3 p0 = v0.Position;
				Vector3 p1 = v1.Position;
				Vector3 p2 = v2.Position;

				Vector3 va = p1 - p0;
				Vector3 vb = p2 - p0;
				Vector3 normal = Vector3.Cross(va, vb);
				normal.Normalize();

				Vector3 n = normal;
				v0.Normal = n;
				v1.Normal = n;
				v2.Normal = n;
			}
		}

		public static bool GetOnImagScreenPoint(Vector3 from, Vector3 to, Plane plane, out Vector3 point)
		{
			return Plane.Intersects(plane, from, to, out point);
		}

		public static Plane GetImageScreenPlane(CameraControler cc, Vector3 p0)
		{
			Vector3 ax, ay, az;
			cc.GetImaginaryAxis(out ax, out ay, out az);
			return new Plane(p0, az);
		}

		/// <summary>
		/// Snaps the drag from p0 to p1 onto the nearest of eight directions, 45 degrees apart. The
		/// angle is shifted into 0..360 degrees, so stages 0 and 8 both mean horizontal. Example:
		/// p1-p0 = (10,-10) gives 135 degrees and stage 3. The diagonal length 14.14 divided by √2
		/// is 10, so the point snaps to (10,-10).
		/// </summary>
		public static Point GetFixDictionalPoint(Point p0, Point p1)
		{
			Point pos = new Point(p1.X - p0.X, p1.Y - p0.Y);
			double rad = Math.Atan2(pos.Y, pos.X) * 180.0 / Math.PI + 180.0;
			int stage = (int)(rad + 22.5) / 45;
			int x = 0;
			int y = 0;
			double len = Math.Sqrt(pos.X * pos.X + pos.Y * pos.Y);
			int strichtLen = (int)(len / Math.Sqrt(2.0));
			switch (stage)
			{
				// Axis-aligned stages keep the original component and zero the other. Diagonal
				// stages use equal X and Y of length/√2.
				case 0: case 8: x = pos.X; break;
				case 1: x = -strichtLen; y = -strichtLen; break;
				case 2: y = pos.Y; break;
				case 3: x = strichtLen; y = -strichtLen; break;
				case 4: x = pos.X; break;
				case 5: x = strichtLen; y = strichtLen; break;
				case 6: y = pos.Y; break;
				case 7: x = -strichtLen; y = strichtLen; break;
			}

			return new Point(p0.X + x, p0.Y + y);
		}

		public static Dictionary<PmxFace, PmxMaterial> CreateTable_FaceToMaterial(Pmx pmx)
		{
			// Faces are keyed by object, so a face object listed twice throws from Dictionary.Add.
			Dictionary<PmxFace, PmxMaterial> dic = new Dictionary<PmxFace, PmxMaterial>(pmx.MaterialList.Count);
			for (int i = 0; i < pmx.MaterialList.Count; i++)
			{
				var mat = pmx.MaterialList[i];
				for (int j = 0; j < mat.FaceList.Count; j++)
					dic.Add(mat.FaceList[j], mat);
			}
			return dic;
		}

		public static PmxFace[] EnumSelectedMaterialFaces(Pmx pmx, int[] faces)
		{
			// faces is a flat list of corner positions. Only the first corner of each triple is
			// used to find the face.
			int fnum = faces.Length / 3;
			PmxFace[] ef = new PmxFace[fnum];

			int[] matpos = new int[pmx.MaterialList.Count];
			matpos[0] = 0;
			int i;
			// matpos holds the running total of corner counts per material. Example: counts 30 and
			// 12 give {0,30}, so corner 36 is in material 1 at offset 6, which is FaceList[2]. At
			// least one material is needed.
			for (i = 0; i < pmx.MaterialList.Count - 1; i++)
				matpos[i + 1] = matpos[i] + pmx.MaterialList[i].FaceCount;

			int[] tbl = GetMaterialIndex_FaceTable(pmx);

			for (i = 0; i < fnum; i++)
			{
				int vidx = faces[i * 3];
				int matidx = tbl[vidx];

				int tpos = vidx - matpos[matidx];
				ef[i] = pmx.MaterialList[matidx].FaceList[tpos / 3];
			}

			return ef;
		}

		/// <summary>
		/// Splits the selected region from the rest along its boundary and stitches the gap with
		/// new triangles. Boundary vertices are duplicated, unselected faces move to the copies,
		/// and each boundary edge gets a two-triangle strip.
		/// </summary>
		public static void Exclude(Pmx pmx, int[] faces)
		{
			pmx.CreateMaterialFace();
			pmx.UpdateRef(PmxObjectIndexManager.ObjectType.All);

			PmxFace[] ef = EnumSelectedMaterialFaces(pmx, faces);
			PmxEdgeInfo[] pe = PmxEdgeInfo.GetEdges(pmx, ef);
			if (pe.Length <= 0) return;

			//共有エッジを削除する
			Dictionary<int, int> rmEdge = new Dictionary<int, int>(pe.Length);
			// Any edge shared by two selected faces lies inside the region, so both are marked.
			// The unmarked edges form the boundary.
			for (int i = 0; i < pe.Length; i++)
			{
				if (rmEdge.ContainsKey(i)) continue;

				for (int j = 0; j < pe.Length; j++)
				{
					if (i == j || rmEdge.ContainsKey(j)) continue;
					if (pe[i].IsShareEdge(pe[j]))
					{
						if (!rmEdge.ContainsKey(i)) rmEdge.Add(i, 0);
						rmEdge.Add(j, 0);
					}
				}
			}

			Dictionary<PmxVertex, PmxVertex> addVertices = new Dictionary<PmxVertex, PmxVertex>(pe.Length);
			for (int i = 0; i < pe.Length; i++)
			{
				if (rmEdge.ContainsKey(i)) continue;
				PmxVertex v = pe[i].Vertex0;
				if (!addVertices.ContainsKey(v)) addVertices.Add(v, null);
				v = pe[i].Vertex1;
				if (!addVertices.ContainsKey(v)) addVertices.Add(v, null);
			}

			int vnum = addVertices.Keys.Count;
			PmxVertex[] vs = new PmxVertex[vnum];
			addVertices.Keys.CopyTo(vs, 0);
			for (int i = 0; i < vnum; i++)
			{
				PmxVertex v = vs[i].Clone();
				pmx.VertexList.Add(v);
				addVertices[vs[i]] = v;
			}

			Dictionary<PmxFace, int> efDic = new Dictionary<PmxFace, int>(ef.Length);
			for (int i = 0; i < ef.Length; i++) efDic.Add(ef[i], 0);

			// Only faces outside the selection are rewired to the copies. The selected faces keep
			// the originals, which is what opens the seam.
			for (int i = 0; i < pmx.MaterialList.Count; i++)
			{
				PmxMaterial mat = pmx.MaterialList[i];
				for (int j = 0; j < mat.FaceList.Count; j++)
				{
					PmxFace f = mat.FaceList[j];
					if (!efDic.ContainsKey(f))
					{
						if (addVertices.ContainsKey(f.V0)) f.V0 = addVertices[f.V0];
						if (addVertices.ContainsKey(f.V1)) f.V1 = addVertices[f.V1];
						if (addVertices.ContainsKey(f.V2)) f.V2 = addVertices[f.V2];
					}
				}
			}

			for (int i = 0; i < pe.Length; i++)
				if (!rmEdge.ContainsKey(i))
					ExcludeEdge(pe[i], addVertices);

			pmx.NormalizeFromRef(true);
			pmx.ClearMaterialFace();
		}

		/// <summary>
		/// Fills the quad between edge V0-V1 and its copy V0'-V1' with triangles (V0, V1', V1) and
		/// (V1', V0, V0'). Both edge vertices must be keys of the table. The new faces go to the
		/// edge's material.
		/// </summary>
		public static void ExcludeEdge(PmxEdgeInfo edge, Dictionary<PmxVertex, PmxVertex> dupliVertexTable)
		{
			PmxFace f0 = new PmxFace();
			f0.V0 = edge.Vertex0;
			f0.V1 = dupliVertexTable[edge.Vertex1];
			f0.V2 = edge.Vertex1;

			PmxFace f1 = new PmxFace();
			f1.V0 = dupliVertexTable[edge.Vertex1];
			f1.V1 = edge.Vertex0;
			f1.V2 = dupliVertexTable[edge.Vertex0];

			edge.Material.FaceList.Add(f0);
			edge.Material.FaceList.Add(f1);
		}

		/// <summary> 二直線の交点 </summary>
		/// <param name="p0">p0→p1の始点</param>
		/// <param name="p1">p0→p1の終点</param>
		/// <param name="q0">q0→q1の始点</param>
		/// <param name="q1">q0→q1の終点</param>
		/// <param name="rate">点が線分に乗る割合</param>
		/// <param name="pos">交点</param>
		/// <returns>交点が存在するかどうか</returns>
		public static bool GetIntersectPoint(Vector2 p0, Vector2 p1, Vector2 q0, Vector2 q1, ref Vector2 rate, ref Vector2 pos)
		{
			Vector2 pd = p1 - p0;
			Vector2 qd = q1 - q0;
			// The 2D cross product of the two directions is zero exactly when the lines are
			// parallel or collinear, and then no single crossing exists.
			float st = CrossVector2(pd, qd);

			//直線が平行の場合交点なし
			if (st == 0) return false;

			Vector2 qSt_pSt = q0 - p0;

			float crosA = CrossVector2(qSt_pSt, pd);
			float crosB = CrossVector2(qSt_pSt, qd);

			// rateB is the parameter along p0→p1 and rateA along q0→q1. Example: p (0,0)→(2,0) and
			// q (1,-1)→(1,1) give st=4 and both rates 0.5, at point (1,0).
			float rateA = crosA / st;
			float rateB = crosB / st;

			// A tolerance of 1e-5 on each end keeps crossings that land on an endpoint, despite
			// float error.
			if (rateB + 1.0e-05f < 0.0f || rateB - 1.0e-05f > 1.0f
				|| rateA + 1.0e-05f < 0.0f || rateA - 1.0e-05f > 1.0f)
				return false;

			// X holds the position along p and Y the position along q.
			rate = new Vector2(rateB, rateA);

			pos = p0 + pd * rateB;
			return true;
		}

		/// <summary>
		/// The z component of the 3D cross product. It is positive when q turns counter-clockwise
		/// from p in a Y-up frame.
		/// </summary>
		public static float CrossVector2(Vector2 p,Vector2 q)
		{
			return p.X * q.Y - p.Y * q.X;
		}

		/// <summary>
		/// 表面を切り取る
		/// </summary>
		/// <param name="maskFaces">
		///	切り取られないフェイス群
		///	切り取る辺はこれが持つ辺群とかぶっていないもの
		/// </param>
		public static void CutFaces(Pmx pmx, VertexIndexPosition[] projPos, Vector2 cutLineSt, Vector2 cutLineEd, int[] maskFaces, bool onlyFaced)
		{
			// Face objects must exist before the edit, and they are turned back into flat indices
			// and released afterwards.
			pmx.CreateMaterialFace();

			//インデックス押し出しをしないモードで開始
			//復元用に参照も更新して開始しておく
			pmx.EditWithRefIndex(pmxe => new EdgeCutSplit { pmx = pmxe, projPos = projPos, cutLineSt = cutLineSt, cutLineEd = cutLineEd, maskFaces = maskFaces, onlyFaced = onlyFaced }.Execute(pmxe), PmxObjectIndexManager.ObjectType.Vertex);

			pmx.NormalizeFace((Dictionary<PmxVertex, int>)null);
			pmx.ClearMaterialFace();
		}

		/// <summary>
		/// エッジ切り取りが起こったフェイスを修復する
		/// エッジの片方の要素がnullかどうかで判別
		/// </summary>
		/// <param name="e"></param>
		public static void RepairFace_CutEdge1(PmxEdgeInfo[] e)
		{
			// Only the first edge found with a cross vertex is used. The edge before it in the
			// cycle is kept whole, and the edge after it closes the second triangle.
			PmxEdgeInfo ce, le, re;//切り取ったエッジ、左エッジ、右エッジ

			//最初のローパスで切り取ったエッジを調査する
			if (e[0].TrueCrossVertex != null)
			{
				ce = e[2];
				le = e[0];
				re = e[1];
			}
			else if (e[1].TrueCrossVertex != null)
			{
				ce = e[0];
				le = e[1];
				re = e[2];
			}
			else if (e[2].TrueCrossVertex != null)
			{
				ce = e[1];
				le = e[2];
				re = e[0];
			}
			else return;//切り取っていない場合はreturnする

			//三角形を構成する
			PmxFace f0 = new PmxFace { V0 = ce.Vertex0, V1 = ce.Vertex1, V2 = le.TrueCrossVertex };//切り取ったエッジを含んだ三角形
			PmxFace f1 = new PmxFace { V0 = le.TrueCrossVertex, V1 = re.Vertex0, V2 = re.Vertex1 };//その他右が部

			//さらにローパスで修復
			ce.Face.V0 = f0.V0;
			ce.Face.V1 = f0.V1;
			ce.Face.V2 = f0.V2;
			ce.Material.FaceList.Add(f1);

			//終了
		}

		/// <summary>
		/// エッジ切り取りが起こったフェイスを修復する
		/// 最初の要素がnullの場合、2番目の要素がnullの場合、3番目の要素がnullの場合等で判別
		/// </summary>
		/// <param name="e"></param>
		public static void RepairFace_CutEdge2(PmxEdgeInfo[] e)
		{
			PmxEdgeInfo ac, bc, pc;//両端をカットしたエッジ、端をカットしたエッジ、通常のエッジ

			// The first edge with no cross vertex becomes ac, and the next two in cycle order
			// become bc and pc. When every edge has a cross vertex, nothing changes.
			if (e[0].TrueCrossVertex == null)
			{
				ac = e[0];
				bc = e[1];
				pc = e[2];
			}
			else if (e[1].TrueCrossVertex == null)
			{
				ac = e[1];
				bc = e[2];
				pc = e[0];
			}
			else if (e[2].TrueCrossVertex == null)
			{
				ac = e[2];
				bc = e[0];
				pc = e[1];
			}
			else return;//切り取ったエッジがない場合はreturnする

			//修復面を構成する
			PmxFace f0 = new PmxFace { V0 = ac.Vertex0, V1 = ac.Vertex1, V2 = bc.TrueCrossVertex };//両端カットエッジの三角形
			PmxFace f1 = new PmxFace { V0 = bc.TrueCrossVertex, V1 = pc.TrueCrossVertex, V2 = ac.Vertex0 };//端カットエッジの三角形-1
			PmxFace f2 = new PmxFace { V0 = bc.TrueCrossVertex, V1 = pc.Vertex0, V2 = pc.TrueCrossVertex };//端カットエッジの三角形-2

			//さらにローパスで修復
			//まずは両端カットエッジを交差点で切る
			ac.Face.V0 = f0.V0;
			ac.Face.V1 = f0.V1;
			ac.Face.V2 = f0.V2;
			ac.Material.FaceList.Add(f1);

			//次に端カットエッジを交差点で切り、陥没部を修復する
			ac.Material.FaceList.Add(f2);

			//終了
		}

		/// <summary>
		/// リストの安定ソートを行います
		/// </summary>
		public static void SSort<T>(List<T> list, Comparison<T> comp)
		{
			// List.Sort is not stable, so each item is paired with its original position. Equal
			// items are then ordered by that position, and the result is written back into the
			// same list.
			List<KeyValuePair<int, T>> list2 = new List<KeyValuePair<int, T>>(list.Count);
			for (int i = 0; i < list.Count; i++)
				list2.Add(new KeyValuePair<int,T>(i, list[i]));

			list2.Sort(delegate(KeyValuePair<int, T> p1, KeyValuePair<int, T> p2)
			{
				int r = comp(p1.Value, p2.Value);
				return r != 0 ? r : p1.Key.CompareTo(p2.Key);
			});

			for (int i = 0; i < list.Count; i++) list[i] = list2[i].Value;
		}
	}
}
