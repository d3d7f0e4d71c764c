/*
 * Static helpers on a partial class that edit a PMX model in place: they duplicate, insert, relink
 * and orient bones, merge materials, and add X-mirrored copies of vertices, faces, bones, rigid
 * bodies and joints. The mirror helpers are chained by lookup tables. AddMirrorVertex returns an
 * original-to-copy vertex table that AddMirrorFace uses to rewire faces. AddMirrorBone's bone
 * table feeds AddMirrorBody, whose body table feeds AddMirrorJoint, so they must run in that order
 * for the copies to point at each other. Edits that reshape the bone or material lists run inside
 * an EditWithRefIndex callback tagged with the object type being changed. The rest covers dialog
 * filter strings, owner-draw list painters with colour swatches, a nearest-point search over
 * per-axis sorted lists, and an edge record for edge-crossing data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.Vmd;
using SlimDX;

namespace PMDEditor
{
    public static partial class PmdProc
    {

		/// <summary>
		/// File extensions, each stored with its leading dot.
		/// </summary>
		public static string Ext_X = ".x";
		public static string Ext_Pmd = ".pmd";
		public static string Ext_Pmx = ".pmx";
		public static string Ext_Vmd = ".vmd";
		public static string Ext_Vpd = ".vpd";
		public static string Ext_CSV = ".csv";
		/// <summary>
		/// Filter strings use the description|pattern pairs that the WinForms file dialog Filter
		/// property expects, and each ends with an all-files pair.
		/// </summary>
		public static string DlgFilter_Pmd = "PMDファイル (*.pmd)|*.pmd|すべてのファイル (*.*)|*.*";
		public static string DlgFilter_Vmd = "MMDモーションファイル (*.vmd)|*.vmd|すべてのファイル (*.*)|*.*";
		public static string DlgFilter_Txt = "txtファイル (*.txt)|*.txt|すべてのファイル (*.*)|*.*";
		public static string DlgFilter_CSV = "csvファイル (*.csv)|*.csv|すべてのファイル (*.*)|*.*";
		public static string DlgFilter_X = "Xファイル (*.x)|*.x|すべてのファイル (*.*)|*.*";
		public static string DlgFilter_Pmx = "拡張モデルファイル (*.pmx)|*.pmx|すべてのファイル (*.*)|*.*";
		public static string DlgFilter_PmxPmd = "PMX／PMD (*.pmx;*.pmd)|*.pmx;*.pmd|すべてのファイル (*.*)|*.*";
		public static string DlgFilter_PmxPmdX = "PMX／PMD／X (*.pmx;*.pmd;*.x)|*.pmx;*.pmd;*.x|すべてのファイル (*.*)|*.*";
		public static string DlgFilter_Vpd = "MMDポーズファイル (*.vpd)|*.vpd|すべてのファイル (*.*)|*.*";



		// 指定したボーンと SDEFウェイトしている頂点の数を求める
		public static int GetSDEFVertexCount_BoneReffered(Pmx pmx, int[] boneIx)
		{
			// The count is per weight slot, not per vertex: an SDEF vertex with two nonzero
			// weights on listed bones adds 2.
			int count = 0;
			if (boneIx.Length <= 0) return count;
			
			// The table is used only as a set of the listed bone indexes.
			Dictionary<int, int> ht = ArrayToTable(boneIx);
			
			for (int vi = 0; vi < pmx.VertexList.Count; vi++)
			{
				PmxVertex v = pmx.VertexList[vi];
				if (v.Deform == PmxVertex.DeformType.SDEF)
				{
					for (int wi = 0; wi < v.Weight.Length; wi++)
					{
						if (v.Weight[wi].Value != 0)
						{
							int bone = v.Weight[wi].Bone;
							// Bone indexes outside BoneList are skipped instead of matched.
							if (IsInRange(pmx.BoneList, bone) && ht.ContainsKey(bone))
							{
								count++;
							}
						}
					}
				}
			}
			
			return count;
		}

		public static void DuplicateBone(Pmx pmx, int[] boneIx, bool parent = true)
		{
			// An empty selection changes nothing.
			if (boneIx.Length <= 0) return;
			
			
			
			pmx.EditWithRefIndex((Pmx p) =>
			                     {
			                     	// Keyed by bone object, so a repeated index in boneIx makes
			                     	// Dictionary.Add throw before any bone is added.
			                     	Dictionary<PmxBone, int> ht = new Dictionary<PmxBone, int>(boneIx.Length);
			                     	for (int i = 0; i < boneIx.Length; i++)
			                     	{
			                     		ht.Add(p.BoneList[boneIx[i]], i);
			                     	}
			                     	
			                     	foreach (var kv in ht)
			                     	{
			                     		PmxBone b = kv.Key;
			                     		int i = kv.Value;
			                     		
			                     		PmxBone b2 = b.Clone();
			                     		
			                     		// With parent false the clone is mirrored across X, e.g.
			                     		// position (1.5, 10, 0) becomes (-1.5, 10, 0), and its
			                     		// tail offset flips the same way.
			                     		if (!parent)
			                     		{
			                     			b2.Position.X = -b2.Position.X;
			                     			b2.To_Offset.X = -b2.To_Offset.X;
			                     		}
			                     		
			                     		// When NameE is null it is built from the already suffixed
			                     		// Name, so a bone named "a" with no English name ends as
			                     		// Name "a+" and NameE "a++".
			                     		b2.Name += "+";
									if (b2.NameE != null) b2.NameE = b2.NameE + "+";
			                     		else b2.NameE = b2.Name + "+";
			                     		
			                     		// Clones are appended after all existing bones, so
			                     		// existing bone indexes are unchanged.
			                     		p.BoneList.Add(b2);
			                     	}
			                     },
			                     PmxObjectIndexManager.ObjectType.Bone
			                    );
		}

		public static void CreateMiddleBone(Pmx pmx, int[] boneIx)
		{
			if (boneIx.Length <= 0) return;
			
			// Only the keys of ixTable are read, as the set of selected indexes; a repeated index
			// in boneIx throws here.
			Dictionary<int, int> ixTable = new Dictionary<int, int>(boneIx.Length);
			Array.ForEach(boneIx, (int i) => ixTable.Add(i, pmx.BoneList[i].Parent));
			
			Dictionary<int, int> cpTable = new Dictionary<int, int>(boneIx.Length);
			// cpTable keeps each selected bone whose parent is also selected, once, mapped to that
			// parent; e.g. selection {3, 4} with bone 4's parent 3 gives {4 → 3}, while bone 3,
			// whose parent is outside the selection, is skipped.
			for (int i = 0; i < boneIx.Length; i++)
			{
				int ptar = boneIx[i];
				int par = pmx.BoneList[ptar].Parent;
				if (ixTable.ContainsKey(par) && !cpTable.ContainsKey(ptar))
				{
					cpTable.Add(ptar, par);
				}
			}
			int count = cpTable.Keys.Count;
			// With no selected child-parent pair there is nothing to insert, so the edit callback
			// is never entered.
			if (count <= 0) return;
			
			pmx.EditWithRefIndex((Pmx p) =>
			                     {
			                     	// Each child gets a new middle bone as its parent, between the child
			                     	// and its old parent (the bones are linked by their Ref fields).
			                     	foreach (var kv in cpTable)
			                     	{
			                     		PmxBone b = p.BoneList[kv.Key];
			                     		
			                     		PmxBone m = new PmxBone();
			                     		
			                     		// The Japanese and English names carry the same
			                     		// child-parent bone names, each under its own prefix.
			                     		m.Name = "中間_"+b.Name+"-"+p.BoneList[kv.Value].Name;
			                     		m.NameE = "middle_"+b.Name+"-"+p.BoneList[kv.Value].Name;
			                     		// The middle bone takes the child's Level, and both the
			                     		// Parent index and RefParent point at the old parent.
			                     		m.Level = b.Level;
			                     		m.Parent = kv.Value;
			                     		m.RefParent = p.BoneList[kv.Value];
			                     		// The middle bone's tail points at the child, and the
			                     		// child is re-parented to the middle bone, which splices
			                     		// it into the chain.
			                     		m.RefTo_Bone = b;
			                     		b.RefParent = m;
									// The position is the midpoint, e.g. parent (0, 10, 0) and
									// child (0, 14, 0) give (0, 12, 0).
									m.Position = (p.BoneList[m.Parent].Position + b.Position) / 2f;
			                     		
									// ToBone is set because the tail is given by RefTo_Bone rather
									// than by To_Offset.
									m.SetFlag(PmxBone.BoneFlags.ToBone, true);
									m.SetFlag(PmxBone.BoneFlags.Rotation, true);
									m.SetFlag(PmxBone.BoneFlags.Translation, true);
									m.SetFlag(PmxBone.BoneFlags.Enable, true);
			                     		
			                     		p.BoneList.Add(m);
			                     	}
			                     },
			                     PmxObjectIndexManager.ObjectType.Bone
			                    );
		}

		public static void LinkOpBone(Pmx pmx, int[] boneIx)
		{
			if (boneIx.Length <= 0) return;
			
			pmx.EditWithRefIndex((Pmx p) =>
			                     {
			                     	// ht holds the selected bone indexes as a set; a repeated
			                     	// index throws here.
			                     	Dictionary<int, int> ht = new Dictionary<int, int>(boneIx.Length);
			                     	for (int i = 0; i < boneIx.Length; i++)
			                     	{
			                     		ht.Add(boneIx[i], i);
			                     	}
			                     	// The nearest bone from r up its parents that is not one of the given
			                     	// bones (null past the root).
			                     	Func<PmxBone, Dictionary<int, int>, PmxBone> IterateCopyParent = (r, t) =>
			                     	{
			                     		while (r != null && t.ContainsKey(p.ObjectIndexManager.BoneIxTable[r])) r = r.RefParent;
			                     		// If every ancestor is selected the walk passes the root
			                     		// and yields null.
			                     		return r;
			                     	};
			                     	
			                     	// Every bone in the model is visited, selected ones included.
			                     	for (int i = 0; i < p.BoneList.Count; i++)
			                     	{
			                     		PmxBone b = p.BoneList[i];
			                     		
			                     		PmxBone rb = b.RefParent;
			                     		if (rb != null)
			                     		{
			                     			// A bone whose parent is unselected and named with an
			                     			// "_op" suffix gets that parent's index written into
			                     			// Parent directly.
			                     			int ridx = p.ObjectIndexManager.BoneIxTable[rb];
			                     			if (!ht.ContainsKey(ridx) && pmx.BoneList[ridx].Name.EndsWith("_op"))
			                     			{
			                     				b.Parent = ridx;
			                     			}
			                     		}
			                     		
			                     		// Each link that points at a selected bone is moved to
			                     		// that bone's nearest unselected ancestor; e.g. in a chain
			                     		// A ← B ← C with only B selected, C's parent and any tail,
			                     		// append or IK reference to B become A.
			                     		b.RefParent = IterateCopyParent(b.RefParent, ht);
			                     		b.RefAppendParent = IterateCopyParent(b.RefAppendParent, ht);
			                     		b.RefTo_Bone = IterateCopyParent(b.RefTo_Bone, ht);
			                     		
			                     		PmxIK ik = b.IK;
			                     		if (ik != null)
			                     		{
			                     			ik.RefTarget = IterateCopyParent(ik.RefTarget, ht);
			                     			
			                     			foreach (var lnk in ik.LinkList)
			                     			{
			                     				lnk.RefBone = IterateCopyParent(lnk.RefBone, ht);
			                     			}
			                     		}
			                     		
			                     	}
			                     },
			                     PmxObjectIndexManager.ObjectType.Bone
			                    );
		}

		/// <summary>
		/// The mean of the positions; zero for none.
		/// </summary>
		public static Vector3 CalcAverage(this IList<Vector3> list)
		{
			// Example: (0, 0, 0) and (2, 4, 0) sum to (2, 4, 0), and dividing by the count of 2
			// gives (1, 2, 0).
			Vector3 sum = Vector3.Zero;
			foreach (Vector3 v in list) sum += v;
			return list.Count > 0 ? sum / list.Count : sum;
		}

		public static int SetBoneLocalAxis(Pmx pmx, int[] boneIx)
		{
			// Returns the number of bones that received a local frame; an empty selection returns
			// 0.
			if (boneIx.Length <= 0) return 0;
			
			// Both the vertex direction and the tail direction must be at least 1 unit long before
			// a frame is built.
			const float limit = 1f;
			Func<PmxBone, int, bool> func = (b, ix) =>
			{
				// lav points from the bone to the mean of the positions GetLinkedVertexPosition
				// returns for it; an empty result averages to zero, which makes lav the negated
				// bone position.
				Vector3 lnv = pmx.GetLinkedVertexPosition(ix).CalcAverage();
				Vector3 lav = lnv - b.Position;
				Vector3 pav = Vector3.Zero;
				
				bool ok = false;
				
				// The tail direction comes from the tail bone when ToBone is set and the index is
				// valid and not the bone itself; otherwise it comes from a nonzero To_Offset, and
				// if neither applies no frame is set.
				if (b.GetFlag(PmxBone.BoneFlags.ToBone) && IsInRange(pmx.BoneList, b.To_Bone) && b.To_Bone != ix)
				{
					Vector3 relative = pmx.BoneList[b.To_Bone].Position - b.Position;
					pav = relative;
					ok = true;
				}
				else
				{
					Vector3 to = b.To_Offset;
					if (to.LengthSquared() > 0)
					{
						pav = to;
						ok = true;
					}
				}
				
				// A zero cross product of the normalized vectors means they are parallel, which
				// cannot define a plane, so such bones are skipped.
				if (ok && !Vector3.Cross(Vector3.Normalize(lav), Vector3.Normalize(pav)).Equals(Vector3.Zero))
				{
					if (lav.Length() < limit || pav.Length() < limit) return false;
					
					// Z follows the tail, X = tail × vertex direction, Y = Z × X; e.g. tail (0, 0,
					// 2) and lav (1, 0, 0) give X (0, 2, 0) and Y (-4, 0, 0). The vectors are not
					// normalized here.
					Vector3 normalZ = pav;
					
					Vector3 normalX = Vector3.Cross(pav, lav);
					if (normalX.Equals(Vector3.Zero)) return false;
					
					Vector3 normalY = Vector3.Cross(normalZ, normalX);
					
					b.LocalX = normalX;
					b.LocalY = normalY;
					b.LocalZ = normalZ;
					
					b.SetFlag(PmxBone.BoneFlags.LocalFrame, true);
					
					return true;
				}
				
				return false;
			};
			
			int count = 0;
			
			for (int i = 0; i < boneIx.Length; i++)
			{
				int ix = boneIx[i];
				if (IsInRange(pmx.BoneList, ix) && func(pmx.BoneList[ix], ix))
				{
					count++;
				}
			}
			
			return count;
		}

		/// <summary>
		/// Every in-range index is counted, including repeats and bones that had no local frame.
		/// </summary>
		public static int ResetBoneLocalAxis(Pmx pmx, int[] boneIx)
		{
			if (boneIx.Length <= 0) return 0;
			
			int count = 0;
			for (int i = 0; i < boneIx.Length; i++)
			{
				int ix = boneIx[i];
				if (IsInRange(pmx.BoneList, ix))
				{
					PmxBone b = pmx.BoneList[ix];
					
					b.SetFlag(PmxBone.BoneFlags.LocalFrame, false);
					b.ClearLocal();
					
					count++;
				}
			}
			
			return count;
		}

		public static int SetBoneFixAxis(Pmx pmx, int[] boneIx)
		{
			if (boneIx.Length <= 0) return 0;
			
			int count = 0;
			for (int i = 0; i < boneIx.Length; i++)
			{
				int ix = boneIx[i];
				if (IsInRange(pmx.BoneList, ix))
				{
					PmxBone b = pmx.BoneList[ix];
					
					// ax stays zero when ToBone is set but the tail index is invalid or points at
					// the bone itself; FixAxis is still set and the bone still counted.
					Vector3 ax = Vector3.Zero;
					if (b.GetFlag(PmxBone.BoneFlags.ToBone))
					{
						if (IsInRange(pmx.BoneList, b.To_Bone) && b.To_Bone != ix)
						{
							Vector3 relative = pmx.BoneList[b.To_Bone].Position - b.Position;
							ax = relative;
						}
					}
					else
					{
						// Without ToBone the axis is the raw tail offset, e.g. To_Offset (0, -3,
						// 0) becomes Axis (0, -3, 0).
						ax = b.To_Offset;
					}
					b.Axis = ax;
					b.SetFlag(PmxBone.BoneFlags.FixAxis, true);
					
					count++;
				}
			}
			
			return count;
		}

		public static int[] GetSharedFaces(Pmx pmx, int[] faces)
		{
			// A model with no faces returns null rather than an empty array.
			if (pmx.FaceList.Count <= 0) return null;
			
			PMD_FaceCluster[] clusters = PMD_FaceCluster.CreateClusters(pmx);
			
			// Used as a set of cluster indexes that contain at least one selected triangle.
			Dictionary<int, int> sharedClsIndexTable = new Dictionary<int, int>(clusters.Length);
			
			for (int cli = 0; cli < clusters.Length; cli++)
			{
				PMD_FaceCluster c = clusters[cli];
				
				int last = -1;
				// Each cluster rescans the whole faces array, so the cost is clusters × faces.
				for (int fi = 0; fi < faces.Length; fi++)
				{
					// Rounding down to a multiple of 3 maps any of a triangle's three slots to its
					// first slot, e.g. 7 → 6; last skips only consecutive repeats of the same
					// triangle.
					int cur = faces[fi] / 3 * 3;
					if (cur != last)
					{
						if (c.FaceTable.ContainsKey(cur) && !sharedClsIndexTable.ContainsKey(cli))
						{
							sharedClsIndexTable.Add(cli, 0);
						}
						last = cur;
					}
				}
			}
			
			List<int> sharedFaces = new List<int>(pmx.FaceList.Count);
			
			int[] keys = sharedClsIndexTable.Keys.ToArray();
			for (int i = 0; i < keys.Length; i++)
			{
				PMD_FaceCluster c = clusters[keys[i]];
				// Each triangle of a matched cluster is expanded back into its three consecutive
				// slots, so the result lists every triangle sharing a cluster with the selection.
				foreach (var face in c.Faces)
				{
					sharedFaces.Add(face);
					sharedFaces.Add(face+1);
					sharedFaces.Add(face+2);
				}
			}
			
			return sharedFaces.ToArray();
		}

		public static string GetPathNameFromRoot(string path, string root)
		{
			// Unless the rooted path contains root, only the file name is returned.
			string name = Path.GetFileName(path);
			if (Path.IsPathRooted(path))
			{
				if (path.Contains(root))
				{
					// Every occurrence of root plus a backslash is removed, e.g. "C:\a\tex\b.png"
					// with root "C:\a" gives "tex\b.png".
					name = path.Replace(root+"\\", "");
				}
			}
			return name;
		}



		public static Process FindMMD()
		{
			
			Process[] aProcesses = Process.GetProcesses();
			// Returns the first process whose ProcessName equals the literal exactly, or null when
			// none is running.
			for (int i = 0; i < aProcesses.Length; i++)
			{
				string name = aProcesses[i].ProcessName;
				if (aProcesses[i].ProcessName == "MikuMikuDance")
				{
					return aProcesses[i];
				}
			}
			return null;
		}

		public static void DropFileToProcess(Process p, string path)
		{
			DropLib.FileDrop drop = new DropLib.FileDrop(0x00459afb);
			// MainWindowHandle is zero when the process has no main window; the handle is passed
			// narrowed to int.
			drop.Drop((int)p.MainWindowHandle, path);
		}

		public static void JoinMaterials(Pmx pmx, int[] mx)
		{
			// Fewer than two materials means there is nothing to join.
			if (mx.Length <= 1) return;
			
			List<int> joinList = new List<int>(mx);
			// Sorting makes the lowest index absorb the others; e.g. {5, 2, 7} becomes [2, 5, 7],
			// and the faces of 5 and 7 are appended to material 2 in that order.
			joinList.Sort();
			
			// The per-material face lists are filled by CreateMaterialFace before merging;
			// NormalizeFace and ClearMaterialFace follow, the same sequence as JoinSameMaterials
			// uses.
			pmx.CreateMaterialFace();
			
			PmxMaterial mat = pmx.MaterialList[joinList[0]];
			
			for (int i = 1; i < joinList.Count; i++)
			{
				PmxMaterial matj = pmx.MaterialList[joinList[i]];
				mat.FaceList.AddRange(matj.FaceList);
			}
			
			pmx.EditWithRefIndex((Pmx p) =>
			                     {
			                     	// Removing from the highest index down keeps the lower indexes
			                     	// still to be removed valid: 7 goes first, then 5.
			                     	for (int i = joinList.Count-1; i >= 1; i--)
			                     	{
			                     		p.MaterialList.RemoveAt(joinList[i]);
			                     	}
			                     },
			                     PmxObjectIndexManager.ObjectType.Material
			                    );
			pmx.NormalizeFace();
			
			pmx.ClearMaterialFace();
		}

		public static int JoinSameMaterials(Pmx pmx, float col)
		{
			pmx.CreateMaterialFace();
			int joinCount = 0;
			
			Func<Color3, Color3, float, bool> sameCol3 = (Color3 c0, Color3 c1, float d) =>
			{
				// Each channel must differ by strictly less than d, so a tolerance of 0 makes
				// every colour test fail and nothing merges.
				if (Math.Abs(c0.Red-c1.Red) < d && Math.Abs(c0.Green-c1.Green) < d && Math.Abs(c0.Blue-c1.Blue) < d)
				{
					return true;
				}
				return false;
			};
			
			Func<Color4, Color4, float, bool> sameCol4 = (Color4 c0, Color4 c1, float d) =>
			{
				if (Math.Abs(c0.Red-c1.Red) < d && Math.Abs(c0.Green-c1.Green) < d && Math.Abs(c0.Blue-c1.Blue) < d
				   && Math.Abs(c0.Alpha-c1.Alpha) < d)
				{
					return true;
				}
				return false;
			};
			
			pmx.EditWithRefIndex((Pmx p) =>
			                     {
			                     	// Only neighbouring materials are compared, from the end
			                     	// backwards; after material i merges into i-1 the scan goes on
			                     	// with i-1 against i-2, so a run of three matching materials
			                     	// collapses into one with 2 joins.
			                     	for (int i = p.MaterialList.Count-1; i > 0; i--)
			                     	{
			                     		PmxMaterial mat0 = p.MaterialList[i-1];
			                     		PmxMaterial mat1 = p.MaterialList[i];
			                     		// Colours are compared within the tolerance, while Power,
			                     		// SphereMode, EdgeSize and the texture, sphere and toon
			                     		// fields must match exactly.
			                     		if (
			                     			
			                     			sameCol3(mat0.Ambient, mat1.Ambient, col)
			                     			&& sameCol4(mat0.Diffuse, mat1.Diffuse, col) && sameCol3(mat0.Specular, mat1.Specular, col)
			                     			&& mat0.Power == mat1.Power
			                     			&& mat0.SphereMode == mat1.SphereMode
			                     			&& sameCol4(mat0.EdgeColor, mat1.EdgeColor, col) && mat0.EdgeSize == mat1.EdgeSize
			                     			&& mat0.Tex == mat1.Tex && mat0.Sphere == mat1.Sphere && mat0.Toon == mat1.Toon
			                     			
			                     		)
			                     		{
			                     			joinCount++;
			                     			mat0.FaceList.AddRange(mat1.FaceList);
			                     			p.MaterialList.RemoveAt(i);
			                     		}
			                     	}
			                     	
			                     },
			                     PmxObjectIndexManager.ObjectType.Material
			                    );
			pmx.NormalizeFace();
			pmx.ClearMaterialFace();
			
			// Returns the number of materials removed by merging.
			return joinCount;
		}

		public static Dictionary<PmxVertex, PmxVertex> AddMirrorVertex(Pmx pmx, int[] vx, bool morph = true)
		{
			// Maps each original vertex to its mirrored copy; a repeated index in vx makes Add
			// throw.
			Dictionary<PmxVertex, PmxVertex> mvTable = new Dictionary<PmxVertex, PmxVertex>(vx.Length);
			if (vx.Length <= 0) return mvTable;
			
			for (int i = 0; i < vx.Length; i++)
			{
				PmxVertex v = pmx.VertexList[vx[i]];
				PmxVertex m = v.Clone();
				// Position and normal X are negated, mirroring the copy across the YZ plane.
				m.Position.X = -m.Position.X;
				m.Normal.X = -m.Normal.X;
				mvTable.Add(v, m);
				// Copies are appended after existing vertices.
				pmx.VertexList.Add(m);
			}
			
			if (morph)
			{
				for (int mi = 0; mi < pmx.MorphList.Count; mi++)
				{
					PmxMorph morph0 = pmx.MorphList[mi];
					if (morph0.IsVertex)
					{
						List<PmxVertexMorph> mList = new List<PmxVertexMorph>();
						// The loop bound is read while new offsets wait in mList, so copies added
						// by AddRange are not scanned again.
						for (int oi = 0; oi < morph0.OffsetList.Count; oi++)
						{
							PmxVertexMorph om0 = morph0.OffsetList[oi] as PmxVertexMorph;
							if (mvTable.ContainsKey(om0.RefVertex))
							{
								PmxVertexMorph om = new PmxVertexMorph(om0);
								om.RefVertex = mvTable[om0.RefVertex];
								// Vertex offsets are mirrored like positions, e.g. offset (0.2,
								// 0.1, 0) becomes (-0.2, 0.1, 0).
								om.Offset.X = -om.Offset.X;
								mList.Add(om);
							}
						}
						morph0.OffsetList.AddRange(mList);
					}
					else if (morph0.IsUV)
					{
						List<PmxUVMorph> mList = new List<PmxUVMorph>();
						for (int oi = 0; oi < morph0.OffsetList.Count; oi++)
						{
							PmxUVMorph om0 = morph0.OffsetList[oi] as PmxUVMorph;
							if (mvTable.ContainsKey(om0.RefVertex))
							{
								// UV offsets are copied unchanged, because mirroring in X does not
								// move texture coordinates.
								PmxUVMorph om = new PmxUVMorph(om0);
								om.RefVertex = mvTable[om0.RefVertex];
								mList.Add(om);
							}
						}
						morph0.OffsetList.AddRange(mList);
					}
				}
			}
			
			return mvTable;
		}

		public static void AddMirrorFace(Pmx pmx, Dictionary<PmxVertex, PmxVertex> mvTable, PmxFace[] arr)
		{
			if (arr.Length < 0) return;
			// The given faces are used as a set for membership tests.
			Dictionary<PmxFace, int> ht = ArrayToTable(arr);
			
			for (int i = 0; i < pmx.MaterialList.Count; i++)
			{
				PmxMaterial mat = pmx.MaterialList[i];
				// Count is re-read each pass, but appended faces are new objects not in ht, so
				// they are never copied again.
				for (int j = 0; j < mat.FaceList.Count; j++)
				{
					if (ht.ContainsKey(mat.FaceList[j]))
					{
						PmxFace f0 = mat.FaceList[j];
						PmxFace f = new PmxFace();
						f.V0 = f0.V0;
						// Swapping V1 and V2 reverses the winding; mirroring already reverses
						// handedness, so this keeps the copy facing outward like the original.
						f.V1 = f0.V2;
						f.V2 = f0.V1;
						if (mvTable != null)
						{
							// Vertices with no mirror copy, e.g. ones on the centre line, stay
							// shared with the original face; a null table leaves only the reversed
							// copy on the same vertices.
							if (mvTable.ContainsKey(f.V0)) f.V0 = mvTable[f.V0];
							if (mvTable.ContainsKey(f.V1)) f.V1 = mvTable[f.V1];
							if (mvTable.ContainsKey(f.V2)) f.V2 = mvTable[f.V2];
						}
						// The copy joins the same material as its source face.
						mat.FaceList.Add(f);
					}
				}
			}
		}

		public static Dictionary<PmxBone, PmxBone> AddMirrorBone(Pmx pmx, int[] bx)
		{
			Dictionary<PmxBone, PmxBone> mbTable = new Dictionary<PmxBone, PmxBone>(bx.Length);
			if (bx.Length <= 0) return mbTable;
			
			List<PmxBone> cloneBoneList = new List<PmxBone>(bx.Length);
			for (int i = 0; i < bx.Length; i++)
			{
				PmxBone b = pmx.BoneList[bx[i]];
				// The first pass makes every copy and points its links at the originals' targets;
				// retargeting waits for the second pass so links between selected bones resolve
				// however bx is ordered.
				PmxBone m = b.Clone();
				m.Position.X = -m.Position.X;
				m.To_Offset.X = -m.To_Offset.X;
				m.Name = CreateMirrorName(m.Name);
				
				m.RefParent = b.RefParent;
				m.RefTo_Bone = b.RefTo_Bone;
				m.RefAppendParent = b.RefAppendParent;
				m.IK.RefTarget = b.IK.RefTarget;
				for (int j = 0; j < m.IK.LinkList.Count; j++)
				{
					m.IK.LinkList[j].RefBone = b.IK.LinkList[j].RefBone;
				}
				
				cloneBoneList.Add(m);
				mbTable.Add(b, m);
				pmx.BoneList.Add(m);
			}
			
			for (int i = 0; i < cloneBoneList.Count; i++)
			{
				PmxBone b = cloneBoneList[i];

				// リンク補正
				if (b.RefParent != null && mbTable.ContainsKey(b.RefParent))
				{
					b.RefParent = mbTable[b.RefParent];
				}
				// Tail and append links to bones that were not mirrored are cleared rather than
				// left on the original side.
				if (b.RefTo_Bone != null)
				{
					if (mbTable.ContainsKey(b.RefTo_Bone))
						b.RefTo_Bone = mbTable[b.RefTo_Bone];
					else
						b.RefTo_Bone = null;
				}
				if (b.RefAppendParent != null)
				{
					if (mbTable.ContainsKey(b.RefAppendParent))
						b.RefAppendParent = mbTable[b.RefAppendParent];
					else
						b.RefAppendParent = null;
				}
				if (b.IK != null)
				{
					if (b.IK.RefTarget != null && mbTable.ContainsKey(b.IK.RefTarget))
					{
						b.IK.RefTarget = mbTable[b.IK.RefTarget];
					}
					for (int j = 0; j < b.IK.LinkList.Count; j++)
					{
						PmxIK.IKLink link = b.IK.LinkList[j];
						if (link.RefBone != null && mbTable.ContainsKey(link.RefBone))
						{
							link.RefBone = mbTable[link.RefBone];
						}
						
						// Y and Z angle ranges are mirrored by negating and swapping the ends,
						// e.g. Y [-0.5, 1.2] becomes [-1.2, 0.5]; X is unchanged.
						if (link.IsLimit)
						{
							float hiy = link.Low.Y;
							float loy = link.High.Y;
							link.Low.Y = -loy;
							link.High.Y = -hiy;
							float hiz = link.Low.Z;
							float loz = link.High.Z;
							link.Low.Z = -loz;
							link.High.Z = -hiz;
						}
					}
				}
			}
			
			return mbTable;
		}

		public static Dictionary<PmxBody, PmxBody> AddMirrorBody(Pmx pmx, Dictionary<PmxBone, PmxBone> mbTable, int[] bx)
		{
			Dictionary<PmxBody, PmxBody> mbdTable = new Dictionary<PmxBody, PmxBody>(bx.Length);
			// Maps each original body to its copy; the table is what AddMirrorJoint takes.
			if (bx.Length <= 0) return mbdTable;
			
			for (int i = 0; i < bx.Length; i++)
			{
				PmxBody b = pmx.BodyList[bx[i]];
				PmxBody m = b.Clone();
				m.Position.X = -m.Position.X;
				// Reflecting across the YZ plane leaves rotation about X unchanged and reverses
				// rotation about Y and Z, hence only Y and Z are negated.
				m.Rotation.Y = -m.Rotation.Y;
				m.Rotation.Z = -m.Rotation.Z;
				
				m.Name = CreateMirrorName(m.Name);
				
				m.RefBone = b.RefBone;
				// The copy follows the mirrored bone when AddMirrorBone made one, and otherwise
				// stays on the original bone.
				if (mbTable != null && m.RefBone != null && mbTable.ContainsKey(m.RefBone))
				{
					m.RefBone = mbTable[m.RefBone];
				}
				
				mbdTable.Add(b, m);
				pmx.BodyList.Add(m);
			}
			
			return mbdTable;
		}

		public static void AddMirrorJoint(Pmx pmx, Dictionary<PmxBody, PmxBody> mbTable, int[] jx)
		{
			Dictionary<PmxJoint, PmxJoint> mjTable = new Dictionary<PmxJoint, PmxJoint>(jx.Length);
			if (jx.Length <= 0) return;
			
			for (int i = 0; i < jx.Length; i++)
			{
				PmxJoint j = pmx.JointList[jx[i]];
				PmxJoint m = j.Clone();
				m.Name = CreateMirrorName(m.Name);
				
				m.Position.X = -m.Position.X;
				m.Rotation.Y = -m.Rotation.Y;
				m.Rotation.Z = -m.Rotation.Z;
				
				// The X move range is negated and its ends swapped, e.g. [-1, 3] becomes [-3, 1].
				float hix = m.Limit_MoveLow.X;
				float lox = m.Limit_MoveHigh.X;
				m.Limit_MoveLow.X = -lox;
				m.Limit_MoveHigh.X = -hix;
				
				// Y and Z angle ranges are likewise negated and swapped: each new Low is minus the
				// old High and each new High is minus the old Low, e.g. Y [-0.2, 0.6] becomes
				// [-0.6, 0.2].
				float loy = m.Limit_AngleLow.Y;
				float hiy = m.Limit_AngleLow.Z;
				float loz = m.Limit_AngleHigh.Y;
				float hiz = m.Limit_AngleHigh.Z;
				m.Limit_AngleLow.Y = -loz;
				m.Limit_AngleLow.Z = -hiz;
				m.Limit_AngleHigh.Y = -loy;
				m.Limit_AngleHigh.Z = -hiy;
				
				m.RefBodyA = j.RefBodyA;
				m.RefBodyB = j.RefBodyB;
				// Bodies without a mirror copy keep the joint attached to the original body.
				if (mbTable != null)
				{
					if (m.RefBodyA != null && mbTable.ContainsKey(m.RefBodyA))
					{
						m.RefBodyA = mbTable[m.RefBodyA];
					}
					if (m.RefBodyB != null && mbTable.ContainsKey(m.RefBodyB))
					{
						m.RefBodyB = mbTable[m.RefBodyB];
					}
				}
				
				pmx.JointList.Add(m);
			}
			
		}

		public static void ListDrawItem_ColBox(string txt, DrawItemEventArgs e, Color col)
		{
			// Defaults draw a swatch one pixel smaller than the row height, with no border and no
			// offsets.
			ListDrawItem_ColBox(txt, e, col, false, 0, 1, 0);
		}

		public static void ListDrawItem_ColBox(string txt, DrawItemEventArgs e, Color col, bool edge, int offsetL, int offsetR, int offsetU)
		{
			e.DrawBackground();
			Brush tb = new SolidBrush(e.ForeColor);
			// The swatch is a square whose side is the row height minus offsetR, e.g. height 16
			// with offsetR 1 gives 15, and the text then starts at X + 16.
			int wx = e.Bounds.Height-offsetR;
			Brush selBrush = new SolidBrush(col);
			e.Graphics.FillRectangle(selBrush, e.Bounds.X+offsetL, e.Bounds.Y+offsetU, wx, e.Bounds.Height-offsetR);
			if (edge) e.Graphics.DrawRectangle(Pens.Gray, e.Bounds.X+offsetL, e.Bounds.Y+offsetU, wx, e.Bounds.Height-offsetR);
			Rectangle r = e.Bounds;
			r.X += offsetL + wx + offsetR;
			r.Y += offsetU;
			e.Graphics.DrawString(txt, e.Font, tb, r);
			// Brushes made here are disposed after drawing; Pens.Gray is a shared system pen and
			// is not disposed.
			tb.Dispose();
			selBrush.Dispose();
		}


		public static void ListDrawItem_ColBox(string txt, DrawItemEventArgs e, Color col1, Color col2)
		{
			e.DrawBackground();
			Brush tb = new SolidBrush(e.ForeColor);
			// Two swatches each two thirds of the row height, with integer division: height 16
			// gives wx 10, the second swatch at X + 11 and the text at X + 22.
			int wx = (e.Bounds.Height-1)*2/3;
			Brush selBrush = new SolidBrush(col1);
			e.Graphics.FillRectangle(selBrush, e.Bounds.X, e.Bounds.Y, wx, e.Bounds.Height-1);
			Brush selBrush2 = new SolidBrush(col2);
			e.Graphics.FillRectangle(selBrush2, e.Bounds.X+wx+1, e.Bounds.Y, wx, e.Bounds.Height-1);
			Rectangle r = e.Bounds;
			r.X += (wx+1)*2;
			e.Graphics.DrawString(txt, e.Font, tb, r);
			tb.Dispose();
			selBrush.Dispose();
			selBrush2.Dispose();
		}

		// 近似頂点を高速で探す
		public class FindNearVertex
		{
			/// <summary>
			/// Holds the given list reference; the three sort lists capture Vector3 values when
			/// built, so InitilaizeSortList must run again after the positions change.
			/// </summary>
			public List<Vector3> m_posList;
			public List<FindPositionData> m_sortX;
			public List<FindPositionData> m_sortY;
			public List<FindPositionData> m_sortZ;
			
			public List<Vector3> PositionList
			{
				get { return m_posList; }
			}
			
			public FindNearVertex(List<Vector3> posList)
			{
				m_posList = posList;
				InitilaizeSortList();
			}
			
			public void InitilaizeSortList()
			{
				// With a null list the sort lists stay null.
				if (m_posList == null) return;
				int cnt = m_posList.Count;
				m_sortX = new List<FindPositionData>(cnt);
				m_sortY = new List<FindPositionData>(cnt);
				m_sortZ = new List<FindPositionData>(cnt);
				for (int i = 0; i < cnt; i++)
				{
					// Each axis list gets its own FindPositionData objects for the same point
					// index.
					FindPositionData dx = new FindPositionData(i, m_posList[i]);
					m_sortX.Add(dx);
					
					FindPositionData dy = new FindPositionData(i, m_posList[i]);
					m_sortY.Add(dy);
					
					FindPositionData dz = new FindPositionData(i, m_posList[i]);
					m_sortZ.Add(dz);
				}
				m_sortX.Sort(FindPositionData.SortProc_X);
				m_sortY.Sort(FindPositionData.SortProc_Y);
				m_sortZ.Sort(FindPositionData.SortProc_Z);
			}
			
			public int GetNearIndex(Vector3 p)
			{
				// Uses a search half-width of 1.
				return GetNearIndex(p, 1f);
			}
			
			public int GetNearIndex(Vector3 p, float range)
			{
				// Returns -1 when no point lies within range on all three axes, since the sentinel
				// is then the only entry.
				return GetNearIndexList(p, range)[0].Index;
			}
			
			public List<FindPositionData> GetNearIndexList(Vector3 p, float range)
			{
				List<FindPositionData> ret = new List<FindPositionData>();
				// Sentinel with Index -1, returned whenever nothing is found.
				ret.Add(new FindPositionData(-1, new Vector3()));
				
				Vector3 pxl = p; pxl.X -= range;
				Vector3 pxh = p; pxh.X += range;
				Vector3 pyl = p; pyl.Y -= range;
				Vector3 pyh = p; pyh.Y += range;
				Vector3 pzl = p; pzl.Z -= range;
				Vector3 pzh = p; pzh.Z += range;
				
				int ixl, ixh, iyl, iyh, izl, izh;
				GetRangeIndex(new FindPositionData(-1, pxl), new FindPositionData(-1, pxh), m_sortX, new FindPositionData.CompareX(), out ixl, out ixh);
				GetRangeIndex(new FindPositionData(-1, pyl), new FindPositionData(-1, pyh), m_sortY, new FindPositionData.CompareY(), out iyl, out iyh);
				GetRangeIndex(new FindPositionData(-1, pzl), new FindPositionData(-1, pzh), m_sortZ, new FindPositionData.CompareZ(), out izl, out izh);
				
				// Bounds that arrive reversed mean no item lies in that axis's range, so no point
				// lies inside the cube.
				if (ixl > ixh) return ret;
				if (iyl > iyh) return ret;
				if (izl > izh) return ret;
				
				if (ixl < 0 || ixh < 0 || ixh >= m_sortX.Count) return ret;
				if (iyl < 0 || iyh < 0 || iyh >= m_sortY.Count) return ret;
				if (izl < 0 || izh < 0 || izh >= m_sortZ.Count) return ret;
				
				// Candidates are intersected axis by axis: indexes in the X range, filtered by the
				// Y range, then by the Z range.
				Dictionary<int, int> htx = new Dictionary<int, int>(ixh-ixl+1);
				Dictionary<int, int> hty = new Dictionary<int, int>(iyh-iyl+1);
				List<FindPositionData> findIndexList = new List<FindPositionData>();
				
				for (int i = ixl; i <= ixh; i++)
				{
					htx.Add(m_sortX[i].Index, i);
				}
				for (int i = iyl; i <= iyh; i++)
				{
					int index = m_sortY[i].Index;
					if (htx.ContainsKey(index))
					{
						hty.Add(index, i);
					}
				}
				for (int i = izl; i <= izh; i++)
				{
					int index = m_sortZ[i].Index;
					if (hty.ContainsKey(index))
					{
						findIndexList.Add(m_sortZ[i]);
					}
				}
				
				// Points in the cube's corners count as well, up to range × √3 away.
				int count = findIndexList.Count;
				if (count <= 0) return ret;
				
				List<FindPositionData> distList = new List<FindPositionData>(count);
				for (int i = 0; i < count; i++)
				{
					FindPositionData d = findIndexList[i];
					float dx = d.Position.X - p.X;
					float dy = d.Position.Y - p.Y;
					float dz = d.Position.Z - p.Z;
					float dist = dx*dx + dy*dy + dz*dz;
					// Position.X holds the squared distance, not a coordinate, so sorting by X
					// puts the nearest point first.
					FindPositionData sd = new FindPositionData(d.Index, new Vector3(dist, 0f, 0f));
					distList.Add(sd);
				}
				distList.Sort(FindPositionData.SortProc_X);
				return distList;
			}
			
			public void GetRangeIndex(FindPositionData dl, FindPositionData dh, List<FindPositionData> sortedList, IComparer<FindPositionData> cp, out int ix_l, out int ix_h)
			{
				// BinarySearch returns the complement of the insertion point on a miss; e.g.
				// sorted X [0, 2, 5, 9] with range [1, 6] gives ix_l 1 and ix_h 3 − 1 = 2, i.e.
				// values 2 and 5.
				ix_l = sortedList.BinarySearch(dl, cp);
				if (ix_l < 0) ix_l = ~ix_l;
				ix_h = sortedList.BinarySearch(dh, cp);
				if (ix_h < 0) ix_h = ~ix_h;
				// A range holding no values ends with ix_h below ix_l, e.g. [6, 8] over the list
				// above gives 3 and 2.
				ix_h--;
			}
			
			public class FindPositionData : ICloneable
			{
				public int Index;
				public Vector3 Position;
				
				public FindPositionData() { }
				
				public FindPositionData(int index, Vector3 p)
				{
					Index = index;
					Position = p;
				}
				
				public static int SortProc_X(FindPositionData x, FindPositionData y)
				{
					// Orders by the sign of the difference only; equal coordinates compare as 0.
					float d = x.Position.X - y.Position.X;
					if (d != 0f)
					{
						return d > 0f ? 1 : -1;
					}
					return 0;
				}
				public static int SortProc_Y(FindPositionData x, FindPositionData y)
				{
					float d = x.Position.Y - y.Position.Y;
					if (d != 0f)
					{
						return d > 0f ? 1 : -1;
					}
					return 0;
				}
				public static int SortProc_Z(FindPositionData x, FindPositionData y)
				{
					float d = x.Position.Z - y.Position.Z;
					if (d != 0f)
					{
						return d > 0f ? 1 : -1;
					}
					return 0;
				}
				
				public object Clone()
				{
					return new FindPositionData(Index, Position);
				}
				
				public class CompareX : IComparer<FindPositionData>
				{
					public int Compare(FindPositionData x, FindPositionData y)
					{
						return FindPositionData.SortProc_X(x, y);
					}
				}
				
				public class CompareY : IComparer<FindPositionData>
				{
					public int Compare(FindPositionData x, FindPositionData y)
					{
						return FindPositionData.SortProc_Y(x, y);
					}
				}
				
				public class CompareZ : IComparer<FindPositionData>
				{
					public int Compare(FindPositionData x, FindPositionData y)
					{
						return FindPositionData.SortProc_Z(x, y);
					}
				}
				
				
			}
		}

		public partial class PmxEdgeInfo
		{
			/// <summary>
			/// One edge, from Vertex0 to Vertex1, of a face in a material.
			/// </summary>
			public PmxFace Face;
			public PmxVertex Vertex0;
			public PmxVertex Vertex1;
			public PmxMaterial Material;
			
			/// <summary>
			/// ShareParent links this record to another one whose cross vertex it can use in place
			/// of its own.
			/// </summary>
			public PmxEdgeInfo ShareParent;
			public PmxVertex CrossVertex;
			public float CrossRate;
			
			public bool IsCrossEdge
			{
				get
				{
					// True when this edge or its ShareParent has a cross vertex; only one
					// ShareParent level is followed.
					if (CrossVertex == null)
					{
						if (ShareParent != null)
						{
							return ShareParent.CrossVertex != null;
						}
						return false;
					}
					return true;
				}
			}
			
			public PmxVertex TrueCrossVertex
			{
				get
				{
					// Prefers this edge's own cross vertex, then the ShareParent's, and returns
					// null when neither is set.
					if (CrossVertex != null) return CrossVertex;
					if (ShareParent != null)
					{
						if (ShareParent.CrossVertex != null) return ShareParent.CrossVertex;
					}
					return null;
				}
			}
			
			public PmxEdgeInfo() { }
			
			public PmxEdgeInfo(PmxFace face, PmxVertex v0, PmxVertex v1, PmxMaterial material)
			{
				Face = face;
				Vertex0 = v0;
				Vertex1 = v1;
				Material = material;
			}
		}
	}
}
