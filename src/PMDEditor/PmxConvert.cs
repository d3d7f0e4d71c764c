/*
 * Converts model data both ways between PMD objects (MMD_Pmd) and PMX objects (Pmx). PmdToPmx and
 * PmxToPmd create a new target and hand it to UpdatePmx or UpdatePmd, which clear the target and
 * then convert header, vertices, faces, materials, bones, morphs, display frames, bodies and
 * joints in that order, using one helper per element. PMD to PMX bones are built in stages:
 * BoneToPmx sets flags from the PMD bone kind, then NormalizeTwist, NormalizeIK and
 * NormalizeBoneOrder refine the list using the PMD bone and IK lists. PMX to PMD collects IK data
 * while building bones, then re-marks target and link bones, and keeps only vertex morphs, using a
 * morph-to-new-index table to remap expression frame entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX;

namespace PMDEditor
{
	public static class PmxConvert
	{
		#region 変換(PMD->PMX)

		/// <summary>
		/// Creates an empty Pmx and fills it through UpdatePmx.
		/// </summary>
		public static Pmx PmdToPmx( MMD_Pmd pmd )
		{
			Pmx data = new Pmx();
			UpdatePmx( data, pmd );
			return data;
		}

		public static void UpdatePmx( Pmx pmx, MMD_Pmd pmd )
		{
			// The target is cleared first, so its previous content is replaced, not merged with
			// the PMD data.
			pmx.Clear();

			pmx.ModelInfo.ModelName = pmd.Header.ModelName;
			pmx.ModelInfo.ModelNameE = pmd.Header.ModelNameE;
			pmx.ModelInfo.Comment = pmd.Header.Comment;
			pmx.ModelInfo.CommentE = pmd.Header.CommentE;

			// Vertex
			pmx.VertexList.Capacity = pmd.VertexList.Count;
			// Vertices are converted one-to-one in the same order, which keeps the face indices
			// copied below pointing at the right vertices.
			for( int i = 0; i < pmd.VertexList.Count; i++ )
				pmx.VertexList.Add( VertexToPmx( pmd.VertexList[i] ) );

			// Face
			pmx.FaceList.Capacity = pmd.FaceList.Count;
			// Faces hold vertex indices and are copied unchanged; this relies on the vertex order
			// kept above.
			pmx.FaceList.AddRange( pmd.FaceList );

			// Material
			pmx.MaterialList.Capacity = pmd.MaterialList.Count;
			// The toon name table is passed so each material's toon number can be resolved to a
			// file name.
			for( int i = 0; i < pmd.MaterialList.Count; i++ )
				pmx.MaterialList.Add( MaterialToPmx( pmd.MaterialList[i], pmd.ToonNames ) );

			// Bone
			pmx.BoneList.Capacity = pmd.BoneList.Count;
			// Bones are converted one-to-one, so PMX bone i matches PMD bone i; the normalize
			// steps below depend on that index match.
			for( int i = 0; i < pmd.BoneList.Count; i++ )
				pmx.BoneList.Add( BoneToPmx( pmd.BoneList, i ) );

			// Runs only after every bone exists, because a twist bone's axis is read from the
			// position of its To bone.
			NormalizeTwist( pmx.BoneList, pmd.BoneList );

			List<PmxBone> addBoneList = new List<PmxBone>();
			// Extra bones for PMD bones that own more than one IK entry go into a separate list
			// and are appended afterwards, so indices stay aligned with the PMD bones while
			// NormalizeIK scans them.
			NormalizeIK( pmx.BoneList, pmd.BoneList, pmd.IKList, addBoneList );
			if( addBoneList.Count > 0 )
				pmx.BoneList.AddRange( addBoneList );

			// Level propagation runs after the appended IK bones exist, so they are included.
			NormalizeBoneOrder( pmx.BoneList );

			// Morph
			pmx.MorphList.Capacity = pmd.SkinList.Count;
			for( int i = 0; i < pmd.SkinList.Count; i++ )
				pmx.MorphList.Add( MorphToPmx( pmd.SkinList[i] ) );

			// NodeList
			PmxNode expNode = FrameExpressionToPmx( pmd.FrameWindow.ExpressionList );

			// Only the elements are copied; the model keeps its own ExpNode object.
			pmx.ExpNode.ElementList.Capacity = expNode.ElementList.Count;
			pmx.ExpNode.ElementList.AddRange( expNode.ElementList );

			for( int i = 0; i < pmd.FrameWindow.NodeList.Count; i++ )
				pmx.NodeList.Add( FrameNodeToPmx( pmd.FrameWindow.NodeList[i] ) );

			// Body
			pmx.BodyList.Capacity = pmd.BodyList.Count;
			for( int i = 0; i < pmd.BodyList.Count; i++ )
				pmx.BodyList.Add( BodyToPmx( pmd.BodyList[i] ) );

			// Joint
			pmx.JointList.Capacity = pmd.JointList.Count;
			for( int i = 0; i < pmd.JointList.Count; i++ )
				pmx.JointList.Add( JointToPmx( pmd.JointList[i] ) );
		}

		/// <summary>
		/// PMD stores one weight as a percentage for the first bone; the second bone gets the rest.
		/// Example: Weight 70 gives 0.7 for Bone[0] and 0.3 for Bone[1].
		/// </summary>
		public static PmxVertex VertexToPmx( PMD_Vertex vd )
		{
			PmxVertex rt = new PmxVertex();

			rt.Position = vd.Position;
			rt.Normal = vd.Normal;
			rt.UV = vd.UV;

			rt.Weight[0].Bone = vd.Bone[0];
			rt.Weight[1].Bone = vd.Bone[1];
			rt.Weight[0].Value = vd.Weight * 0.01f;
			rt.Weight[1].Value = 1.0f - rt.Weight[0].Value;
			rt.Deform = PmxVertex.DeformType.BDEF2;
			rt.UpdateDeformType();
			rt.NormalizeWeightOrder_BDEF2();

			// NonEdgeFlag true maps to edge scale 0, otherwise 1; VertexToPmd maps only an exact 0
			// back to the flag.
			rt.EdgeScale = vd.NonEdgeFlag ? 0 : 1;

			return rt;
		}

		public static PmxMaterial MaterialToPmx( 
			PMD_Material md, 
			PMD_ToonName[] toon
		)
		{
			PmxMaterial rt = new PmxMaterial();

			rt.Name = md.Name;

			rt.Diffuse = md.Diffuse;
			rt.Ambient = md.Ambient;
			rt.Specular = md.Specular;
			rt.Power = md.Shininess;

			// PMD has a single edge flag, so Edge and Shadow both take it; MaterialToPmd sets Edge
			// again if either is on.
			rt.SetFlag( PmxMaterial.MaterialFlags.Edge, md.Edge );
			rt.SetFlag( PmxMaterial.MaterialFlags.Shadow, md.Edge );
			// A diffuse alpha of exactly 0.98 turns both self-shadow flags off; any other alpha
			// turns them on. MaterialToPmd reverses this by forcing 0.98 when either flag is off.
			rt.SetFlag( PmxMaterial.MaterialFlags.SelfShadow, rt.Diffuse.Alpha != 0.98f );
			rt.SetFlag( PmxMaterial.MaterialFlags.SelfShadowMap, rt.Diffuse.Alpha != 0.98f );
			// Alpha below 1 turns on double-sided drawing; MaterialToPmd keeps this by capping
			// alpha at 0.99 when DrawBoth is set.
			rt.SetFlag( PmxMaterial.MaterialFlags.DrawBoth, rt.Diffuse.Alpha < 1.0f );

			rt.Tex = md.TextureFileName;
			rt.Sphere = md.SphereFileName;
			// An empty sphere name means no sphere; otherwise PMD Add stays Add and every other
			// PMD mode becomes Mul.
			if( String.IsNullOrEmpty( rt.Sphere ) )
				rt.SphereMode = PmxMaterial.SphereModeType.None;
			else
				rt.SphereMode = (md.SphereMode == PMD_Material.SphereModeType.Add) ? PmxMaterial.SphereModeType.Add : PmxMaterial.SphereModeType.Mul;

			// A toon number outside the table, negative included, leaves Toon at the value of a
			// new material.
			if( 0 <= md.ToonNo && md.ToonNo < toon.Length )
				rt.Toon = toon[md.ToonNo].Name;

			rt.FaceCount = (int)md.FaceVertexCount;

			return rt;
		}

		/// <summary>
		/// Takes the whole list and an index because BoneToPmx reads only that element but callers
		/// address bones by index.
		/// </summary>
		public static PmxBone BoneToPmx(
			List<PMD_Bone> boneList,
			int index
			)
		{
			PMD_Bone bd = boneList[index];
			PmxBone bx = new PmxBone();

			bx.Name = bd.Name;
			bx.NameE = bd.NameE;

			bx.Position = bd.Position;
			bx.Parent = bd.Parent;

			bx.SetFlag( PmxBone.BoneFlags.ToBone, true );
			// A PMD To of 0 or below means no tail bone and becomes -1. Example: To 0 gives
			// To_Bone -1, so bone 0 cannot be a tail here.
			bx.To_Bone = (bd.To <= 0) ? -1 : bd.To;

			// To and IKNum are passed along because some kinds reuse them as append parent and
			// ratio.
			SetPmxBoneFromKind(
				bx,
				bd.Kind,
				bd.To,
				bd.IKNum
				);

			return bx;
		}

		/// <summary>
		/// For twist bones, replaces the tail with a fixed axis pointing from the bone to its PMD
		/// To bone; only indices present in both lists are visited.
		/// </summary>
		public static void NormalizeTwist(
			List<PmxBone> bxList,
			List<PMD_Bone> boneList
		)
		{
			int count = Math.Min( bxList.Count, boneList.Count );
			for( int i = 0; i < count; i++ )
			{
				PmxBone bx = bxList[i];
				PMD_Bone bd = boneList[i];

				// 捩りボーン
				if( (bd.Kind == PMD_Bone.KindType.Twist) && (boneList.Count > 0) )
				{
					// A To index outside the bone list falls back to bone 0.
					int to = bd.To;
					if( to < 0 || boneList.Count <= to )
						to = 0;

					bx.Axis = boneList[to].Position - bx.Position;
					bx.Axis.Normalize();
					// The tail flag is cleared because the twist direction is now held in Axis.
					bx.SetFlag( PmxBone.BoneFlags.ToBone, false );
				}
			}
		}

		/// <summary>
		/// Fills IK data for bones flagged as IK; a bone referenced by several PMD IK entries gets
		/// its first entry itself and one added copy per further entry.
		/// </summary>
		public static void NormalizeIK(
			List<PmxBone> bxList,
			List<PMD_Bone> boneList,
			List<PMD_IK> ikList,
			List<PmxBone> addBoneList
		)
		{
			int count = Math.Min( bxList.Count, boneList.Count );
			for( int i = 0; i < count; i++ )
			{
				PmxBone bx = bxList[i];

				// IK
				if( bx.GetFlag( PmxBone.BoneFlags.IK ) )
				{
					int ikCount = 0;
					// Scans every PMD IK entry for those whose IK bone is bone i.
					for( int j = 0; j < ikList.Count; j++ )
					{
						PMD_IK ik = ikList[j];

						if( ik.IK == i )
						{
							PmxBone bxTmp = null;

							// 先頭はそのままの値で登録
							if( ikCount == 0 )
							{
								bxTmp = bx;
								ikCount++;
							}
							// 2番目以降はコピー
							else
							{
								// The copy is named with a trailing plus, parented to bone i,
								// hidden, without tail or offset, and its copied link list is
								// emptied before this entry's links are added. After the append in
								// UpdatePmx its index is the original bone count plus its position
								// in addBoneList.
								addBoneList.Add( new PmxBone( bx, false ) );
								bxTmp = addBoneList[addBoneList.Count - 1];
								bxTmp.Name += "+";
								bxTmp.Parent = i;
								bxTmp.SetFlag( PmxBone.BoneFlags.Visible, false );
								bxTmp.SetFlag( PmxBone.BoneFlags.ToBone, false );
								bxTmp.To_Offset = Vector3.Zero;
								bxTmp.IK.LinkList.Clear();
								ikCount++;
							}

							bxTmp.IK.Target = ik.Target;
							bxTmp.IK.LoopCount = ik.LoopCount;
							// PMD stores the per-step limit as a quarter of the PMX angle;
							// BoneToPmd multiplies by 0.25 to reverse it. Example: LimitOnce 0.5
							// gives Angle 2.0.
							bxTmp.IK.Angle = ik.LimitOnce * 4.0f;	// PMD->PMXで角度を補正するのはここだけ

							// Link
							bxTmp.IK.LinkList.Capacity = ik.LinkList.Count;
							for( int k = 0; k < ik.LinkList.Count; k++ )
							{
								// Link indices outside the PMX bone list are dropped.
								if( PmdProc.IsInRange( bxList, ik.LinkList[k] ) )
								{
									PmxIK.IKLink link = new PmxIK.IKLink();
									link.Bone = ik.LinkList[k];

									// LimitAngle
									if( PmdProc.IsInRange( boneList, link.Bone ) )
									{
										string name = boneList[link.Bone].Name;
										SetPmxIKAngleFromName( link, name );
									}

									bxTmp.IK.LinkList.Add( link );
								}
							}
						}
					}
				}
			}//for
		}

		/// <summary>
		/// Sets the link's angle limit from the name table when the name is listed; otherwise the
		/// link is left unchanged.
		/// </summary>
		public static void SetPmxIKAngleFromName( PmxIK.IKLink link, string name )
		{
			if( !String.IsNullOrEmpty( name ) )
			{
				if( PmxIKAngleLimit.AngleTable.ContainsKey( name ) )
				{
					PmxIKAngleLimit.LimitAngle angle = PmxIKAngleLimit.AngleTable[name];

					link.IsLimit = true;
					link.Low = angle.Low;
					link.High = angle.High;
				}
			}
		}

		public static void SetPmxBoneFromKind(
			PmxBone bone,
			PMD_Bone.KindType kind,
			int to,
			int ikNum
			)
		{
			// Every kind starts from rotation, visible and enabled on, and translation, IK, append
			// rotation and fixed axis off; the ToBone flag is not touched here.
			bone.SetFlag(
				PmxBone.BoneFlags.Rotation |
				PmxBone.BoneFlags.Visible |
				PmxBone.BoneFlags.Enable
				, true
				);
			bone.SetFlag(
				PmxBone.BoneFlags.Translation |
				PmxBone.BoneFlags.IK |
				PmxBone.BoneFlags.AppendRotation |
				PmxBone.BoneFlags.FixAxis
				, false
				);

			switch( kind )
			{
				case PMD_Bone.KindType.Rotate:
				// Kinds without a case, such as IKLink, keep the base flags above.
				default:
					break;

				case PMD_Bone.KindType.RotateMove:
					bone.SetFlag( PmxBone.BoneFlags.Translation, true );
					break;

				case PMD_Bone.KindType.IK:
					bone.SetFlag( PmxBone.BoneFlags.Translation, true );
					bone.SetFlag( PmxBone.BoneFlags.IK, true );
					// IK bones get level 1 and rotation-effect bones level 2; NormalizeBoneOrder
					// later raises children to at least their parent's level.
					bone.Level = 1;
					break;

				case PMD_Bone.KindType.RotateEffect:
					bone.SetFlag( PmxBone.BoneFlags.AppendRotation, true );
					// For this kind the PMD IKNum field holds the append parent, applied with a
					// full ratio of 1.
					bone.AppendParent = ikNum;
					bone.AppendRatio = 1.0f;
					bone.Level = 2;
					break;

				case PMD_Bone.KindType.IKTo:
					bone.SetFlag( PmxBone.BoneFlags.Visible, false );
					break;

				case PMD_Bone.KindType.Unvisible:
					bone.SetFlag( PmxBone.BoneFlags.Visible, false );
					break;

				case PMD_Bone.KindType.Twist:
					bone.SetFlag( PmxBone.BoneFlags.FixAxis, true );
					break;

				case PMD_Bone.KindType.RotateRatio:
					bone.SetFlag( PmxBone.BoneFlags.AppendRotation, true );
					bone.SetFlag( PmxBone.BoneFlags.ToBone, false );
					bone.SetFlag( PmxBone.BoneFlags.Visible, false );
					// For this kind To holds the append parent and IKNum a percentage ratio.
					// Example: IKNum 50 gives AppendRatio 0.5. GetPmdBonePara and BoneToPmd encode
					// it back the same way.
					bone.AppendParent = to;
					bone.AppendRatio = ikNum * 0.01f;
					break;
			}
		}

		/// <summary>
		/// Raises each bone's Level to at least its parent's in one forward pass. Example: a
		/// level-2 parent at index 3 lifts its level-0 child at index 5 to 2. A parent placed after
		/// its child is read before its own update, so deeper chains in that order may not
		/// propagate fully.
		/// </summary>
		public static void NormalizeBoneOrder( List<PmxBone> boneList )
		{
			for( int i = 0; i < boneList.Count; i++ )
			{
				PmxBone bxThis = boneList[i];

				if( PmdProc.IsInRange( boneList, bxThis.Parent ) )
				{
					PmxBone bxParent = boneList[bxThis.Parent];
					if( bxParent.Level > bxThis.Level )
						bxThis.Level = bxParent.Level;
				}
			}
		}

		/// <summary>
		/// Each PMD skin becomes a vertex morph; the skin category becomes the panel and each
		/// vertex index and offset pair is copied.
		/// </summary>
		public static PmxMorph MorphToPmx( PMD_Skin md )
		{
			PmxMorph mx = new PmxMorph();

			mx.Name = md.Name;
			mx.NameE = md.NameE;
			mx.Panel = md.Category;

			mx.Kind = PmxMorph.OffsetKind.Vertex;
			mx.OffsetList.Capacity = md.VertexList.Count;
			for( int i = 0; i < md.VertexList.Count; i++ )
			{
				PmxVertexMorph morph = new PmxVertexMorph();
				morph.Index = md.VertexList[i].Index;
				morph.Offset = md.VertexList[i].Offset;
				mx.OffsetList.Add( morph );
			}

			return mx;
		}

		public static PmxNode FrameExpressionToPmx( List<int> expList )
		{
			PmxNode node = new PmxNode();

			// Marked as the system node; UpdatePmd skips system nodes when it rebuilds the PMD
			// frame list.
			node.SystemNode = true;
			node.ElementList.Capacity = expList.Count;
			for( int i = 0; i < expList.Count; i++ )
			{
				PmxNode.NodeElement element = new PmxNode.NodeElement();

				element.ElementType = PmxNode.ElementType.Morph;
				element.Index = expList[i];

				node.ElementList.Add( element );
			}

			return node;
		}

		/// <summary>
		/// A PMD display frame holds only bone indices, so every element is a bone element.
		/// </summary>
		public static PmxNode FrameNodeToPmx( PMD_FrameWindow.FrameNode nd )
		{
			PmxNode node = new PmxNode();

			node.Name = nd.Name;
			node.NameE = nd.NameE;
			node.SystemNode = false;

			node.ElementList.Capacity = nd.BoneList.Count;
			for( int i = 0; i < nd.BoneList.Count; i++ )
			{
				PmxNode.NodeElement element = new PmxNode.NodeElement();

				element.ElementType = PmxNode.ElementType.Bone;
				element.Index = nd.BoneList[i];

				node.ElementList.Add( element );
			}

			return node;
		}

		public static PmxBody BodyToPmx( PMD_Body bd )
		{
			PmxBody body = new PmxBody();

			body.Name = bd.Name;
			body.Bone = bd.Bone;
			body.Group = bd.Group;
			// Pass groups are copied up to the shorter array length.
			int count = Math.Min( bd.PassGroup.Length, body.PassGroup.Length );
			for( int i = 0; i < count; i++ )
				body.PassGroup[i] = bd.PassGroup[i];
			// Enums are converted by numeric value.
			body.BoxType = (PmxBody.BoxKind)bd.BoxType;
			body.BoxSize = bd.BoxSize;
			body.Position = bd.Position;
			body.Rotation = bd.Rotation;
			body.Mass = bd.Mass;
			body.PositionDamping = bd.PositionDamping;
			body.RotationDamping = bd.RotationDamping;
			body.Restitution = bd.Restitution;
			body.Friction = bd.Friction;
			body.Mode = (PmxBody.ModeType)bd.Mode;

			return body;
		}

		public static PmxJoint JointToPmx( PMD_Joint jd )
		{
			PmxJoint j = new PmxJoint();

			j.Name = jd.Name;
			j.BodyA = jd.BodyA;
			j.BodyB = jd.BodyB;
			j.Position = jd.Position;
			j.Rotation = jd.Rotation;
			j.Limit_MoveLow = jd.Limit_MoveLow;
			j.Limit_MoveHigh = jd.Limit_MoveHigh;
			j.Limit_AngleLow = jd.Limit_AngleLow;
			j.Limit_AngleHigh = jd.Limit_AngleHigh;
			j.SpConst_Move = jd.SpConst_Move;
			j.SpConst_Rotate = jd.SpConst_Rotate;

			return j;
		}
	#endregion

		#region 変換(PMX->PMD)

		public static MMD_Pmd PmxToPmd( Pmx pmx )
		{
			MMD_Pmd mmd = new MMD_Pmd();
			UpdatePmd( mmd, pmx );
			return mmd;
		}

		/// <summary>
		/// Clears the PMD target, then rebuilds it from the PMX model; MaterialToPmd depends on the
		/// toon information built first.
		/// </summary>
		public static void UpdatePmd( MMD_Pmd pmd, Pmx pmx )
		{
			pmd.Clear();


			pmd.Header.ModelName = pmx.ModelInfo.ModelName;
			pmd.Header.ModelNameE = pmx.ModelInfo.ModelNameE;
			pmd.Header.Comment = pmx.ModelInfo.Comment;
			pmd.Header.CommentE = pmx.ModelInfo.CommentE;
			// Set when any English name or comment is present in the model.
			pmd.EnglishFlag = IsEnableNameE( pmx );

			pmd.VertexList.Capacity = pmx.VertexList.Count;
			for( int i = 0; i < pmx.VertexList.Count; i++ )
				pmd.VertexList.Add( VertexToPmd( pmx.VertexList[i] ) );

			pmd.FaceList.Capacity = pmx.FaceList.Count;
			pmd.FaceList.AddRange( pmx.FaceList );

			PMDSystemToon pmdToon = new PMDSystemToon();
			// Toon information is computed once from the whole model and provides both the shared
			// toon names and the per-material toon numbers.
			PMDSystemToon.PmdToonInfo toonInfo = pmdToon.GetPmdToonFromPmx( pmx );
			pmd.IsToonRejection = toonInfo.IsRejection;
			// Names beyond the shorter of the two arrays are dropped.
			int toonCount = Math.Min( pmd.ToonNames.Length, toonInfo.ToonNames.Length );
			for( int i = 0; i < toonCount; i++ )
				pmd.ToonNames[i].Name = toonInfo.ToonNames[i];

			pmd.MaterialList.Capacity = pmx.MaterialList.Count;
			for( int i = 0; i < pmx.MaterialList.Count; i++ )
				pmd.MaterialList.Add( MaterialToPmd( pmx.MaterialList[i], toonInfo.MaterialToon[i] ) );


			List<PMD_IK> ikList = new List<PMD_IK>();

			pmd.BoneList.Capacity = pmx.BoneList.Count;
			for( int i = 0; i < pmx.BoneList.Count; i++ )
			{
				PMD_IK ik;

				pmd.BoneList.Add( BoneToPmd( pmx.BoneList, i, out ik ) );
				// IK entries are collected only for bones whose derived kind is IK.
				if( pmd.BoneList[i].Kind == PMD_Bone.KindType.IK && ik != null )
				{
					ikList.Add( ik );
				}
			}
			
			// After all bones exist, targets and link bones are re-marked as IKTo and IKLink,
			// overriding the kind GetNearPmdBoneKind gave them; the indices are used without range
			// checks.
			for( int i = 0; i < ikList.Count; i++ )
			{
				PMD_IK ik = ikList[i];

				pmd.BoneList[ik.Target].Kind = PMD_Bone.KindType.IKTo;
				for( int j = 0; j < ik.LinkList.Count; j++ )
					pmd.BoneList[ik.LinkList[j]].Kind = PMD_Bone.KindType.IKLink;

				pmd.IKList.Add( ik );
			}


			// Non-vertex morphs are dropped, so skin indices shift. Example: morphs [vertex,
			// group, vertex] give skins 0 and 1, and the third morph maps to 1.
			Dictionary<PmxMorph, int> morphTable = new Dictionary<PmxMorph, int>();
			pmd.SkinList.Capacity = pmx.MorphList.Count;
			for( int i = 0; i < pmx.MorphList.Count; i++ )
			{
				PMD_Skin skin = MorphToPmd( pmx.MorphList[i] );
				if( skin != null )
				{
					morphTable.Add( pmx.MorphList[i], pmd.SkinList.Count );
					pmd.SkinList.Add( skin );
				}
			}


			// Runs before FrameExpressionToPmd, which reads each element's RefMorph object rather
			// than its index.
			PmxObjectIndexManager manager = new PmxObjectIndexManager();
			manager.CreateTable_IxToRef( pmx, PmxObjectIndexManager.ObjectType.Morph );
			manager.UpdateRef( pmx, PmxObjectIndexManager.ObjectType.Morph );

			// Morph elements of every node are gathered, resolved through the table to new skin
			// indices.
			List<int> expList = FrameExpressionToPmd( pmx.NodeList, morphTable );
			pmd.FrameWindow.ExpressionList.Clear();
			pmd.FrameWindow.ExpressionList.AddRange( expList );

			for( int i = 0; i < pmx.NodeList.Count; i++ )
			{
				// The system node is skipped because its morphs already went into ExpressionList.
				if( pmx.NodeList[i].SystemNode )
					continue;

				pmd.FrameWindow.NodeList.Add( FrameNodeToPmd( pmx.NodeList[i] ) );
			}

			pmd.BodyList.Capacity = pmx.BodyList.Count;
			for( int i = 0; i < pmx.BodyList.Count; i++ )
				pmd.BodyList.Add( BodyToPmd( pmx.BodyList[i] ) );

			pmd.JointList.Capacity = pmx.JointList.Count;
			for( int i = 0; i < pmx.JointList.Count; i++ )
				pmd.JointList.Add( JointToPmd( pmx.JointList[i] ) );
		}

		/// <summary>
		/// True when the model name or comment has English text; otherwise true only if some bone,
		/// vertex morph or node has an English name. Only vertex morphs count, because only they
		/// become PMD skins.
		/// </summary>
		public static bool IsEnableNameE( Pmx pmx )
		{
			// Header
			if( String.IsNullOrEmpty( pmx.ModelInfo.ModelNameE ) &&
				String.IsNullOrEmpty( pmx.ModelInfo.CommentE ) )
			{
				// Bone
				for( int i = 0; i < pmx.BoneList.Count; i++ )
				{
					if( !String.IsNullOrEmpty( pmx.BoneList[i].NameE ) )
						return true;
				}

				// Skin
				for( int i = 0; i < pmx.MorphList.Count; i++ )
				{
					if( pmx.MorphList[i].IsVertex && !String.IsNullOrEmpty( pmx.MorphList[i].NameE ) )
						return true;
				}

				// FrameWindow
				for( int i = 0; i < pmx.NodeList.Count; i++ )
				{
					if( !String.IsNullOrEmpty( pmx.NodeList[i].NameE ) )
						return true;
				}

				return false;
			}

			return true;
		}

		public static PMD_Vertex VertexToPmd( PmxVertex vx )
		{
			PMD_Vertex vd = new PMD_Vertex();

			vd.Position = vx.Position;
			vd.Normal = vx.Normal;
			vd.UV = vx.UV;

			// A clone is normalized so the source vertex keeps its own weight order.
			PmxVertex vx1 = vx.Clone();
			vx1.NormalizeWeightOrder();
			vx1.NormalizeWeightSum_BDEF2();

			vd.Bone[0] = vx1.Weight[0].Bone;
			vd.Bone[1] = vx1.Weight[1].Bone;
			// Negative bone indices become 0.
			if( vd.Bone[0] < 0 ) vd.Bone[0] = 0;
			if( vd.Bone[1] < 0 ) vd.Bone[1] = 0;

			// Clamped to the PMD percentage range 0 to 100.
			vd.Weight = vx1.NWeight;
			if( vd.Weight < 0 )
				vd.Weight = 0;
			if( vd.Weight > 100 )
				vd.Weight = 100;

			// Only an edge scale of exactly 0 disables the edge. Example: 0.5 still has an edge.
			vd.NonEdgeFlag = (vx1.EdgeScale == 0.0f);

			return vd;
		}

		public static PMD_Material MaterialToPmd( PmxMaterial mx, int toonNo )
		{
			PMD_Material md = new PMD_Material();

			md.Name = mx.Name;

			md.Diffuse = mx.Diffuse;
			md.Ambient = mx.Ambient;
			md.Specular = mx.Specular;
			md.Shininess = mx.Power;

			// Edge is set when either Edge or Shadow is on.
			md.Edge = (mx.GetFlag( PmxMaterial.MaterialFlags.Edge ) || 
						mx.GetFlag( PmxMaterial.MaterialFlags.Shadow ) );

			// αを修正
			if( mx.GetFlag( PmxMaterial.MaterialFlags.DrawBoth ) &&
				(md.Diffuse.Alpha > 0.99f) )
			{
				md.Diffuse.Alpha = 0.99f;
			}
			// Runs after the cap and overrides it: if either self-shadow flag is off, alpha
			// becomes 0.98, which MaterialToPmx reads as both flags off and, being below 1, also
			// as DrawBoth on.
			if( !mx.GetFlag( PmxMaterial.MaterialFlags.SelfShadow ) ||
				!mx.GetFlag( PmxMaterial.MaterialFlags.SelfShadowMap ) )
			{
				md.Diffuse.Alpha = 0.98f;
			}

			md.TextureFileName = mx.Tex;
			md.SphereFileName = mx.Sphere;
			if( String.IsNullOrEmpty( md.SphereFileName ) )
				md.SphereMode = PMD_Material.SphereModeType.None;
			else
				md.SphereMode = (mx.SphereMode == PmxMaterial.SphereModeType.Add) ? PMD_Material.SphereModeType.Add : PMD_Material.SphereModeType.Mul;

			md.ToonNo = toonNo;

			md.FaceVertexCount = (uint)mx.FaceCount;

			return md;
		}

		public static PMD_Bone BoneToPmd( List<PmxBone> bxList, int index, out PMD_IK ik )
		{
			PmxBone bx = bxList[index];
			PMD_Bone bd = new PMD_Bone();
			ik = null;

			bd.Name = bx.Name;
			bd.NameE = bx.NameE;

			bd.Position = bx.Position;
			bd.Parent = bx.Parent;

			// The PMD tail is the tail bone index when ToBone is set and To_Bone is above 0,
			// otherwise 0. Example: To_Bone -1 gives 0.
			if( bx.GetFlag( PmxBone.BoneFlags.ToBone ) )
				bd.To = bx.To_Bone > 0 ? bx.To_Bone : 0;
			else
				bd.To = 0;

			bd.Kind = GetNearPmdBoneKind( bx );

			switch( bd.Kind )
			{
				case PMD_Bone.KindType.RotateEffect:
					bd.IKNum = bx.AppendParent;
					break;

				case PMD_Bone.KindType.RotateRatio:
					bd.To = bx.AppendParent;
					// The ratio is stored as a truncated percentage. Example: 0.5 gives 50, 0.255
					// gives 25.
					bd.IKNum = (int)(bx.AppendRatio * 100f);
					break;

				case PMD_Bone.KindType.Twist:
					// Twist bones keep To_Bone even with ToBone off (NormalizeTwist clears it), so
					// the axis end bone survives the round trip.
					bd.To = (bx.To_Bone >= 0) ? bx.To_Bone : 0;
					break;

				case PMD_Bone.KindType.IK:

					// An IK object is returned for every IK-kind bone, but it is filled only when
					// the bone has IK data.
					ik = new PMD_IK();

					if( bx.IK != null )
					{
						ik.IK = index;
						ik.Target = bx.IK.Target;
						ik.LoopCount = bx.IK.LoopCount;
						// Reverses the factor of 4 applied in NormalizeIK.
						ik.LimitOnce = bx.IK.Angle * 0.25f;

						ik.LinkList.Capacity = bx.IK.LinkList.Count;
						for( int i = 0; i < bx.IK.LinkList.Count; i++ )
							ik.LinkList.Add( bx.IK.LinkList[i].Bone );
					}

					break;

				case PMD_Bone.KindType.IKTo:
					break;

				case PMD_Bone.KindType.Unvisible:
					break;
			}

			return bd;
		}


		/// <summary>
		/// Picks one PMD kind by priority: IK, IK target, IK link, append rotation, fixed axis,
		/// hidden, translation, then plain rotation.
		/// </summary>
		public static PMD_Bone.KindType GetNearPmdBoneKind( PmxBone bx )
		{
			// まずIK
			if( bx.GetFlag( PmxBone.BoneFlags.IK ) ||
				(bx.IKKind == PmxBone.IKKindType.IK) )
			{
				return PMD_Bone.KindType.IK;
			}

			// 対象ボーン
			if( bx.IKKind == PmxBone.IKKindType.Target )
			{
				return PMD_Bone.KindType.IKTo;
			}

			// IK連動ボーン
			if( bx.IKKind == PmxBone.IKKindType.Link )
			{
				return PMD_Bone.KindType.IKLink;
			}

			// 付与親による回転
			if( bx.GetFlag( PmxBone.BoneFlags.AppendRotation ) )
			{
				// Level 0 or a ratio other than 1 maps to RotateRatio; SetPmxBoneFromKind gives
				// RotateEffect level 2 and ratio 1, so that kind round-trips.
				if( bx.Level == 0 || bx.AppendRatio != 1.0f )
					return PMD_Bone.KindType.RotateRatio;

				return PMD_Bone.KindType.RotateEffect;
			}

			// 捩りボーン
			if( bx.GetFlag( PmxBone.BoneFlags.FixAxis ) )
			{
				return PMD_Bone.KindType.Twist;
			}
			// 不可視ボーン
			if( !bx.GetFlag( PmxBone.BoneFlags.Visible ) )
			{
				return PMD_Bone.KindType.Unvisible;
			}
			// 移動と回転
			if( bx.GetFlag( PmxBone.BoneFlags.Translation ) )
			{
				return PMD_Bone.KindType.RotateMove;
			}
			// 回転
			return PMD_Bone.KindType.Rotate;
		}

		/// <summary>
		/// Returns true only for RotateEffect and RotateRatio, using the same encoding as
		/// BoneToPmd; for every other kind both outputs stay -1.
		/// </summary>
		public static bool GetPmdBonePara( PmxBone bone, PMD_Bone.KindType kind, out int to, out int ikNum )
		{
			bool rt = false;

			to = -1;
			ikNum = -1;

			switch( kind )
			{
				case PMD_Bone.KindType.RotateEffect:
					ikNum = bone.AppendParent;
					rt = true;
					break;

				case PMD_Bone.KindType.RotateRatio:
					to = bone.AppendParent;
					ikNum = (int)(bone.AppendRatio * 100f);
					rt = true;
					break;

			}

			return rt;
		}

		/// <summary>
		/// Returns null for non-vertex morphs; UpdatePmd drops them.
		/// </summary>
		public static PMD_Skin MorphToPmd( PmxMorph mx )
		{
			if( mx.Kind != PmxMorph.OffsetKind.Vertex )
				return null;

			PMD_Skin skin = new PMD_Skin();
			skin.Name = mx.Name;
			skin.NameE = mx.NameE;
			skin.Category = mx.Panel;

			skin.VertexList.Capacity = mx.OffsetList.Count;
			for( int i = 0; i < mx.OffsetList.Count; i++ )
			{
				PmxVertexMorph pmx = mx.OffsetList[i] as PmxVertexMorph;
				PMD_Skin.SkinVertex sv = new PMD_Skin.SkinVertex();
				sv.Index = pmx.Index;
				sv.Offset = pmx.Offset;
				skin.VertexList.Add( sv );
			}

			return skin;
		}


		/// <summary>
		/// Walks every node and adds the new skin index of each morph element whose morph is in the
		/// table; duplicates are kept and unknown or null morphs are skipped.
		/// </summary>
		public static List<int> FrameExpressionToPmd(
			List<PmxNode> nodeList,
			Dictionary<PmxMorph,int> pxTable
		)
		{
			List<int> morph = new List<int>();

			for( int i = 0; i < nodeList.Count; i++ )
			{
				PmxNode node = nodeList[i];

				for( int j = 0; j < node.ElementList.Count; j++ )
				{
					PmxNode.NodeElement element = node.ElementList[j];

					if( element.ElementType == PmxNode.ElementType.Morph )
					{
						if( element.RefMorph != null && pxTable.ContainsKey( element.RefMorph ) )
							morph.Add( pxTable[element.RefMorph] );
					}
				}
			}

			return morph;
		}

		/// <summary>
		/// Only bone elements are kept; morph elements in a regular node are dropped.
		/// </summary>
		public static PMD_FrameWindow.FrameNode FrameNodeToPmd( PmxNode nx )
		{
			PMD_FrameWindow.FrameNode nd = new PMD_FrameWindow.FrameNode();

			nd.Name = nx.Name;
			nd.NameE = nx.NameE;

			nd.BoneList.Capacity = nx.ElementList.Count;
			for( int i = 0; i < nx.ElementList.Count; i++ )
			{
				if( nx.ElementList[i].ElementType == PmxNode.ElementType.Bone )
				{
					nd.BoneList.Add( nx.ElementList[i].Index );
				}
			}

			return nd;
		}

		/// <summary>
		/// Removes repeated morph entries from the expression node and appends any morph it lacks;
		/// remove and add report the counts and both stay 0 when there is no expression node.
		/// </summary>
		public static void NormalizeExpList(
			Pmx pmx,
			out int remove,
			out int add
		)
		{
			remove = 0;
			add = 0;

			if( pmx.ExpNode == null )
				return;

			// RefMorph values are compared below, so morph references are updated first.
			pmx.UpdateRef( PmxObjectIndexManager.ObjectType.Morph );

			int elementCount = pmx.ExpNode.ElementList.Count;
			Dictionary<PmxMorph, int> table = new Dictionary<PmxMorph, int>( elementCount );
			List<int> removeList = new List<int>( elementCount );

			for( int i = 0; i < elementCount; i++ )
			{
				PmxNode.NodeElement element = pmx.ExpNode.ElementList[i];

				if( element.RefMorph != null )
				{
					// The first element for each morph is kept; later ones are queued for removal.
					if( table.ContainsKey( element.RefMorph ) )
						removeList.Add( i );
					else
						table.Add( element.RefMorph, i );
				}
			}

			// まず不要なリストを削除
			if( removeList.Count > 0 )
			{
				// Removes from the highest index down so earlier queued indices stay valid.
				// Example: queue [2, 5] removes 5, then 2.
				for( int i = (removeList.Count - 1); i >= 0; i-- )
				{
					pmx.ExpNode.ElementList.RemoveAt( removeList[i] );
					remove++;
				}
			}

			// 次に追加
			PmxMorph[] morphArray = PmxMorph.EnumMorph( pmx, null ).ToArray();
			for( int i = 0; i < morphArray.Length; i++ )
			{
				PmxMorph m = morphArray[i];

				if( !table.ContainsKey( m ) )
				{
					PmxNode.NodeElement element = new PmxNode.NodeElement();
					element.ElementType = PmxNode.ElementType.Morph;
					// The new element's index is the morph's position in the enumerated array.
					element.Index = i;
					pmx.ExpNode.ElementList.Add( element );
					add++;
				}
			}
		}

		public static PMD_Body BodyToPmd( PmxBody bx )
		{
			PMD_Body body = new PMD_Body();

			body.Name = bx.Name;
			body.Bone = bx.Bone;
			body.Group = bx.Group;
			// Pass groups are copied up to the shorter array length, as in BodyToPmx.
			int count = Math.Min( bx.PassGroup.Length, body.PassGroup.Length );
			for( int i = 0; i < count; i++ )
				body.PassGroup[i] = bx.PassGroup[i];
			body.BoxType = (PMD_Body.BoxKind)bx.BoxType;
			body.BoxSize = bx.BoxSize;
			body.Position = bx.Position;
			body.Rotation = bx.Rotation;
			body.Mass = bx.Mass;
			body.PositionDamping = bx.PositionDamping;
			body.RotationDamping = bx.RotationDamping;
			body.Restitution = bx.Restitution;
			body.Friction = bx.Friction;
			body.Mode = (PMD_Body.ModeType)bx.Mode;

			return body;
		}

		public static PMD_Joint JointToPmd( PmxJoint jx )
		{
			PMD_Joint j = new PMD_Joint();

			j.Name = jx.Name;
			j.BodyA = jx.BodyA;
			j.BodyB = jx.BodyB;
			j.Position = jx.Position;
			j.Rotation = jx.Rotation;
			j.Limit_MoveLow = jx.Limit_MoveLow;
			j.Limit_MoveHigh = jx.Limit_MoveHigh;
			j.Limit_AngleLow = jx.Limit_AngleLow;
			j.Limit_AngleHigh = jx.Limit_AngleHigh;
			j.SpConst_Move = jx.SpConst_Move;
			j.SpConst_Rotate = jx.SpConst_Rotate;

			return j;
		}

		#endregion
	}

}
