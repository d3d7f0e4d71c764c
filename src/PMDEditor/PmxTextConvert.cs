/*
 * Converts a PMX model to and from a CSV-like text form, one line per element, and merges edited
 * text back into the model. On the way out, ToLineList walks the model in a fixed order and calls
 * one *ToText method per element. Each line starts with a key column such as Bone or Face, and
 * child lines (faces, IK links, morph offsets, node items) follow their owner, optionally after
 * ';' column-header lines. On the way back, SplitCSV splits each line, TextItem tags it through
 * Key, and each UpdateXxx pass matches items to existing elements by name or index, replacing
 * matches and appending the rest. References are written as names and resolved to indices through
 * name tables, so UpdateToPmx must run bones before vertices, bodies before joints, materials
 * before morphs, and nodes last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.SDX;
using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// DropLibを流用して拡張
	/// </summary>
	public static class PmxTextConvert
	{

		#region TextConvert

		/// <summary>
		/// Flag columns are written as N1 when the flag is set and N0 otherwise; the To_ readers
		/// treat a column as set only when it parses to exactly 1.
		/// </summary>
		public const string N0 = "0";
		public const string N1 = "1";
		public const string N2 = "2";
		public const string N3 = "3";

		#region proc

		/// <summary>
		/// Returns the NXName of list[index] wrapped by bkText, or a pair of quotes when
		/// PmdProc.IsInRange rejects the index, so a reference of -1 is written as an empty quoted
		/// field. Every cross reference in the output goes through here, which is why the readers
		/// resolve references by name rather than by number.
		/// </summary>
		public static string getName<T>( List<T> list, int index ) where T : INXName
		{
			string name = "";
			if( PmdProc.IsInRange( list, index ) ) name = list[index].NXName;
			return bkText( name );
		}

		/// <summary>
		/// Wraps text in double quotes and doubles each quote inside it, the form SplitCSV undoes:
		/// ab"c becomes "ab""c". A comma inside the quotes then stays within one field when the
		/// line is read back. A null text throws at Replace.
		/// </summary>
		public static string bkText( string text )
		{
			return "\"" + text.Replace( "\"", "\"\"" ) + "\"";
		}

		#endregion

		//------------------------------------------------------------------------//

		#region To_Text

		public static string HeaderToText( PmxHeader h )
		{
			// Columns are key, version, string encoding as its integer value and additional UV
			// count; ToHeader reads them back from columns 1 to 3.
			string line = "Header";
			line += "," + h.Ver;
			line += "," + (int)h.ElementFormat.StringEnc;
			line += "," + h.ElementFormat.UVACount;
			return line;
		}
		public static string ModelInfoToText( PmxModelInfo info )
		{
			string line = "ModelInfo";
			line += "," + bkText( info.ModelName );
			line += "," + bkText( info.ModelNameE );
			// Comments pass through Regex.Escape before quoting, which turns line breaks and other
			// whitespace into backslash sequences, so a multi-line comment stays on one text line;
			// ToModelInfor reverses this with Regex.Unescape. The two names are only quoted.
			line += "," + bkText( Regex.Escape( info.Comment ) );
			line += "," + bkText( Regex.Escape( info.CommentE ) );
			return line;
		}
		/// <summary>
		/// Writes one vertex as a 44-column Vertex line, with vx, its position in the vertex list,
		/// in column 1; UpdateVertex uses that number to decide between replacing and appending.
		/// All four additional UV slots are written whatever UVACount says, and weights are written
		/// by bone name through getName, so a weight whose bone index is out of range becomes an
		/// empty quoted name.
		/// </summary>
		public static string VertexToText( PmxVertex v, int vx, List<PmxBone> boneList )
		{
			string line = "Vertex";
			line += "," + vx;
			// Floats are concatenated with their default ToString, which follows the current
			// culture, and ToVertex parses them with float.TryParse under the current culture as
			// well.
			line += "," + v.Position.X;
			line += "," + v.Position.Y;
			line += "," + v.Position.Z;
			line += "," + v.Normal.X;
			line += "," + v.Normal.Y;
			line += "," + v.Normal.Z;
			line += "," + v.UV.X;
			line += "," + v.UV.Y;
			for( int i = 0; i < 4; i++ ){
				line += "," + v.UVA[i].X;
				line += "," + v.UVA[i].Y;
				line += "," + v.UVA[i].Z;
				line += "," + v.UVA[i].W;
			}
			// Deform is written as its integer value; ToVertex casts it back and sets the SDEF
			// flag when it reads the SDEF type.
			line += "," + (int)v.Deform;
			line += "," + getName( boneList, v.Weight[0].Bone );
			line += "," + v.Weight[0].Value;
			line += "," + getName( boneList, v.Weight[1].Bone );
			line += "," + v.Weight[1].Value;
			line += "," + getName( boneList, v.Weight[2].Bone );
			line += "," + v.Weight[2].Value;
			line += "," + getName( boneList, v.Weight[3].Bone );
			line += "," + v.Weight[3].Value;
			// C0, R0 and R1 are written for every vertex whatever its deform type, so every Vertex
			// line has the same column count and ToVertex can read them at fixed positions.
			line += "," + v.C0.X;
			line += "," + v.C0.Y;
			line += "," + v.C0.Z;
			line += "," + v.R0.X;
			line += "," + v.R0.Y;
			line += "," + v.R0.Z;
			line += "," + v.R1.X;
			line += "," + v.R1.Y;
			line += "," + v.R1.Z;
			return line;
		}
		/// <summary>
		/// vxTable maps vertex objects to their list index, and a corner vertex missing from it is
		/// written as -1. fx is the face's position within the material's FaceList. The owning
		/// material's name goes in column 1 so UpdateFace can route the line back to that material.
		/// </summary>
		public static string FaceToText( PmxFace face, int fx, PmxMaterial parent, Dictionary<PmxVertex, int> vxTable )
		{
			int ix0 = vxTable.ContainsKey( face.V0 ) ? vxTable[face.V0] : -1;
			int ix1 = vxTable.ContainsKey( face.V1 ) ? vxTable[face.V1] : -1;
			int ix2 = vxTable.ContainsKey( face.V2 ) ? vxTable[face.V2] : -1;
			string line = "Face";
			line += "," + ( parent == null ? "" : bkText( parent.Name ) );
			line += "," + fx;
			line += "," + ix0;
			line += "," + ix1;
			line += "," + ix2;
			return line;
		}
		/// <summary>
		/// Writes a material in the 29-column order of HeaderLine.Material, with its five flags as
		/// 0/1 columns and the texture, sphere and toon paths quoted. Only the memo goes through
		/// Regex.Escape, so line breaks in it stay on one line. FaceCount is not written;
		/// UpdateMaterial carries it over from the material it replaces.
		/// </summary>
		public static string MaterialToText( PmxMaterial m )
		{
			string line = "Material";
			line += "," + bkText( m.Name );
			line += "," + bkText( m.NameE );
			line += "," + m.Diffuse.Red;
			line += "," + m.Diffuse.Green;
			line += "," + m.Diffuse.Blue;
			line += "," + m.Diffuse.Alpha;
			line += "," + m.Specular.Red;
			line += "," + m.Specular.Green;
			line += "," + m.Specular.Blue;
			line += "," + m.Power;
			line += "," + m.Ambient.Red;
			line += "," + m.Ambient.Green;
			line += "," + m.Ambient.Blue;
			line += "," + ( m.GetFlag( PmxMaterial.MaterialFlags.DrawBoth ) ? N1 : N0 );
			line += "," + ( m.GetFlag( PmxMaterial.MaterialFlags.Shadow ) ? N1 : N0 );
			line += "," + ( m.GetFlag( PmxMaterial.MaterialFlags.SelfShadowMap ) ? N1 : N0 );
			line += "," + ( m.GetFlag( PmxMaterial.MaterialFlags.SelfShadow ) ? N1 : N0 );
			line += "," + ( m.GetFlag( PmxMaterial.MaterialFlags.Edge ) ? N1 : N0 );
			line += "," + m.EdgeSize;
			line += "," + m.EdgeColor.Red;
			line += "," + m.EdgeColor.Green;
			line += "," + m.EdgeColor.Blue;
			line += "," + m.EdgeColor.Alpha;
			line += "," + bkText( m.Tex );
			line += "," + bkText( m.Sphere );
			line += "," + (int)m.SphereMode;
			line += "," + bkText( m.Toon );
			line += "," + bkText( Regex.Escape( m.Memo ) );
			return line;
		}
		/// <summary>
		/// Writes a bone in the 38-column order of HeaderLine.Bone. Parent, tail bone, append
		/// parent and IK target are written as names, so ToBone can resolve them through a table
		/// that also holds bones added by the same text. IK links are not part of this line;
		/// ToLineList emits them as IKLink lines right after the bone. IK.Angle passes through
		/// Q.R2D here and through Q.D2R in ToBone, and the header labels the column [deg].
		/// </summary>
		public static string BoneToText( PmxBone bone, List<PmxBone> boneList )
		{
			string line = "Bone";
			line += "," + bkText( bone.Name );
			line += "," + bkText( bone.NameE );
			line += "," + bone.Level;
			line += "," + ( bone.GetFlag( PmxBone.BoneFlags.AfterPhysics ) ? N1 : N0 );
			line += "," + bone.Position.X;
			line += "," + bone.Position.Y;
			line += "," + bone.Position.Z;
			line += "," + ( bone.GetFlag( PmxBone.BoneFlags.Rotation ) ? N1 : N0 );
			line += "," + ( bone.GetFlag( PmxBone.BoneFlags.Translation ) ? N1 : N0 );
			line += "," + ( bone.GetFlag( PmxBone.BoneFlags.IK ) ? N1 : N0 );
			line += "," + ( bone.GetFlag( PmxBone.BoneFlags.Visible ) ? N1 : N0 );
			line += "," + ( bone.GetFlag( PmxBone.BoneFlags.Enable ) ? N1 : N0 );
			line += "," + getName( boneList, bone.Parent );
			line += "," + ( bone.GetFlag( PmxBone.BoneFlags.ToBone ) ? N1 : N0 );
			line += "," + getName( boneList, bone.To_Bone );
			line += "," + bone.To_Offset.X;
			line += "," + bone.To_Offset.Y;
			line += "," + bone.To_Offset.Z;
			line += "," + ( bone.GetFlag( PmxBone.BoneFlags.AppendRotation ) ? N1 : N0 );
			line += "," + ( bone.GetFlag( PmxBone.BoneFlags.AppendTranslation ) ? N1 : N0 );
			line += "," + bone.AppendRatio;
			line += "," + getName( boneList, bone.AppendParent );
			line += "," + ( bone.GetFlag( PmxBone.BoneFlags.FixAxis ) ? N1 : N0 );
			line += "," + bone.Axis.X;
			line += "," + bone.Axis.Y;
			line += "," + bone.Axis.Z;
			line += "," + ( bone.GetFlag( PmxBone.BoneFlags.LocalFrame ) ? N1 : N0 );
			line += "," + bone.LocalX.X;
			line += "," + bone.LocalX.Y;
			line += "," + bone.LocalX.Z;
			line += "," + bone.LocalZ.X;
			line += "," + bone.LocalZ.Y;
			line += "," + bone.LocalZ.Z;
			line += "," + bone.ExtKey;
			line += "," + getName( boneList, bone.IK.Target );
			line += "," + bone.IK.LoopCount;
			line += "," + Q.R2D( bone.IK.Angle );
			return line;
		}
		/// <summary>
		/// The owning bone's name comes first so UpdateIKLink can group links by owner; a null
		/// parent leaves column 1 empty, and the reader skips such lines. Limits are interleaved
		/// per axis as Low then High, and each passes through Q.R2D.
		/// </summary>
		public static string IKLinkToText( PmxIK.IKLink link, PmxBone parent, List<PmxBone> boneList )
		{
			string line = "IKLink";
			line += "," + ( parent == null ? "" : bkText( parent.Name ) );
			line += "," + getName( boneList, link.Bone );
			line += "," + ( link.IsLimit ? N1 : N0 );
			line += "," + Q.R2D( link.Low.X );
			line += "," + Q.R2D( link.High.X );
			line += "," + Q.R2D( link.Low.Y );
			line += "," + Q.R2D( link.High.Y );
			line += "," + Q.R2D( link.Low.Z );
			line += "," + Q.R2D( link.High.Z );
			return line;
		}
		/// <summary>
		/// Writes only the morph's own fields; ToLineList writes its offsets as separate lines
		/// chosen by the morph's kind. Panel and Kind are written as integers and cast back by
		/// ToMorph.
		/// </summary>
		public static string MorphToText( PmxMorph m )
		{
			string line = "Morph";
			line += "," + bkText( m.Name );
			line += "," + bkText( m.NameE );
			line += "," + m.Panel;
			line += "," + (int)m.Kind;
			return line;
		}
		/// <summary>
		/// vm.Index is written as a raw vertex index, not a name, so it reads back unchanged
		/// however the vertex list is edited.
		/// </summary>
		public static string VertexMorphToText( PmxVertexMorph vm, PmxMorph parent )
		{
			string line = "VertexMorph";
			line += "," + ( parent == null ? "" : bkText( parent.Name ) );
			line += "," + vm.Index;
			line += "," + vm.Offset.X;
			line += "," + vm.Offset.Y;
			line += "," + vm.Offset.Z;
			return line;
		}
		/// <summary>
		/// Same layout as a vertex offset, but with four offset components.
		/// </summary>
		public static string UVMorphToText( PmxUVMorph vm, PmxMorph parent )
		{
			string line = "UVMorph";
			line += "," + ( parent == null ? "" : bkText( parent.Name ) );
			line += "," + vm.Index;
			line += "," + vm.Offset.X;
			line += "," + vm.Offset.Y;
			line += "," + vm.Offset.Z;
			line += "," + vm.Offset.W;
			return line;
		}
		public static string BoneMorphToText( PmxBoneMorph bm, PmxMorph parent, List<PmxBone> boneList )
		{
			// The stored rotation is turned into three angles through Q and ToDeg. ToBoneMorph
			// rebuilds the rotation from those three numbers, so a round trip goes through this
			// angle form.
			Vector3 euler = (Vector3)new Q( bm.Rotaion ).ToDeg();

			string line = "BoneMorph";
			line += "," + ( parent == null ? "" : bkText( parent.Name ) );
			line += "," + getName( boneList, bm.Index );
			line += "," + bm.Translation.X;
			line += "," + bm.Translation.Y;
			line += "," + bm.Translation.Z;
			line += "," + euler.X;
			line += "," + euler.Y;
			line += "," + euler.Z;
			return line;
		}
		/// <summary>
		/// MT毎に演算タイプが異なるので、
		/// </summary>
		public static string MaterialMorphToText( PmxMaterialMorph dm, PmxMorph parent, List<PmxMaterial> materialList )
		{
			// The target material is written by name and the operation type as its integer value,
			// followed by every Data channel. Ambient has three components while the other colour
			// groups have four, matching HeaderLine.MaterialMorph.
			string line = "MaterialMorph";
			line += "," + ( parent == null ? "" : bkText( parent.Name ) );
			line += "," + getName( materialList, dm.Index );
			line += "," + (int)dm.Op;
			line += "," + dm.Data.Diffuse.X;
			line += "," + dm.Data.Diffuse.Y;
			line += "," + dm.Data.Diffuse.Z;
			line += "," + dm.Data.Diffuse.W;
			line += "," + dm.Data.Specular.X;
			line += "," + dm.Data.Specular.Y;
			line += "," + dm.Data.Specular.Z;
			line += "," + dm.Data.Specular.W;
			line += "," + dm.Data.Ambient.X;
			line += "," + dm.Data.Ambient.Y;
			line += "," + dm.Data.Ambient.Z;
			line += "," + dm.Data.EdgeSize;
			line += "," + dm.Data.EdgeColor.X;
			line += "," + dm.Data.EdgeColor.Y;
			line += "," + dm.Data.EdgeColor.Z;
			line += "," + dm.Data.EdgeColor.W;
			line += "," + dm.Data.Tex.X;
			line += "," + dm.Data.Tex.Y;
			line += "," + dm.Data.Tex.Z;
			line += "," + dm.Data.Tex.W;
			line += "," + dm.Data.Sphere.X;
			line += "," + dm.Data.Sphere.Y;
			line += "," + dm.Data.Sphere.Z;
			line += "," + dm.Data.Sphere.W;
			line += "," + dm.Data.Toon.X;
			line += "," + dm.Data.Toon.Y;
			line += "," + dm.Data.Toon.Z;
			line += "," + dm.Data.Toon.W;
			return line;
		}
		/// <summary>
		/// The member morph is written by name. ToGroupMorph resolves it against the table that
		/// UpdateMorph has already extended with new names, so a group can name a morph defined
		/// further down the same text.
		/// </summary>
		public static string GroupMorphToText( PmxGroupMorph gm, PmxMorph parent, List<PmxMorph> morphList )
		{
			string line = "GroupMorph";
			line += "," + ( parent == null ? "" : bkText( parent.Name ) );
			line += "," + getName( morphList, gm.Index );
			line += "," + gm.Ratio;
			return line;
		}
		/// <summary>
		/// Writes only the two names; the node's elements follow as NodeItem lines. Whether the
		/// node is a system node is not part of the text.
		/// </summary>
		public static string NodeToText( PmxNode node )
		{
			string line = "Node";
			line += "," + bkText( node.Name );
			line += "," + bkText( node.NameE );
			return line;
		}
		/// <summary>
		/// Column 2 is 0 for a bone element and 1 for every other element type. Column 3 is the
		/// target's name, looked up in the bone list or the morph list accordingly.
		/// UpdateNodeElement reads only those two type values back.
		/// </summary>
		public static string NodeElementToText( PmxNode.NodeElement el, PmxNode parent, Pmx pmx )
		{
			bool bone = el.ElementType == PmxNode.ElementType.Bone;
			string line = "NodeItem";
			line += "," + ( parent == null ? "" : bkText( parent.Name ) );
			line += "," + ( bone ? N0 : N1 );
			line += "," + ( bone ? getName( pmx.BoneList, el.Index ) : getName( pmx.MorphList, el.Index ) );
			return line;
		}
		/// <summary>
		/// The related bone is written by name, and Mode and BoxType as integers. The three
		/// rotation angles pass through Q.R2D here and back through Q.D2R in ToBody.
		/// </summary>
		public static string BodyToText( PmxBody body, List<PmxBone> boneList )
		{
			string line = "Body";
			line += "," + bkText( body.Name );
			line += "," + bkText( body.NameE );
			line += "," + getName( boneList, body.Bone );
			line += "," + (int)body.Mode;
			line += "," + body.Group;
			line += "," + body.GetPassGroupText(); //bit演算用数値が入った文字列
			line += "," + (int)body.BoxType;
			line += "," + body.BoxSize.X;
			line += "," + body.BoxSize.Y;
			line += "," + body.BoxSize.Z;
			line += "," + body.Position.X;
			line += "," + body.Position.Y;
			line += "," + body.Position.Z;
			line += "," + Q.R2D( body.Rotation.X );
			line += "," + Q.R2D( body.Rotation.Y );
			line += "," + Q.R2D( body.Rotation.Z );
			line += "," + body.Mass;
			line += "," + body.PositionDamping;
			line += "," + body.RotationDamping;
			line += "," + body.Restitution;
			line += "," + body.Friction;
			return line;
		}
		/// <summary>
		/// BodyA and BodyB are written as body names and resolved against the body list after
		/// UpdateBody has run. Position and move limits are written as stored, while rotation and
		/// angle limits pass through Q.R2D.
		/// </summary>
		public static string JointToText( PmxJoint joint, List<PmxBody> bodyList )
		{
			string line = "Joint";
			line += "," + bkText( joint.Name );
			line += "," + bkText( joint.NameE );
			line += "," + getName( bodyList, joint.BodyA );
			line += "," + getName( bodyList, joint.BodyB );
			line += "," + joint.Position.X;
			line += "," + joint.Position.Y;
			line += "," + joint.Position.Z;
			line += "," + Q.R2D( joint.Rotation.X );
			line += "," + Q.R2D( joint.Rotation.Y );
			line += "," + Q.R2D( joint.Rotation.Z );
			line += "," + joint.Limit_MoveLow.X;
			line += "," + joint.Limit_MoveLow.Y;
			line += "," + joint.Limit_MoveLow.Z;
			line += "," + joint.Limit_MoveHigh.X;
			line += "," + joint.Limit_MoveHigh.Y;
			line += "," + joint.Limit_MoveHigh.Z;
			line += "," + Q.R2D( joint.Limit_AngleLow.X );
			line += "," + Q.R2D( joint.Limit_AngleLow.Y );
			line += "," + Q.R2D( joint.Limit_AngleLow.Z );
			line += "," + Q.R2D( joint.Limit_AngleHigh.X );
			line += "," + Q.R2D( joint.Limit_AngleHigh.Y );
			line += "," + Q.R2D( joint.Limit_AngleHigh.Z );
			line += "," + joint.SpConst_Move.X;
			line += "," + joint.SpConst_Move.Y;
			line += "," + joint.SpConst_Move.Z;
			line += "," + joint.SpConst_Rotate.X;
			line += "," + joint.SpConst_Rotate.Y;
			line += "," + joint.SpConst_Rotate.Z;
			return line;
		}

		/// <summary>
		/// Builds text lines for one kind of element, or for the whole model when obj is
		/// PmxObject.Pmx. ix selects positions in the chosen list: the top-level list, or, for
		/// Face, IKLink, the offset kinds and NodeElement, the child list of element. A null ix
		/// means all positions. head inserts a HeaderLine before each block, and face makes a
		/// Material dump also list each material's faces.
		/// </summary>
		public static List<string> ToLineList( PmxObject obj, Pmx pmx, int[] ix = null, bool head = true, object element = null, bool face = true )
		{
			// An empty array means nothing to write, while null means everything. The check runs
			// before ix is cleared, so even a whole-model request with an empty array returns no
			// lines.
			if( ix != null && ix.Length <= 0 ) return new List<string>();

			List<string> lineList = new List<string>();
			bool pmxall = false;
			// A whole-model dump drops ix, because one index array cannot apply to every list.
			if( obj == PmxObject.Pmx )
			{
				ix = null;
				pmxall = true;
			}

			// Blocks are emitted in the order Header, ModelInfo, Vertex, Material with faces, Bone
			// with IK links, Morph with offsets, Node with items, Body, Joint; the reader does not
			// depend on this order, since each update pass picks its own kind.
			if( pmxall || obj == PmxObject.Header )
			{
				if( head ) lineList.Add( HeaderLine.Header );
				lineList.Add( HeaderToText( pmx.Header ) );
			}
			if( pmxall || obj == PmxObject.ModelInfo )
			{
				if( head ) lineList.Add( HeaderLine.ModelInfo );
				lineList.Add( ModelInfoToText( pmx.ModelInfo ) );
			}
			if( pmxall || obj == PmxObject.Vertex )
			{
				if( head ) lineList.Add( HeaderLine.Vertex );
				// Each emitted line keeps the vertex's real list index, so a selection such as ix
				// = {4, 9} writes indices 4 and 9, and UpdateVertex later overwrites exactly those
				// two.
				int[] array = ix ?? Enumerable.Range( 0, pmx.VertexList.Count ).ToArray();
				for( int i = 0; i < array.Length; i++ ) lineList.Add( VertexToText( pmx.VertexList[array[i]], array[i], pmx.BoneList ) );
			}
			// Writes the faces of one material, preceded by its own Face header when head is set,
			// so a full dump repeats that header for every material that has faces. A material
			// without faces writes nothing, and fx, when given, selects positions in that
			// material's FaceList.
			Action<PmxMaterial, int[], Dictionary<PmxVertex, int>> Add_Face = ( m, fx, vxTable ) => {
				//Faceの出力プロシージャ
				if( m == null ) return;
				if( m.FaceList.Count <= 0 ) return;
				if( head ) lineList.Add( HeaderLine.Face );
				int[] array = fx ?? Enumerable.Range( 0, m.FaceList.Count ).ToArray();
				for( int fi = 0; fi < array.Length; fi++ ) lineList.Add( FaceToText( m.FaceList[array[fi]], array[fi], m, vxTable ) );
			};
			if( pmxall || obj == PmxObject.Material )
			{
				if( head ) lineList.Add( HeaderLine.Material );
				int[] array = ix ?? Enumerable.Range( 0, pmx.MaterialList.Count ).ToArray();
				for( int i = 0; i < array.Length; i++ )
				{
					PmxMaterial m = pmx.MaterialList[array[i]];
					lineList.Add( MaterialToText( m ) );
				}
				// pmx.CreateMaterialFace is called before any FaceList is read, and the
				// vertex-to-index table is built once and shared by every selected material's
				// faces.
				if( face )
				{
					pmx.CreateMaterialFace();
					PmxObjectIndexManager pim = new PmxObjectIndexManager();
					pim.CreateTable_IxToRef( pmx, PmxObjectIndexManager.ObjectType.Vertex );
					for( int i = 0; i < array.Length; i++ ){
						PmxMaterial m = pmx.MaterialList[array[i]];
						Add_Face( m, null, pim.VertexIxTable );
					}
				}
			}else if( obj == PmxObject.Face )
			{
				// For a Face request, element must be the owning material and ix selects faces
				// within it; any other element produces no lines.
				PmxMaterial m = element as PmxMaterial;
				if( m != null )
				{
					pmx.CreateMaterialFace();
					PmxObjectIndexManager pim = new PmxObjectIndexManager();
					pim.CreateTable_IxToRef( pmx, PmxObjectIndexManager.ObjectType.Vertex );
					Add_Face( m, ix, pim.VertexIxTable );
				}
			}
			// Writes a bone's IK links right after the bone line; bones with no links add nothing,
			// so the IKLink header appears only after IK bones.
			Action<PmxBone, int[]> Add_IKLink = ( bone, link ) => {
				//IKLink出力プロシージャ
				if( bone == null ) return;
				if( bone.IK.LinkList.Count <= 0 ) return;
				if( head ) lineList.Add( HeaderLine.IKLink );
				int[] array = link ?? Enumerable.Range( 0, bone.IK.LinkList.Count ).ToArray();
				for( int li = 0; li < array.Length; li++ ) lineList.Add( IKLinkToText( bone.IK.LinkList[array[li]], bone, pmx.BoneList ) );
			};
			if( pmxall || obj == PmxObject.Bone )
			{
				if( head ) lineList.Add( HeaderLine.Bone );
				int[] array = ix ?? Enumerable.Range( 0, pmx.BoneList.Count ).ToArray();
				for( int i = 0; i < array.Length; i++ )
				{
					PmxBone b = pmx.BoneList[array[i]];
					lineList.Add( BoneToText( b, pmx.BoneList ) );
					Add_IKLink( b, null );
				}
			}
			if( obj == PmxObject.IKLink )
			{
				// For an IKLink request, element is the owning bone and ix holds positions in its
				// LinkList.
				PmxBone b = element as PmxBone;
				if( b != null ) Add_IKLink( b, ix );
			}
			// The five offset writers differ only in header, offset type and the list used to name
			// references. Each casts OffsetList entries with as, so a writer has to be given a
			// morph whose offsets are of its type.
			Action<PmxMorph, int[]> Add_VertexMorph = ( morph, offset ) => {
				//VertexMorph出力プロシージャ
				if( morph == null ) return;
				if( morph.OffsetList.Count <= 0 ) return;
				if( head ) lineList.Add( HeaderLine.VertexMorph );
				int[] array = offset ?? Enumerable.Range( 0, morph.OffsetList.Count ).ToArray();
				for( int of = 0; of < array.Length; of++ ) lineList.Add( VertexMorphToText( morph.OffsetList[array[of]] as PmxVertexMorph, morph ) );
			};
			Action<PmxMorph, int[]> Add_UVMorph = ( morph, offset ) => {
				//UVMorph出力プロシージャ
				if( morph == null ) return;
				if( morph.OffsetList.Count <= 0 ) return;
				if( head ) lineList.Add( HeaderLine.UVMorph );
				int[] array = offset ?? Enumerable.Range( 0, morph.OffsetList.Count ).ToArray();
				for( int of = 0; of < array.Length; of++ ) lineList.Add( UVMorphToText( morph.OffsetList[array[of]] as PmxUVMorph, morph ) );
			};
			Action<PmxMorph, int[]> Add_BoneMorph = ( morph, offset ) => {
				//BoneMorph出力プロシージャ
				if( morph == null ) return;
				if( morph.OffsetList.Count <= 0 ) return;
				if( head ) lineList.Add( HeaderLine.BoneMorph );
				int[] array = offset ?? Enumerable.Range( 0, morph.OffsetList.Count ).ToArray();
				for( int of = 0; of < array.Length; of++ ) lineList.Add( BoneMorphToText( morph.OffsetList[array[of]] as PmxBoneMorph, morph, pmx.BoneList ) );
			};
			Action<PmxMorph, int[]> Add_MaterialMorph = ( morph, offset ) => {
				//MaterialMorph出力プロシージャ
				if( morph == null ) return;
				if( morph.OffsetList.Count <= 0 ) return;
				if( head ) lineList.Add( HeaderLine.MaterialMorph );
				int[] array = offset ?? Enumerable.Range( 0, morph.OffsetList.Count ).ToArray();
				for( int of = 0; of < array.Length; of++ ) lineList.Add( MaterialMorphToText( morph.OffsetList[array[of]] as PmxMaterialMorph, morph, pmx.MaterialList ) );
			};
			Action<PmxMorph, int[]> Add_GroupMorph = ( morph, offset ) => {
				//GroupMorph出力プロシージャ
				if( morph == null ) return;
				if( morph.OffsetList.Count <= 0 ) return;
				if( head ) lineList.Add( HeaderLine.GroupMorph );
				int[] array = offset ?? Enumerable.Range( 0, morph.OffsetList.Count ).ToArray();
				for( int of = 0; of < array.Length; of++ ) lineList.Add( GroupMorphToText( morph.OffsetList[array[of]] as PmxGroupMorph, morph, pmx.MorphList ) );
			};
			if( pmxall || obj == PmxObject.Morph )
			{
				if( head ) lineList.Add( HeaderLine.Morph );
				int[] array = ix ?? Enumerable.Range( 0, pmx.MorphList.Count ).ToArray();
				for( int i = 0; i < array.Length; i++ )
				{
					PmxMorph morph = pmx.MorphList[array[i]];
					lineList.Add( MorphToText( morph ) );
					// Exactly one offset writer runs per morph, chosen by the first kind flag that
					// is true, in the order vertex, UV, bone, material, group. A morph of any
					// other kind produces only its Morph line.
					if( morph.IsVertex ) Add_VertexMorph( morph, null );
					else if( morph.IsUV ) Add_UVMorph( morph, null );
					else if( morph.IsBone ) Add_BoneMorph( morph, null );
					else if( morph.IsMaterial ) Add_MaterialMorph( morph, null );
					else if( morph.IsGroup ) Add_GroupMorph( morph, null );
				}
			}
			if( obj == PmxObject.VertexMorph )
			{
				// For an offset request, element is the owning morph and ix holds positions in its
				// OffsetList. Here obj picks the writer, not the morph's kind flags.
				PmxMorph morph = element as PmxMorph;
				if( morph != null ) Add_VertexMorph( morph, ix );
			}
			if( obj == PmxObject.UVMorph )
			{
				PmxMorph morph = element as PmxMorph;
				if( morph != null ) Add_UVMorph( morph, ix );
			}
			if( obj == PmxObject.BoneMorph )
			{
				PmxMorph morph = element as PmxMorph;
				if( morph != null ) Add_BoneMorph( morph, ix );
			}
			if( obj == PmxObject.MaterialMorph )
			{
				PmxMorph morph = element as PmxMorph;
				if( morph != null ) Add_MaterialMorph( morph, ix );
			}
			if( obj == PmxObject.GroupMorph )
			{
				PmxMorph morph = element as PmxMorph;
				if( morph != null ) Add_GroupMorph( morph, ix );
			}
			// Writes a node's elements right after the node line; a node without elements adds
			// nothing.
			Action<PmxNode, int[]> Add_NodeElement = ( node, el ) => {
				//NodeElement出力プロシージャ
				if( node == null ) return;
				if( node.ElementList.Count <= 0 ) return;
				if( head ) lineList.Add( HeaderLine.NodeElement );
				int[] array = el ?? Enumerable.Range( 0, node.ElementList.Count ).ToArray();
				for( int en = 0; en < array.Length; en++ ) lineList.Add( NodeElementToText( node.ElementList[array[en]], node, pmx ) );
			};
			if( pmxall || obj == PmxObject.Node )
			{
				if( head ) lineList.Add( HeaderLine.Node );
				int[] array = ix ?? Enumerable.Range( 0, pmx.NodeList.Count ).ToArray();
				for( int i = 0; i < array.Length; i++ )
				{
					PmxNode node = pmx.NodeList[array[i]];
					lineList.Add( NodeToText( node ) );
					Add_NodeElement( node, null );
				}
			}
			if( obj == PmxObject.NodeElement )
			{
				// For a NodeElement request, element is the owning node and ix holds positions in
				// its ElementList.
				PmxNode node = element as PmxNode;
				if( node != null ) Add_NodeElement( node, ix );
			}
			// Bodies and joints have no child lines, so only ix filters them.
			if( pmxall || obj == PmxObject.Body )
			{
				if( head ) lineList.Add( HeaderLine.Body );
				int[] array = ix ?? Enumerable.Range( 0, pmx.BodyList.Count ).ToArray();
				for( int i = 0; i < array.Length; i++ )
				{
					lineList.Add( BodyToText( pmx.BodyList[array[i]], pmx.BoneList ) );
				}
			}
			if( pmxall || obj == PmxObject.Joint )
			{
				if( head ) lineList.Add( HeaderLine.Joint );
				int[] array = ix ?? Enumerable.Range( 0, pmx.JointList.Count ).ToArray();
				for( int i = 0; i < array.Length; i++ )
				{
					lineList.Add( JointToText( pmx.JointList[array[i]], pmx.BodyList ) );
				}
			}
			return lineList;
		}

		#endregion

		//------------------------------------------------------------------------//

		#region Text_To

		public static string[] SplitCSV( string line )
		{
			// Returns null for empty input and for lines starting with ';'. This is how the
			// HeaderLine comments written by ToLineList are skipped on read.
			if( string.IsNullOrEmpty( line ) ) return null;
			if( line[0] == ';' ) return null;
			// Each match is one field followed by a comma: either a quoted run in which "" stands
			// for a quote, or a run without commas. A comma is appended to the line so the last
			// field ends in one too. For example Face,"a,b",3 yields Face, a,b and 3.
			Regex reg = new Regex( @"\s*(""(?:[^""]|"""")*""|[^,]*)\s*,", RegexOptions.Singleline );
			Regex escape = new Regex( @"^""|""$", RegexOptions.Singleline );
			Regex back = new Regex( @"""""", RegexOptions.Singleline );

			List<string> list = new List<string>();
			for( Match m = reg.Match( line + "," ); m.Success; m = m.NextMatch() )
			{
				// Surrounding spaces are trimmed, then one leading and one trailing quote are
				// stripped and each doubled quote becomes one, undoing bkText: "x""y" becomes x"y.
				// An unquoted field gets the same quote handling.
				string s2 = m.Groups[1].Value.Trim();
				s2 = escape.Replace( s2, "" );
				s2 = back.Replace( s2, "\"" );
				list.Add( s2 );
			}
			return list.ToArray();
		}

		#region proc

		/// <summary>
		/// Keys that appear in column 1 of each line. NodeElement is written as NodeItem, so it is
		/// this constant, not the enum name, that has to match the literal used by
		/// NodeElementToText; the other *ToText methods also repeat these strings as literals.
		/// </summary>
		public static class Key
		{
			public const string Header = "Header";
			public const string ModelInfo = "ModelInfo";
			public const string Vertex = "Vertex";
			public const string Face = "Face";
			public const string Material = "Material";
			public const string Bone = "Bone";
			public const string IKLink = "IKLink";
			public const string Morph = "Morph";
			public const string VertexMorph = "VertexMorph";
			public const string UVMorph = "UVMorph";
			public const string BoneMorph = "BoneMorph";
			public const string MaterialMorph = "MaterialMorph";
			public const string GroupMorph = "GroupMorph";
			public const string Node = "Node";
			public const string NodeElement = "NodeItem";
			public const string Body = "Body";
			public const string Joint = "Joint";

			/// <summary>
			/// Built on first use by IsKey or GetKeyObject; each call to InitializeTable replaces
			/// it with a fresh dictionary.
			/// </summary>
			public static Dictionary<string, PmxObject> m_toObjectTable;
			public static void InitializeTable()
			{
				m_toObjectTable = new Dictionary<string, PmxObject>();
m_toObjectTable.Add( Header, PmxObject.Header );
m_toObjectTable.Add( ModelInfo, PmxObject.ModelInfo );
m_toObjectTable.Add( Vertex, PmxObject.Vertex );
m_toObjectTable.Add( Face, PmxObject.Face );
m_toObjectTable.Add( Material, PmxObject.Material );
m_toObjectTable.Add( Bone, PmxObject.Bone );
m_toObjectTable.Add( IKLink, PmxObject.IKLink );
m_toObjectTable.Add( Morph, PmxObject.Morph );
m_toObjectTable.Add( VertexMorph, PmxObject.VertexMorph );
m_toObjectTable.Add( UVMorph, PmxObject.UVMorph );
m_toObjectTable.Add( BoneMorph, PmxObject.BoneMorph );
m_toObjectTable.Add( MaterialMorph, PmxObject.MaterialMorph );
m_toObjectTable.Add( GroupMorph, PmxObject.GroupMorph );
m_toObjectTable.Add( Node, PmxObject.Node );
m_toObjectTable.Add( NodeElement, PmxObject.NodeElement );
m_toObjectTable.Add( Body, PmxObject.Body );
m_toObjectTable.Add( Joint, PmxObject.Joint );
				
			}
			public static bool IsKey( string text )
			{
				if( m_toObjectTable == null ) InitializeTable();
				return m_toObjectTable.ContainsKey( text );
			}
			/// <summary>
			/// Null, empty and unknown keys map to PmxObject.None, which CreateItemList uses to
			/// drop the line.
			/// </summary>
			public static PmxObject GetKeyObject( string text )
			{
				if( m_toObjectTable == null ) InitializeTable();
				PmxObject obj = PmxObject.None;
				if( !string.IsNullOrEmpty( text ) && m_toObjectTable.ContainsKey( text ) ) obj = m_toObjectTable[text];
				return obj;
			}
		}

		#endregion

		/// <summary>
		/// One parsed line: ObjectType comes from its key and Elements holds all columns, with the
		/// key at [0]. IsUpdate and UpdateIndex are scratch fields that each update pass sets on
		/// its own items before applying them: true means replace the element at UpdateIndex, false
		/// means append.
		/// </summary>
		public class TextItem
		{
			public PmxObject ObjectType { get; set; }
			public string[] Elements { get; set; }
			public bool IsUpdate { get; set; }
			public int UpdateIndex { get; set; }

			/// <summary>
			/// Comment, empty and unknown-key lines are dropped. The rest keep their text order,
			/// which the update passes rely on when they assign indices to new elements.
			/// </summary>
			public static List<TextItem> CreateItemList( string[] lines )
			{
				List<TextItem> list = new List<TextItem>( lines.Length );
				for( int i = 0; i < lines.Length; i++ )
				{
					TextItem t = new TextItem();
					t.Elements = SplitCSV( lines[i] );
					if( t.Elements != null && t.Elements.Length >= 1 )
					{
						t.ObjectType = Key.GetKeyObject( t.Elements[0] );
						if( t.ObjectType != PmxObject.None ) list.Add( t );
					}
				}
				return list;
			}
			/// <summary>
			/// Filters lazily; callers take ToArray so each pass works on a fixed snapshot of its
			/// kind.
			/// </summary>
			public static IEnumerable<TextItem> EnumItems( List<TextItem> list, PmxObject obj )
			{
				foreach( var t in list ) if( t.ObjectType == obj ) yield return t;
			}
		}

		#endregion

		//------------------------------------------------------------------------//
		//▼文字列⇒Pmx

		#region To_proc

		public static string GetText( string[] split, int n )
		{
			// Returns null instead of throwing when the column is missing, so callers can test for
			// an absent field.
			return ( split == null || split.Length < n + 1 ) ? null : split[n];
		}
		public static int GetValue( string[] split, int n, int init = -1 )
		{
			if( split == null || split.Length < n + 1 ) return init;
			int value = init;
			// A missing column, or one that is not a number, returns init.
			if( !int.TryParse( split[n], out value ) ) value = init;
			return value;
		}
		/// <summary>
		/// Column 1 is the element's own name on top-level lines and the owner's name on child
		/// lines such as Face, IKLink, offsets and NodeItem, so one helper serves both lookups. A
		/// line holding only its key gives an empty string, which every caller skips.
		/// </summary>
		public static string GetName( string[] split )
		{
			if( split.Length < 2 ) return "";
			return split[1];
		}

		#endregion


		#region Update

		/// <summary>
		/// PmxのHeader情報をlistを参照して更新する
		/// </summary>
		/// <param name="pmx"></param>
		/// <param name="list"></param>
		public static void UpdateHeader( Pmx pmx, List<TextItem> list )
		{
			// Every Header line is applied in order, so the last one that parses wins, and a line
			// that throws, for instance with too few columns, is skipped. Ver is set back to 2.0
			// after FromHeader, so the version column read by ToHeader does not last.
			TextItem[] items = TextItem.EnumItems( list, PmxObject.Header ).ToArray();
			if( items.Length <= 0 ) return;
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				try
				{
					PmxHeader header = ToHeader( item.Elements );
					pmx.Header.FromHeader( header );
					pmx.Header.Ver = 2.0f;
				}
				catch { continue; }
			}
		}
		public static void UpdateModelInfo( Pmx pmx, List<TextItem> list )
		{
			// As with the header, each ModelInfo line is applied in turn and the last one that
			// parses wins.
			TextItem[] items = TextItem.EnumItems( list, PmxObject.ModelInfo ).ToArray();
			if( items.Length <= 0 ) return;
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				try
				{
					PmxModelInfo info = ToModelInfor( item.Elements );
					pmx.ModelInfo.FromModelInfo( info );
				}
				catch { continue; }
			}
		}
		/// <summary>
		/// Vertices are matched by the index in column 1, not by name. An index below the current
		/// count replaces that vertex; any other non-negative index appends, in text order. Lines
		/// with a negative or unreadable index are dropped.
		/// </summary>
		public static void UpdateVertex( Pmx pmx, List<TextItem> list )
		{
			TextItem[] items = TextItem.EnumItems( list, PmxObject.Vertex ).ToArray();
			if( items.Length <= 0 ) return;

			List<TextItem> validList = new List<TextItem>();
			int count = pmx.VertexList.Count;
			//検索用個別テーブルの作成
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.Vertex )
				{
					int ix = GetVertexIndex( item.Elements );
					if( ix >= 0 )
					{
						if( ix < count )
						{
							item.IsUpdate = true;
							item.UpdateIndex = ix;
						}else{
							item.IsUpdate = false;
							count++;
						}
						validList.Add( item );
					}
				}
			}
			if( validList.Count <= 0 ) return;

			//ボーンの情報でテーブルを作成
			Dictionary<string, int> bxTable = PmdProc.ListToTable( pmx.BoneList, ix => pmx.BoneList[ix].Name );

			//並び替え
			//Vertexは参照の必要が無い
			//並び順は出現順のまままとめて処理する

			//Add
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					// Weight bone names are looked up in a table built from the bone list as it is
					// now, which is why UpdateToPmx runs UpdateBone first. A line that throws, for
					// example because it is short of columns, is skipped.
					PmxVertex vertex = ToVertex( item.Elements, bxTable );
					if( item.IsUpdate ) pmx.VertexList[item.UpdateIndex] = vertex;
					else pmx.VertexList.Add( vertex );
				}
				catch { continue; }
			}
		}

		/// <summary>
		/// Materials are matched by name: a known name replaces the material at its index, and a
		/// new name gets the next index and is appended. Because mxTable then holds the new names
		/// too, the Face pass that follows can put faces on materials added by the same text.
		/// </summary>
		public static void UpdateMaterial( Pmx pmx, List<TextItem> list, bool face = true )
		{
			TextItem[] items = TextItem.EnumItems( list, PmxObject.Material ).ToArray();
			if( items.Length <= 0 ) return;
			//検索用個別テーブルの作成
			Dictionary<string, int> mxTable = PmdProc.ListToTable( pmx.MaterialList, ix => pmx.MaterialList[ix].Name );

			//並び替え
			//Faceのテーブルも合わせて作るので順序は出現順序を保つ！

			//Update判定
			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.Material )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						//同名を確保するとき上手く動くように、先にItemの確保、次にテーブル確保の順番を護る
						if( mxTable.ContainsKey( name ) )
						{
							item.IsUpdate = true;
							item.UpdateIndex = mxTable[name];
						}else{
							item.IsUpdate = false;
							// Keys.Count is the index the material will get when appended, as long
							// as the table has one entry per existing material. For example, with
							// 5 materials, new names X then Y get 5 and 6. A second line named X
							// then finds X in the table and replaces index 5 after X has been
							// appended.
							mxTable.Add( name, mxTable.Keys.Count );
						}
						validList.Add( item );
					}
				}
			}

			//Add
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					PmxMaterial material = ToMaterial( item.Elements );
					if( item.IsUpdate )
					{
						//MaterialIndex対応の為、面数だけは残しておく
						material.FaceCount = pmx.MaterialList[item.UpdateIndex].FaceCount;
						pmx.MaterialList[item.UpdateIndex] = material;
					}else pmx.MaterialList.Add( material );
				}
				catch { continue; }
			}
			// With face false, Face lines are left unapplied.
			if( face ) UpdateFace( pmx, list, mxTable );
		}
		/// <summary>
		/// Collects each distinct material named by a Face line, matched against mxTable so that
		/// just-added materials count, then merges each one's faces using a single index-to-vertex
		/// table. Face lines naming an unknown material are ignored, and nothing runs when no line
		/// matches.
		/// </summary>
		public static void UpdateFace( Pmx pmx, List<TextItem> list, Dictionary<string, int> mxTable )
		{
			TextItem[] items = TextItem.EnumItems( list, PmxObject.Face ).ToArray();
			if( items.Length <= 0 ) return;
			Dictionary<PmxMaterial, int> mTable = new Dictionary<PmxMaterial, int>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.Face )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) && mxTable.ContainsKey( name ) )
					{
						int ix = mxTable[name];
						if( PmdProc.IsInRange( pmx.MaterialList, ix ) )
						{
							var m = pmx.MaterialList[ix];
							if( !mTable.ContainsKey( m ) ) mTable.Add( m, ix );
						}
					}
				}
			}
			if( mTable.Count <= 0 ) return;
			// CreateMaterialFace runs before any FaceList changes, and NormalizeFace(null) runs
			// once after all materials are done. The index table turns the vertex numbers in Face
			// lines back into vertex objects, so vertices must already be updated, as UpdateToPmx
			// arranges by running Vertex before Material.
			pmx.CreateMaterialFace();
			PmxObjectIndexManager pim = new PmxObjectIndexManager();
			pim.CreateTable_IxToRef( pmx, PmxObjectIndexManager.ObjectType.Vertex );
			foreach( var m in mTable.Keys ) UpdateFace( m, items, mxTable, pim.IxVertexTable );
			pmx.NormalizeFace( null );
		}
		/// <summary>
		/// Applies the same replace-or-append rule as UpdateVertex to the face index in column 2,
		/// against this material's FaceList. For example, with 4 faces, lines for faces 2 and 9
		/// replace face 2 and append one face at 4. With parent true, only lines naming this
		/// material are used; with false, every Face line is taken.
		/// </summary>
		public static void UpdateFace( PmxMaterial material, TextItem[] faces, Dictionary<string, int> mxTable, Dictionary<int, PmxVertex> xvTable, bool parent = true )
		{
			List<TextItem> validList = new List<TextItem>();
			int count = material.FaceList.Count;
			//Faceのテーブルは作っていない！
			for( int i = 0; i < faces.Length; i++ )
			{
				TextItem item = faces[i];
				if( item.ObjectType == PmxObject.Face )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						if( parent && material.Name != name ) continue;
						int ix = -1;
						if( !int.TryParse( item.Elements[2], out ix ) ) ix = -1; //[2]はIndex
						if( ix >= 0 )
						{
							if( ix < count )
							{
								item.IsUpdate = true;
								item.UpdateIndex = ix;
							}else{
								item.IsUpdate = false;
								count++;
							}
							validList.Add( item );
						}
					}
				}
			}
			//Add
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					// Corners resolve through xvTable; a line that throws is skipped without
					// shifting any other face.
					PmxFace face = ToFace( item.Elements, xvTable );
					if( item.IsUpdate ) material.FaceList[item.UpdateIndex] = face;
					else material.FaceList.Add( face );
				}
				catch { continue; }
			}
		}

		/// <summary>
		/// Bones are matched by name, like materials. The table is extended with every new name
		/// before any line is converted, so ToBone can resolve a parent, tail, append parent or IK
		/// target that is defined further down the same text.
		/// </summary>
		public static void UpdateBone( Pmx pmx, List<TextItem> list, bool link = true )
		{
			TextItem[] items = TextItem.EnumItems( list, PmxObject.Bone ).ToArray();
			if( items.Length <= 0 ) return;
			//検索用個別テーブルの作成
			Dictionary<string, int> bxTable = PmdProc.ListToTable( pmx.BoneList, ix => pmx.BoneList[ix].Name );

			//並び替え
			//Boneを参照する物があるため、出現順に並び替える
			//また、IKLink情報もBone参照のため、IKLink情報で改めて並び替える

			//Update判定
			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.Bone )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						//同名を確保するときのためにItemの確保、テーブルの確保の順
						if( bxTable.ContainsKey( name ) )
						{
							item.IsUpdate = true;
							item.UpdateIndex = bxTable[name];
						}else{
							item.IsUpdate = false;
							// For example, with bones A, B and C and text lines B, D and E: B
							// replaces index 1, D and E are given 3 and 4 and appended in that
							// order, and a bone whose parent column names E gets parent 4 even
							// though E is converted later.
							bxTable.Add( name, bxTable.Keys.Count );
						}
						validList.Add( item );
					}
				}
			}

			//Add(IKLinkを除く)
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					PmxBone bone = ToBone( item.Elements, bxTable );
					//IKLinkは無視してAdd
					if( item.IsUpdate ) pmx.BoneList[item.UpdateIndex] = bone;
					else pmx.BoneList.Add( bone );
				}
				// A new line that cannot be read still fills the index reserved for its name, so
				// the names after it keep their own indices.
				catch { if( !item.IsUpdate ) pmx.BoneList.Add( new PmxBone { Name = GetName( item.Elements ) } ); continue; }
			}
			// With link false, IKLink lines are left unapplied.
			if( link ) UpdateIKLink( pmx, list, bxTable );
		}
		/// <summary>
		/// Finds each distinct bone named as owner by an IKLink line, including bones appended just
		/// before, and merges that bone's links. Lines that name an unknown owner are dropped.
		/// </summary>
		public static void UpdateIKLink( Pmx pmx, List<TextItem> list, Dictionary<string, int> bxTable )
		{
			TextItem[] links = TextItem.EnumItems( list, PmxObject.IKLink ).ToArray();
			if( links.Length <= 0 ) return;
			//親になる可能性のBoneをボーン名で引けるようにリストアップ
			//ここではIKLinkどうしなので、重複等はあり得ない
			Dictionary<PmxBone, int> bTable = new Dictionary<PmxBone, int>();
			for( int i = 0; i < links.Length; i++ )
			{
				TextItem item = links[i];
				if( item.ObjectType == PmxObject.IKLink )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) && bxTable.ContainsKey( name ) )
					{
						int ix = bxTable[name];
						if( PmdProc.IsInRange( pmx.BoneList, ix ) )
						{
							var b = pmx.BoneList[ix];
							if( !bTable.ContainsKey( b ) ) bTable.Add( b, ix );
						}
					}
				}
			}
			foreach( var b in bTable.Keys ) UpdateIKLink( b, links, bxTable );
		}
		/// <summary>
		/// Links are keyed by the bone they point to: ixTable maps a link-bone index to its
		/// position in LinkList. A line whose link bone is already present replaces that link;
		/// otherwise the line is appended. For example, links to bones 7 and 9 plus lines for 9 and
		/// 12 replace position 1 and append at 2. Lines with an unknown link-bone name are skipped.
		/// </summary>
		public static void UpdateIKLink( PmxBone bone, TextItem[] links, Dictionary<string, int> bxTable, bool parent = true )
		{
			Dictionary<int, int> ixTable = PmdProc.ListToTable( bone.IK.LinkList, ix => bone.IK.LinkList[ix].Bone );
			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < links.Length; i++ )
			{
				TextItem item = links[i];
				if( item.ObjectType == PmxObject.IKLink )
				{
					string parent_name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( parent_name ) )
					{
						if( parent && bone.Name != parent_name ) continue;
						string name = GetText( item.Elements, 2 ); //[1]は親name,[2]はボーンname
						//同名を確保するときのためにItemの確保、テーブルの確保の順
						//指定したIKLinkの名称がリストに入っていて
						//なおかつhash化で同じ名称が入っていない時
						if( name != null && bxTable.ContainsKey( name ) ){
							int ix = bxTable[name];
							if( ixTable.ContainsKey( ix ) )
							{
								item.IsUpdate = true;
								item.UpdateIndex = ixTable[ix];
							}else{
								item.IsUpdate = false;
								ixTable.Add( ix, ixTable.Keys.Count );
							}
							validList.Add( item );
						}
					}
				}
			}

			//ここでの処理の多くは上と同じ

			//Add
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					PmxIK.IKLink iklink = ToIKLink( item.Elements, bxTable );
					if( item.IsUpdate ) bone.IK.LinkList[item.UpdateIndex] = iklink;
					else bone.IK.LinkList.Add( iklink );
				}
				catch { continue; }
			}
		}

		/// <summary>
		/// Morphs are matched by name with the same reserve-then-append rule as bones, including
		/// the empty placeholder morph added when a new line fails to parse. The indices handed out
		/// in mxTable therefore stay in step with MorphList for the offset pass and for group
		/// morphs that name later morphs.
		/// </summary>
		public static void UpdateMorph( Pmx pmx, List<TextItem> list, bool offset = true )
		{
			TextItem[] items = TextItem.EnumItems( list, PmxObject.Morph ).ToArray();
			if( items.Length <= 0 ) return;
			//検索用個別テーブルの作成
			Dictionary<string, int> mxTable = PmdProc.ListToTable( pmx.MorphList, ix => pmx.MorphList[ix].Name );

			//並び替え
			//Morphの参照先はBoneとMaterialとMorph
			//Boneを参照する物があるため、出現順に並び替える
			//GroupMorph用情報も合わせて並び替え

			//Update判定
			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.Morph )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						if( mxTable.ContainsKey( name ) )
						{
							item.IsUpdate = true;
							item.UpdateIndex = mxTable[name];
						}else{
							item.IsUpdate = false;
							mxTable.Add( name, mxTable.Keys.Count );
						}
						validList.Add( item );
					}
				}
			}

			//Add
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					PmxMorph morph = ToMorph( item.Elements );
					if( item.IsUpdate ) pmx.MorphList[item.UpdateIndex] = morph;
					else pmx.MorphList.Add( morph );
				}
				catch { if( !item.IsUpdate ) pmx.MorphList.Add( new PmxMorph { Name = GetName( item.Elements ) } ); continue; }
			}
			// With offset false, offset lines are left unapplied.
			if( offset ) UpdateMorphOffset( pmx, list, mxTable );
		}
		/// <summary>
		/// For one offset kind, GetData gathers the distinct morphs named by that kind's lines.
		/// Only when at least one matches does it run the optional init action, then it hands every
		/// line of that kind to the add action for each morph. The add actions filter lines by
		/// owner name themselves.
		/// </summary>
		public static void UpdateMorphOffset( Pmx pmx, List<TextItem> list, Dictionary<string, int> mxTable )
		{
			//入れ子にすると捗ると思われるので
			//面倒くさいけどプロシージャとしてまとめる
			Action<PmxObject, Action<PmxMorph, TextItem[]>, Action> GetData = ( obj, add, init ) => {
				TextItem[] items = TextItem.EnumItems( list, obj ).ToArray();
				if( items.Length > 0 )
				{
					Dictionary<PmxMorph, int> mTable = new Dictionary<PmxMorph, int>();
					for( int i = 0; i < items.Length; i++ )
					{
						TextItem item = items[i];
						if( item.ObjectType == obj )
						{
							string name = GetName( item.Elements );
							if( !string.IsNullOrEmpty( name ) && mxTable.ContainsKey( name ) )
							{
								int ix = mxTable[name];
								if( PmdProc.IsInRange( pmx.MorphList, ix ) )
								{
									var m = pmx.MorphList[ix];
									if( !mTable.ContainsKey( m ) ) mTable.Add( m, ix );
								}
							}
						}
					}
					if( mTable.Count > 0 )
					{
						if( init != null ) init();
						foreach( var m in mTable.Keys ) add( m, items );
					}
				}
			};
			GetData( PmxObject.VertexMorph, ( m, items ) => UpdateVertexMorph( m, items ), null );
			GetData( PmxObject.UVMorph, ( m, items ) => UpdateUVMorph( m, items ), null );

			// The bone and material name tables are built only when some morph receives bone or
			// material offsets, and from the lists as the earlier passes left them. The add
			// lambdas capture the variables themselves, so they see the table that init assigns
			// just before they run.
			Dictionary<string, int> bxTable = null;
			Action init_bxTable = () => {
				if( bxTable == null ) bxTable = PmdProc.ListToTable( pmx.BoneList, ix => pmx.BoneList[ix].Name );
			};
			GetData( PmxObject.BoneMorph, ( m, items ) => UpdateBoneMorph( m, items, bxTable ), init_bxTable );

			Dictionary<string, int> mtxTable = null;
			Action init_mtxTable = () => {
				if( mtxTable == null ) mtxTable = PmdProc.ListToTable( pmx.MaterialList, ix => pmx.MaterialList[ix].Name );
			};
			GetData( PmxObject.MaterialMorph, ( m, items ) => UpdateMaterialMorph( m, items, mtxTable ), init_mtxTable );

			// Group offsets resolve names against mxTable, which already holds the morphs added by
			// UpdateMorph.
			GetData( PmxObject.GroupMorph, ( m, items ) => UpdateGroupMorph( m, items, mxTable ), null );
		}
		/// <summary>
		/// Collects the morphs named by VertexMorph lines, then hands the full set of VertexMorph
		/// items to each entry of mList for merging.
		/// </summary>
		public static void UpdateVertexMorph( Pmx pmx, List<TextItem> list, Dictionary<string, int> mxTable )
		{
			TextItem[] items = TextItem.EnumItems( list, PmxObject.VertexMorph ).ToArray();
			if( items.Length <= 0 ) return;

			//Offset対象候補となるMorphを全て抽出
			List<PmxMorph> mList = new List<PmxMorph>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.VertexMorph )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) && mxTable.ContainsKey( name ) )
					{
						int ix = mxTable[name];
						if( PmdProc.IsInRange( pmx.MorphList, ix ) ) mList.Add( pmx.MorphList[ix] );
					}
				}
			}
			for( int i = 0; i < mList.Count; i++ ) UpdateVertexMorph( mList[i], items );
		}
		/// <summary>
		/// Offsets are only appended, never matched against existing ones, and a morph whose kind
		/// is not vertex ignores the lines. With parent false, every VertexMorph line is added to
		/// this morph.
		/// </summary>
		public static void UpdateVertexMorph( PmxMorph morph, TextItem[] items, bool parent = true )
		{
			//VertexMorph判定
			if( !morph.IsVertex ) return;

			//VertexMorph化した条件で、Morph用意が不要とみなし、
			//判定とOffset追加を同時に行う
			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.VertexMorph )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						if( parent && morph.Name != name ) continue;
						validList.Add( item );
					}
				}
			}

			//Add
			//ここではValidを元にしてループを回す
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					PmxVertexMorph offset = ToVertexMorph( item.Elements );
					morph.OffsetList.Add( offset );
				}
				catch { continue; }
			}
		}
		/// <summary>
		/// Same rules as UpdateVertexMorph for morphs whose IsUV flag is true; each offset carries
		/// four components.
		/// </summary>
		public static void UpdateUVMorph( PmxMorph morph, TextItem[] items, bool parent = true )
		{
			//UVMorph判定
			if( !morph.IsUV ) return;

			//UVMorph化した条件で、Morph用意が不要とみなし、
			//判定とOffset追加を同時に行う
			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.UVMorph )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						if( parent && morph.Name != name ) continue;
						validList.Add( item );
					}
				}
			}

			//Add
			//ここではValidを元にしてループを回す
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					PmxUVMorph offset = ToUVMorph( item.Elements );
					morph.OffsetList.Add( offset );
				}
				catch { continue; }
			}
		}
		/// <summary>
		/// Same rules as UpdateVertexMorph for bone morphs; bone names resolve through bxTable, and
		/// an unknown name leaves the offset with index -1.
		/// </summary>
		public static void UpdateBoneMorph( PmxMorph morph, TextItem[] items, Dictionary<string, int> bxTable, bool parent = true )
		{
			//BoneMorph判定
			if( !morph.IsBone ) return;

			//BoneMorph化した条件で、Morph用意が不要とみなし、
			//判定とOffset追加を同時に行う
			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.BoneMorph )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						if( parent && morph.Name != name ) continue;
						validList.Add( item );
					}
				}
			}

			//Add
			//ここではValidを元にしてループを回す
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					PmxBoneMorph offset = ToBoneMorph( item.Elements, bxTable );
					morph.OffsetList.Add( offset );
				}
				catch { continue; }
			}
		}
		/// <summary>
		/// Same rules as UpdateVertexMorph for material morphs. Here mxTable is the material name
		/// table from UpdateMorphOffset, not the morph table that shares its parameter name
		/// elsewhere.
		/// </summary>
		public static void UpdateMaterialMorph( PmxMorph morph, TextItem[] items, Dictionary<string, int> mxTable, bool parent = true )
		{
			//MaterialMorph判定
			if( !morph.IsMaterial ) return;

			//MaterialMorph化した条件で、Morph用意が不要とみなし、
			//判定とOffset追加を同時に行う
			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.MaterialMorph )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						if( parent && morph.Name != name ) continue;
						validList.Add( item );
					}
				}
			}

			//Add
			//ここではValidを元にしてループを回す
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					PmxMaterialMorph offset = ToMaterialMorph( item.Elements, mxTable );
					morph.OffsetList.Add( offset );
				}
				catch { continue; }
			}
		}
		/// <summary>
		/// Same rules as UpdateVertexMorph for group morphs; mxTable is the morph name table, so a
		/// member may be a morph added by the same text.
		/// </summary>
		public static void UpdateGroupMorph( PmxMorph morph, TextItem[] items, Dictionary<string, int> mxTable, bool parent = true )
		{
			//GroupMorph判定
			if( !morph.IsGroup ) return;

			//GroupMorph化した条件で、Morph用意が不要とみなし、
			//判定とOffset追加を同時に行う
			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.GroupMorph )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						if( parent && morph.Name != name ) continue;
						validList.Add( item );
					}
				}
			}

			//Add
			//ここではValidを元にしてループを回す
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					PmxGroupMorph offset = ToGroupMorph( item.Elements, mxTable );
					morph.OffsetList.Add( offset );
				}
				catch { continue; }
			}
		}

		/// <summary>
		/// Nodes are matched by name. A replaced system node keeps its object and only has its
		/// element list swapped for the parsed node's; any other node is replaced whole. ToNode
		/// reads only names, so element content comes from the NodeItem pass that follows.
		/// </summary>
		public static void UpdateNode( Pmx pmx, List<TextItem> list, bool element = true )
		{
			TextItem[] items = TextItem.EnumItems( list, PmxObject.Node ).ToArray();
			if( items.Length <= 0 ) return;
			//検索用個別テーブルの作成
			Dictionary<string, int> nxTable = PmdProc.ListToTable( pmx.NodeList, ix => pmx.NodeList[ix].Name );

			//並び替え
			//特に参照関係は無い
			//Nodeの中に順番に関連するものがあるが、後からAddするのでできない
			//(Chech!)結局、特別寄せる処理はいらなかったし、順番も変わらなかった

			//Update判定
			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.Node )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						//同名を確保するときのためにItemの確保、テーブルの確保の順
						if( nxTable.ContainsKey( name ) )
						{
							item.IsUpdate = true;
							item.UpdateIndex = nxTable[name];
						}else{
							item.IsUpdate = false;
							nxTable.Add( name, nxTable.Keys.Count );
						}
						validList.Add( item );
					}
				}
			}

			//Add
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					PmxNode node = ToNode( item.Elements );
					if( item.IsUpdate ){
						if( pmx.NodeList[item.UpdateIndex].SystemNode )
						{
							pmx.NodeList[item.UpdateIndex].ElementList.Clear();
							pmx.NodeList[item.UpdateIndex].ElementList.AddRange( node.ElementList );
						}else{
							pmx.NodeList[item.UpdateIndex] = node;
						}
					}else pmx.NodeList.Add( node );
				}
				catch { continue; }
			}

			//初期値で入ってきた場合に備えてSystemNodeの修正
			pmx.UpdateSystemNode();

			//Morph用テーブル, Bone用テーブルを作る
			if( element )
			{
				// Both tables are built here, after UpdateBone and UpdateMorph have run in
				// UpdateToPmx, so node items can name bones and morphs added by the same text.
				Dictionary<string, int> bxTable = PmdProc.ListToTable( pmx.BoneList, ix => pmx.BoneList[ix].Name );
				Dictionary<string, int> mxTable = PmdProc.ListToTable( pmx.MorphList, ix => pmx.MorphList[ix].Name );
				UpdateNodeElement( pmx, list, bxTable, mxTable );
			}
		}
		/// <summary>
		/// nxTable is rebuilt from NodeList after the node pass, so items can attach to nodes that
		/// the same text added. Items naming an unknown node are dropped.
		/// </summary>
		public static void UpdateNodeElement( Pmx pmx, List<TextItem> list, Dictionary<string, int> bxTable, Dictionary<string, int> mxTable )
		{
			TextItem[] items = TextItem.EnumItems( list, PmxObject.NodeElement ).ToArray();
			if( items.Length <= 0 ) return;
			//検索用個別テーブルの作成
			Dictionary<string, int> nxTable = PmdProc.ListToTable( pmx.NodeList, ix => pmx.NodeList[ix].Name );

			//Update判定は行わないことにする

			//並び替え
			//特に参照関係は無い

			//引用数の多いNodeを持つリストのうち、そのNodeを持たないリストにのみ使うから
			//UpdateNodeを行ってから、さらにこのNodeElementを検索して回した方が処理が捗ると思われる
			Dictionary<PmxNode, int> nTable = new Dictionary<PmxNode, int>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.NodeElement )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) && nxTable.ContainsKey( name ) )
					{
						int ix = nxTable[name];
						if( PmdProc.IsInRange( pmx.NodeList, ix ) )
						{
							var n = pmx.NodeList[ix];
							if( !nTable.ContainsKey( n ) ) nTable.Add( n, ix );
						}
					}
				}
			}
			foreach( var n in nTable.Keys ) UpdateNodeElement( n, items, bxTable, mxTable );
		}
		/// <summary>
		/// techk and mechk hold the bone and morph indices already in the node, and only their keys
		/// are read. A line is skipped when its target is already there or was added by an earlier
		/// line, so each bone or morph appears at most once per node. Type 0 means bone and 1
		/// morph; any other type, or an unknown name, skips the line.
		/// </summary>
		public static void UpdateNodeElement( PmxNode node, TextItem[] items, Dictionary<string, int> bxTable, Dictionary<string, int> mxTable, bool parent = true )
		{
			Dictionary<int, int> techk = new Dictionary<int, int>();
			Dictionary<int, int> mechk = new Dictionary<int, int>();
			for( int i = 0; i < node.ElementList.Count; i++ )
			{
				var el = node.ElementList[i];
				if( el.ElementType == PmxNode.ElementType.Bone )
				{
					if( !techk.ContainsKey( el.Index ) ) techk.Add( el.Index, i );
				}else if( el.ElementType == PmxNode.ElementType.Morph )
				{
					if( !mechk.ContainsKey( el.Index ) ) mechk.Add( el.Index, i );
				}
			}

			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.NodeElement )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						if( parent && node.Name != name ) continue;
						int type = GetValue( item.Elements, 2, -1 ); //[2]=タイプ
						string pname = GetText( item.Elements, 3 ); //[3]=parentname
						if( !string.IsNullOrEmpty( pname ) )
						{
							if( type == 0 )
							{
								if( !bxTable.ContainsKey( pname ) ) continue;
								int ix = bxTable[pname];
								if( techk.ContainsKey( ix ) ) continue;
								techk.Add( ix, 0 );
							}else if( type == 1 )
							{
								if( !mxTable.ContainsKey( pname ) ) continue;
								int ix = mxTable[pname];
								if( mechk.ContainsKey( ix ) ) continue;
								mechk.Add( ix, 0 );
							}else continue;
							validList.Add( item );
						}
					}
				}
			}
			//Add
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					// New elements go after the existing ones, in text order; nothing is replaced
					// or removed.
					PmxNode.NodeElement el = ToNodeElement( item.Elements, bxTable, mxTable );
					node.ElementList.Add( el );
				}
				catch { continue; }
			}
		}

		/// <summary>
		/// Bodies are matched by name and replaced or appended like bones, but a new line that
		/// fails to parse adds no placeholder. The related bone resolves against the bone list as
		/// updated, which is why UpdateToPmx runs UpdateBone earlier.
		/// </summary>
		public static void UpdateBody( Pmx pmx, List<TextItem> list, bool link = true )
		{
			TextItem[] items = TextItem.EnumItems( list, PmxObject.Body ).ToArray();
			if( items.Length <= 0 ) return;
			//検索用個別テーブルの作成
			Dictionary<string, int> bdxTable = PmdProc.ListToTable( pmx.BodyList, ix => pmx.BodyList[ix].Name );

			//並び替え
			//Bodyを参照する物があるため、出現順に並び替える
			//……と思ったけど、Jointでの参照テーブルは取らないことにした

			//Update判定
			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.Body )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						//同名を確保するときのためにItemの確保、テーブルの確保の順
						if( bdxTable.ContainsKey( name ) )
						{
							item.IsUpdate = true;
							item.UpdateIndex = bdxTable[name];
						}else{
							item.IsUpdate = false;
							bdxTable.Add( name, bdxTable.Keys.Count );
						}
						validList.Add( item );
					}
				}
			}
			if( validList.Count <= 0 ) return;

			//Boneの情報でテーブルを作成
			Dictionary<string, int> bxTable = PmdProc.ListToTable( pmx.BoneList, ix => pmx.BoneList[ix].Name );

			//Add
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					PmxBody body = ToBody( item.Elements, bxTable );
					if( item.IsUpdate ) pmx.BodyList[item.UpdateIndex] = body;
					else pmx.BodyList.Add( body );
				}
				catch { continue; }
			}
		}
		/// <summary>
		/// Joints are matched by name like bodies. Body names resolve against a table built from
		/// BodyList after UpdateBody, so a joint can connect bodies added by the same text.
		/// </summary>
		public static void UpdateJoint( Pmx pmx, List<TextItem> list, bool link = true )
		{
			TextItem[] items = TextItem.EnumItems( list, PmxObject.Joint ).ToArray();
			if( items.Length <= 0 ) return;
			//検索用個別テーブルの作成
			Dictionary<string, int> jxTable = PmdProc.ListToTable( pmx.JointList, ix => pmx.JointList[ix].Name );

			//並び替え
			//JointがBodyを参照している

			//Update判定
			List<TextItem> validList = new List<TextItem>();
			for( int i = 0; i < items.Length; i++ )
			{
				TextItem item = items[i];
				if( item.ObjectType == PmxObject.Joint )
				{
					string name = GetName( item.Elements );
					if( !string.IsNullOrEmpty( name ) )
					{
						//同名を確保するときのためにItemの確保、テーブルの確保の順
						if( jxTable.ContainsKey( name ) )
						{
							item.IsUpdate = true;
							item.UpdateIndex = jxTable[name];
						}else{
							item.IsUpdate = false;
							jxTable.Add( name, jxTable.Keys.Count );
						}
						validList.Add( item );
					}
				}
			}
			if( validList.Count <= 0 ) return;

			//Bodyの情報でテーブルを作成
			Dictionary<string, int> bdxTable = PmdProc.ListToTable( pmx.BodyList, ix => pmx.BodyList[ix].Name );

			//Add
			for( int i = 0; i < validList.Count; i++ )
			{
				TextItem item = validList[i];
				try
				{
					PmxJoint joint = ToJoint( item.Elements, bdxTable );
					if( item.IsUpdate ) pmx.JointList[item.UpdateIndex] = joint;
					else pmx.JointList.Add( joint );
				}
				catch { continue; }
			}
		}

		/// <summary>
		/// Merges text lines into pmx for one element kind, or for every kind when obj is
		/// PmxObject.Pmx. Child kinds such as Face or IKLink have no branch of their own: their
		/// lines are applied by the owner's pass, so passing one of them alone changes nothing.
		/// </summary>
		public static void UpdateToPmx( Pmx pmx, string[] lines, PmxObject obj )
		{
			// Null or empty input and PmxObject.None do nothing.
			if( lines == null || lines.Length <= 0 ) return;
			if( obj == PmxObject.None ) return;
			bool pmxall = ( obj == PmxObject.Pmx );
			
			// Lines are parsed once and the same item list goes to every pass; each pass takes its
			// own kind and, through its child pass, the child kinds.
			var list = TextItem.CreateItemList( lines );
			if( pmxall || obj == PmxObject.Header ) UpdateHeader( pmx, list );
			if( pmxall || obj == PmxObject.ModelInfo ) UpdateModelInfo( pmx, list );
			if( pmxall || obj == PmxObject.Bone ) UpdateBone( pmx, list ); //Vertexより先に置く
			if( pmxall || obj == PmxObject.Vertex ) UpdateVertex( pmx, list );
			if( pmxall || obj == PmxObject.Body ) UpdateBody( pmx, list ); //Jointより先に置く
			if( pmxall || obj == PmxObject.Joint ) UpdateJoint( pmx, list );
			if( pmxall || obj == PmxObject.Material ) UpdateMaterial( pmx, list ); //Morphより先に置く
			if( pmxall || obj == PmxObject.Morph ) UpdateMorph( pmx, list );
			if( pmxall || obj == PmxObject.Node ) UpdateNode( pmx, list ); //Morph/Bone参照なので後に置く
		}


		#endregion

		//------------------------------------------------------------------------//

		#region proc

		#region header

		/// <summary>
		/// HeaderLine
		/// </summary>
		public static PmxHeader ToHeader( string[] split )
		{
			// Columns 1 to 3 hold version, encoding and additional UV count. A failed int.TryParse
			// leaves 0, so a non-numeric encoding reads as 0 and is accepted. An encoding other
			// than 0 or 1, or a UV count outside 0 to 4, keeps the value of the new PmxHeader. A
			// line with fewer than 4 columns throws.
			PmxHeader header = new PmxHeader( 2.0f );
			int n = 1;
			float ver;
			float.TryParse( split[n++], out ver );
			header.Ver = ver;
			int bufint;
			int.TryParse( split[n++], out bufint );
			if( bufint == 0 || bufint == 1 ) header.ElementFormat.StringEnc = (PmxElementFormat.StringEncType)bufint;
			int.TryParse( split[n++], out bufint );
			if( 0 <= bufint && bufint <= 4 ) header.ElementFormat.UVACount = bufint;
			return header;
		}
		/// <summary>
		/// ModelInfoLine
		/// </summary>
		public static PmxModelInfo ToModelInfor( string[] split )
		{
			// Reverses ModelInfoToText: names are taken as they are, and comments go through
			// Regex.Unescape. A line with fewer than 5 columns throws.
			PmxModelInfo info = new PmxModelInfo();
			int n = 1;
			info.ModelName = split[n++];
			info.ModelNameE = split[n++];
			info.Comment = Regex.Unescape( split[n++] );
			info.CommentE = Regex.Unescape( split[n++] );
			return info;
		}

		#endregion

		//------------------------------------------------------------------------//

		#region vertex

		/// <summary>
		/// VertexLineから頂点Indexを取る
		/// </summary>
		public static int GetVertexIndex( string[] split )
		{
			int vx = -1;
			// A line with no index column, or one that is not a number, gives -1, and UpdateVertex
			// skips it.
			if( split.Length < 2 ) return vx;
			if( !int.TryParse( split[1], out vx ) ) vx = -1;
			return vx;
		}
		/// <summary>
		/// VertexLineを演算して返す
		/// ボーン名からbxTableでリスト番号を取る
		/// 存在しない場合は-1
		/// </summary>
		/// <param name="split"></param>
		/// <param name="bxTable"></param>
		/// <returns></returns>
		public static PmxVertex ToVertex( string[] split, Dictionary<string, int> bxTable )
		{
			// Reads from column 2 on, in VertexToText order; column 1 was already taken as the
			// index by GetVertexIndex. float.TryParse writes straight into each field, so an
			// unreadable number becomes 0, and a line with fewer than 44 columns throws, which
			// UpdateVertex catches.
			PmxVertex vertex = new PmxVertex();
			int n = 2;
			float.TryParse( split[n++], out vertex.Position.X );
			float.TryParse( split[n++], out vertex.Position.Y );
			float.TryParse( split[n++], out vertex.Position.Z );
			float.TryParse( split[n++], out vertex.Normal.X );
			float.TryParse( split[n++], out vertex.Normal.Y );
			float.TryParse( split[n++], out vertex.Normal.Z );
			float.TryParse( split[n++], out vertex.UV.X );
			float.TryParse( split[n++], out vertex.UV.Y );
			for( int i = 0; i < 4; i++ )
			{
				float.TryParse( split[n++], out vertex.UVA[i].X );
				float.TryParse( split[n++], out vertex.UVA[i].Y );
				float.TryParse( split[n++], out vertex.UVA[i].Z );
				float.TryParse( split[n++], out vertex.UVA[i].W );
			}
			int cht;
			int.TryParse( split[n++], out cht );
			vertex.Deform = (PmxVertex.DeformType)cht;
			// SDEF is only ever set here, never cleared.
			if( vertex.Deform == PmxVertex.DeformType.SDEF ) vertex.SDEF = true;
			for( int i = 0; i < 4; i++ )
			{
				// Each weight's bone is resolved by name through bxTable, and a name not in the
				// table gives -1.
				string bxName = split[n++];
				vertex.Weight[i].Bone = bxTable.ContainsKey( bxName ) ? bxTable[bxName] : -1;
				float.TryParse( split[n++], out vertex.Weight[i].Value );
			}
			float.TryParse( split[n++], out vertex.C0.X );
			float.TryParse( split[n++], out vertex.C0.Y );
			float.TryParse( split[n++], out vertex.C0.Z );
			float.TryParse( split[n++], out vertex.R0.X );
			float.TryParse( split[n++], out vertex.R0.Y );
			float.TryParse( split[n++], out vertex.R0.Z );
			float.TryParse( split[n++], out vertex.R1.X );
			float.TryParse( split[n++], out vertex.R1.Y );
			float.TryParse( split[n++], out vertex.R1.Z );
			return vertex;
		}

		#endregion

		//------------------------------------------------------------------------//

		#region face

		/// <summary>
		/// FaceLineを演算して返す
		/// 頂点リストから参照
		/// </summary>
		public static PmxFace ToFace( string[] split, Dictionary<int, PmxVertex> xvTable )
		{
			// Columns 3 to 5 are vertex numbers; column 1 (material) and column 2 (face index)
			// were used by UpdateFace. A number missing from xvTable leaves that corner null, and
			// an unreadable number parses as 0 and is looked up as 0.
			PmxFace face = new PmxFace();
			int n = 3;
			int ix;
			int.TryParse( split[n++], out ix );
			face.V0 = xvTable.ContainsKey( ix ) ? xvTable[ix] : null;
			int.TryParse( split[n++], out ix );
			face.V1 = xvTable.ContainsKey( ix ) ? xvTable[ix] : null;
			int.TryParse( split[n++], out ix );
			face.V2 = xvTable.ContainsKey( ix ) ? xvTable[ix] : null;
			return face;
		}
		public static PmxMaterial ToMaterial( string[] split )
		{
			// Reads the 29 columns of MaterialToText in order. A flag column counts as set only
			// when it parses to exactly 1. Path columns are taken as plain text, and only the memo
			// goes through Regex.Unescape, mirroring the writer.
			PmxMaterial material = new PmxMaterial();
			int n = 1;
			material.Name = split[n++];
			material.NameE = split[n++];
			float.TryParse( split[n++], out material.Diffuse.Red );
			float.TryParse( split[n++], out material.Diffuse.Green );
			float.TryParse( split[n++], out material.Diffuse.Blue );
			float.TryParse( split[n++], out material.Diffuse.Alpha );
			float.TryParse( split[n++], out material.Specular.Red );
			float.TryParse( split[n++], out material.Specular.Green );
			float.TryParse( split[n++], out material.Specular.Blue );
			float.TryParse( split[n++], out material.Power );
			float.TryParse( split[n++], out material.Ambient.Red );
			float.TryParse( split[n++], out material.Ambient.Green );
			float.TryParse( split[n++], out material.Ambient.Blue );
			int cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			material.SetFlag( PmxMaterial.MaterialFlags.DrawBoth, cbuf == 1 );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			material.SetFlag( PmxMaterial.MaterialFlags.Shadow, cbuf == 1 );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			material.SetFlag( PmxMaterial.MaterialFlags.SelfShadowMap, cbuf == 1 );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			material.SetFlag( PmxMaterial.MaterialFlags.SelfShadow, cbuf == 1 );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			material.SetFlag( PmxMaterial.MaterialFlags.Edge, cbuf == 1 );
			float.TryParse( split[n++], out material.EdgeSize );
			float.TryParse( split[n++], out material.EdgeColor.Red );
			float.TryParse( split[n++], out material.EdgeColor.Green );
			float.TryParse( split[n++], out material.EdgeColor.Blue );
			float.TryParse( split[n++], out material.EdgeColor.Alpha );
			material.Tex = split[n++];
			material.Sphere = split[n++];
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			material.SphereMode = (PmxMaterial.SphereModeType)cbuf;
			material.Toon = split[n++];
			material.Memo = Regex.Unescape( split[n++] );
			return material;
		}

		#endregion

		//------------------------------------------------------------------------//

		#region bone

		/// <summary>
		/// BoneLineを演算して返す
		/// bxTableは、ボーン名から親等のindexを取るのに使う
		/// 対象一致無しは-1に自動修正、但し一致はあくまで名称
		/// </summary>
		public static PmxBone ToBone( string[] split, Dictionary<string, int> bxTable )
		{
			// Reads the 38 columns of BoneToText in order. Flags are set only when their column
			// parses to exactly 1. Each referenced bone name resolves through bxTable, which
			// UpdateBone has already extended with the names of bones still to be appended.
			PmxBone bone = new PmxBone();
			int n = 1;
			bone.Name = split[n++];
			bone.NameE = split[n++];
			int cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.Level = cbuf;
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.SetFlag( PmxBone.BoneFlags.AfterPhysics, cbuf == 1 );
			float.TryParse( split[n++], out bone.Position.X );
			float.TryParse( split[n++], out bone.Position.Y );
			float.TryParse( split[n++], out bone.Position.Z );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.SetFlag( PmxBone.BoneFlags.Rotation, cbuf == 1 );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.SetFlag( PmxBone.BoneFlags.Translation, cbuf == 1 );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.SetFlag( PmxBone.BoneFlags.IK, cbuf == 1 );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.SetFlag( PmxBone.BoneFlags.Visible, cbuf == 1 );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.SetFlag( PmxBone.BoneFlags.Enable, cbuf == 1 );
			string pxName = split[n++];
			bone.Parent = bxTable.ContainsKey( pxName ) ? bxTable[pxName] : -1;
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.SetFlag( PmxBone.BoneFlags.ToBone, cbuf == 1 );
			string tbName = split[n++];
			bone.To_Bone = bxTable.ContainsKey( tbName ) ? bxTable[tbName] : -1;
			float.TryParse( split[n++], out bone.To_Offset.X );
			float.TryParse( split[n++], out bone.To_Offset.Y );
			float.TryParse( split[n++], out bone.To_Offset.Z );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.SetFlag( PmxBone.BoneFlags.AppendRotation, cbuf == 1 );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.SetFlag( PmxBone.BoneFlags.AppendTranslation, cbuf == 1 );
			float.TryParse( split[n++], out bone.AppendRatio );
			string apxName = split[n++];
			bone.AppendParent = bxTable.ContainsKey( apxName ) ? bxTable[apxName] : -1;
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.SetFlag( PmxBone.BoneFlags.FixAxis, cbuf == 1 );
			float.TryParse( split[n++], out bone.Axis.X );
			float.TryParse( split[n++], out bone.Axis.Y );
			float.TryParse( split[n++], out bone.Axis.Z );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.SetFlag( PmxBone.BoneFlags.LocalFrame, cbuf == 1 );
			float.TryParse( split[n++], out bone.LocalX.X );
			float.TryParse( split[n++], out bone.LocalX.Y );
			float.TryParse( split[n++], out bone.LocalX.Z );
			float.TryParse( split[n++], out bone.LocalZ.X );
			float.TryParse( split[n++], out bone.LocalZ.Y );
			float.TryParse( split[n++], out bone.LocalZ.Z );
			// NormalizeLocal runs once both local axes are read.
			bone.NormalizeLocal();
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			bone.ExtKey = cbuf;
			string ikbxName = split[n++];
			// The IK target, loop count and angle are read for every bone, matching BoneToText,
			// which writes them for every bone whether or not it has the IK flag.
			bone.IK.Target = bxTable.ContainsKey( ikbxName ) ? bxTable[ikbxName] : -1;
			int.TryParse( split[n++], out bone.IK.LoopCount );
			float deg = 0;
			float.TryParse( split[n++], out deg );
			bone.IK.Angle = Q.D2R( deg );
			return bone;
		}

		/// <summary>
		/// IKLinkLineを演算して返す
		/// </summary>
		public static PmxIK.IKLink ToIKLink( string[] split, Dictionary<string, int> bxTable )
		{
			// Column 1 is the owner name that UpdateIKLink uses, so parsing starts at the
			// link-bone name in column 2. Limits are read as Low then High per axis, each through
			// Q.D2R.
			PmxIK.IKLink link = new PmxIK.IKLink();
			int n = 2;
			string bxname = split[n++];
			link.Bone = bxTable.ContainsKey( bxname ) ? bxTable[bxname] : -1;
			int cht = 0;
			int.TryParse( split[n++], out cht );
			link.IsLimit = ( cht == 1 );
			float deg = 0;
			float.TryParse( split[n++], out deg );
			link.Low.X = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			link.High.X = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			link.Low.Y = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			link.High.Y = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			link.Low.Z = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			link.High.Z = Q.D2R( deg );
			return link;
		}

		#endregion

		//------------------------------------------------------------------------//

		#region morph

		public static PmxMorph ToMorph( string[] split )
		{
			// Kind is cast from its integer. The offset passes check IsVertex, IsUV and the other
			// kind flags against it, so a morph whose Kind was edited ignores offset lines of its
			// former type.
			PmxMorph morph = new PmxMorph();
			int n = 1;
			morph.Name = split[n++];
			morph.NameE = split[n++];
			
			int cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			morph.Panel = cbuf;
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			morph.Kind = (PmxMorph.OffsetKind)cbuf;
			return morph;
		}
		public static PmxVertexMorph ToVertexMorph( string[] split )
		{
			// Column 1 is the owner morph; the vertex index in column 2 is taken as a raw number,
			// with no check against the vertex list.
			PmxVertexMorph offset = new PmxVertexMorph();
			int n = 2;
			int cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			offset.Index = cbuf;
			float.TryParse( split[n++], out offset.Offset.X );
			float.TryParse( split[n++], out offset.Offset.Y );
			float.TryParse( split[n++], out offset.Offset.Z );
			return offset;
		}
		public static PmxUVMorph ToUVMorph( string[] split )
		{
			// Same layout as ToVertexMorph with a fourth offset component.
			PmxUVMorph offset = new PmxUVMorph();
			int n = 2;
			int cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			offset.Index = cbuf;
			float.TryParse( split[n++], out offset.Offset.X );
			float.TryParse( split[n++], out offset.Offset.Y );
			float.TryParse( split[n++], out offset.Offset.Z );
			float.TryParse( split[n++], out offset.Offset.W );
			return offset;
		}
		public static PmxBoneMorph ToBoneMorph( string[] split, Dictionary<string, int> bxTable )
		{
			// The three rotation columns go into a Vector3 that Q converts to the stored rotation,
			// the reverse of BoneMorphToText. An unknown bone name gives index -1.
			PmxBoneMorph offset = new PmxBoneMorph();
			int n = 2;
			string bxName = split[n++];
			offset.Index = bxTable.ContainsKey( bxName ) ? bxTable[bxName] : -1;
			float.TryParse( split[n++], out offset.Translation.X );
			float.TryParse( split[n++], out offset.Translation.Y );
			float.TryParse( split[n++], out offset.Translation.Z );
			Vector3 euler = Vector3.Zero;
			float.TryParse( split[n++], out euler.X );
			float.TryParse( split[n++], out euler.Y );
			float.TryParse( split[n++], out euler.Z );
			offset.Rotaion = (Quaternion)new Q( euler );
			return offset;
		}
		public static PmxMaterialMorph ToMaterialMorph( string[] split, Dictionary<string, int> mxTable  )
		{
			// mxTable maps material names here, and an unknown name gives -1. Op is cast from its
			// integer; the header line lists 0 and 1. The remaining 27 channel columns are read in
			// the same order MaterialMorphToText writes them.
			PmxMaterialMorph offset = new PmxMaterialMorph();
			int n = 2;
			string mxName = split[n++];
			offset.Index = mxTable.ContainsKey( mxName ) ? mxTable[mxName] : -1;
			int cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			offset.Op = (PmxMaterialMorph.OpType)cbuf;
			float.TryParse( split[n++], out offset.Data.Diffuse.X );
			float.TryParse( split[n++], out offset.Data.Diffuse.Y );
			float.TryParse( split[n++], out offset.Data.Diffuse.Z );
			float.TryParse( split[n++], out offset.Data.Diffuse.W );
			float.TryParse( split[n++], out offset.Data.Specular.X );
			float.TryParse( split[n++], out offset.Data.Specular.Y );
			float.TryParse( split[n++], out offset.Data.Specular.Z );
			float.TryParse( split[n++], out offset.Data.Specular.W );
			float.TryParse( split[n++], out offset.Data.Ambient.X );
			float.TryParse( split[n++], out offset.Data.Ambient.Y );
			float.TryParse( split[n++], out offset.Data.Ambient.Z );
			float.TryParse( split[n++], out offset.Data.EdgeSize );
			float.TryParse( split[n++], out offset.Data.EdgeColor.X );
			float.TryParse( split[n++], out offset.Data.EdgeColor.Y );
			float.TryParse( split[n++], out offset.Data.EdgeColor.Z );
			float.TryParse( split[n++], out offset.Data.EdgeColor.W );
			float.TryParse( split[n++], out offset.Data.Tex.X );
			float.TryParse( split[n++], out offset.Data.Tex.Y );
			float.TryParse( split[n++], out offset.Data.Tex.Z );
			float.TryParse( split[n++], out offset.Data.Tex.W );
			float.TryParse( split[n++], out offset.Data.Sphere.X );
			float.TryParse( split[n++], out offset.Data.Sphere.Y );
			float.TryParse( split[n++], out offset.Data.Sphere.Z );
			float.TryParse( split[n++], out offset.Data.Sphere.W );
			float.TryParse( split[n++], out offset.Data.Toon.X );
			float.TryParse( split[n++], out offset.Data.Toon.Y );
			float.TryParse( split[n++], out offset.Data.Toon.Z );
			float.TryParse( split[n++], out offset.Data.Toon.W );
			return offset;
		}
		public static PmxGroupMorph ToGroupMorph( string[] split, Dictionary<string, int> mxTable )
		{
			// mxTable maps morph names here; an unknown member name gives -1, and an unreadable
			// ratio becomes 0.
			PmxGroupMorph offset = new PmxGroupMorph();
			int n = 2;
			string mxName = split[n++];
			offset.Index = mxTable.ContainsKey( mxName ) ? mxTable[mxName] : -1;
			float.TryParse( split[n++], out offset.Ratio );
			return offset;
		}

		#endregion

		//------------------------------------------------------------------------//

		#region Node

		public static PmxNode ToNode( string[] split )
		{
			// Only the two names are read; elements arrive through NodeItem lines.
			PmxNode node = new PmxNode();
			int n = 1;
			node.Name = split[n++];
			node.NameE = split[n++];
			return node;
		}

		public static PmxNode.NodeElement ToNodeElement( string[] split, Dictionary<string, int> bxTable, Dictionary<string, int> mxTable )
		{
			// Index is set only for the Bone and Morph types; for any other integer in column 2
			// the element keeps its initial Index. UpdateNodeElement passes only lines of type 0
			// or 1.
			PmxNode.NodeElement el = new PmxNode.NodeElement();
			int n = 2;
			int cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			el.ElementType = (PmxNode.ElementType)cbuf;
			string dataName = split[n++];
			if( el.ElementType == PmxNode.ElementType.Bone ) el.Index = bxTable.ContainsKey( dataName ) ? bxTable[dataName] : -1;
			else if( el.ElementType == PmxNode.ElementType.Morph ) el.Index = mxTable.ContainsKey( dataName ) ? mxTable[dataName] : -1;
			return el;
		}

		#endregion

		//------------------------------------------------------------------------//

		#region Body

		public static PmxBody ToBody( string[] split, Dictionary<string, int> bxTable )
		{
			// Reads the 22 columns of BodyToText. The pass-group column is text handed to
			// SetPassGroup_FromText, the counterpart of GetPassGroupText in the writer. The
			// related bone resolves through bxTable, giving -1 when unknown.
			PmxBody body = new PmxBody();
			int n = 1;
			body.Name = split[n++];
			body.NameE = split[n++];
			string bxName = split[n++];
			body.Bone = bxTable.ContainsKey( bxName ) ? bxTable[bxName] : -1;
			int cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			body.Mode = (PmxBody.ModeType)cbuf;
			int.TryParse( split[n++], out body.Group );
			string passtext = split[n++];
			body.SetPassGroup_FromText( passtext );
			cbuf = 0;
			int.TryParse( split[n++], out cbuf );
			body.BoxType = (PmxBody.BoxKind)cbuf;
			float.TryParse( split[n++], out body.BoxSize.X );
			float.TryParse( split[n++], out body.BoxSize.Y );
			float.TryParse( split[n++], out body.BoxSize.Z );
			float.TryParse( split[n++], out body.Position.X );
			float.TryParse( split[n++], out body.Position.Y );
			float.TryParse( split[n++], out body.Position.Z );
			float deg = 0;
			float.TryParse( split[n++], out deg );
			body.Rotation.X = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			body.Rotation.Y = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			body.Rotation.Z = Q.D2R( deg );
			float.TryParse( split[n++], out body.Mass );
			float.TryParse( split[n++], out body.PositionDamping );
			float.TryParse( split[n++], out body.RotationDamping );
			float.TryParse( split[n++], out body.Restitution );
			float.TryParse( split[n++], out body.Friction );
			return body;
		}

		#endregion

		#region Joint

		public static PmxJoint ToJoint( string[] split, Dictionary<string, int> bdxTable )
		{
			// Reads the 29 columns of JointToText. BodyA and BodyB resolve through bdxTable,
			// giving -1 for an unknown name. The rotation and angle-limit columns pass through
			// Q.D2R, while position and move limits are taken as they are.
			PmxJoint joint = new PmxJoint();
			int n = 1;
			joint.Name = split[n++];
			joint.NameE = split[n++];
			string bdxname;
			bdxname = split[n++];
			joint.BodyA = bdxTable.ContainsKey( bdxname ) ? bdxTable[bdxname] : -1;
			bdxname = split[n++];
			joint.BodyB =  bdxTable.ContainsKey( bdxname ) ? bdxTable[bdxname] : -1;
			float.TryParse( split[n++], out joint.Position.X );
			float.TryParse( split[n++], out joint.Position.Y );
			float.TryParse( split[n++], out joint.Position.Z );
			float deg = 0;
			float.TryParse( split[n++], out deg );
			joint.Rotation.X = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			joint.Rotation.Y = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			joint.Rotation.Z = Q.D2R( deg );
			float.TryParse( split[n++], out joint.Limit_MoveLow.X );
			float.TryParse( split[n++], out joint.Limit_MoveLow.Y );
			float.TryParse( split[n++], out joint.Limit_MoveLow.Z );
			float.TryParse( split[n++], out joint.Limit_MoveHigh.X );
			float.TryParse( split[n++], out joint.Limit_MoveHigh.Y );
			float.TryParse( split[n++], out joint.Limit_MoveHigh.Z );
			deg = 0;
			float.TryParse( split[n++], out deg );
			joint.Limit_AngleLow.X = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			joint.Limit_AngleLow.Y = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			joint.Limit_AngleLow.Z = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			joint.Limit_AngleHigh.X = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			joint.Limit_AngleHigh.Y = Q.D2R( deg );
			deg = 0;
			float.TryParse( split[n++], out deg );
			joint.Limit_AngleHigh.Z = Q.D2R( deg );
			float.TryParse( split[n++], out joint.SpConst_Move.X );
			float.TryParse( split[n++], out joint.SpConst_Move.Y );
			float.TryParse( split[n++], out joint.SpConst_Move.Z );
			float.TryParse( split[n++], out joint.SpConst_Rotate.X );
			float.TryParse( split[n++], out joint.SpConst_Rotate.Y );
			float.TryParse( split[n++], out joint.SpConst_Rotate.Z );
			return joint;
		}

		#endregion

		#endregion

		#region HeaderLine

		/// <summary>
		/// Column descriptions that ToLineList writes before each block when head is true. Each
		/// starts with ';', so SplitCSV returns null and CreateItemList drops it. Their column
		/// order documents the layout shared by the *ToText and To* methods, so a change to one has
		/// to be made in all three.
		/// </summary>
		public static class HeaderLine
		{
			public const string Header = ";Header,ver,文字エンコード(0:UTF16/1:UTF8),追加UV数";
			public const string ModelInfo = ";ModelInfo,モデル名,モデル名(英),コメント,コメント(英)";
			public const string Vertex = ";Vertex,頂点Index,位置_x,位置_y,位置_z,法線_x,法線_y,法線_z,UV_u,UV_v,追加UV1_x,追加UV1_y,追加UV1_z,追加UV1_w,追加UV2_x,追加UV2_y,追加UV2_z,追加UV2_w,追加UV3_x,追加UV3_y,追加UV3_z,追加UV3_w,追加UV4_x,追加UV4_y,追加UV4_z,追加UV4_w,ウェイト変形タイプ(0:BDEF1/1:BDEF2/2:BDEF4/3:SDEF),ウェイト1_ボーン名,ウェイト1_ウェイト値,ウェイト2_ボーン名,ウェイト2_ウェイト値,ウェイト3_ボーン名,ウェイト3_ウェイト値,ウェイト4_ボーン名,ウェイト4_ウェイト値,C_x,C_y,C_z,R0_x,R0_y,R0_z,R1_x,R1_y,R1_z";
			public const string Face = ";Face,親材質名,面Index,頂点Index1,頂点Index2,頂点Index3";
			public const string Material = ";Material,材質名,材質名(英),拡散色_R,拡散色_G,拡散色_B,拡散色_A(非透過度),反射色_R,反射色_G,反射色_B,反射強度,環境色_R,環境色_G,環境色_B,両面描画(0/1),地面影(0/1),セルフ影マップ(0/1),セルフ影(0/1),エッジ(0/1),エッジサイズ,エッジ色_R,エッジ色_G,エッジ色_B,エッジ色_A,テクスチャパス,スフィアテクスチャパス,スフィアモード(0:無効/1:乗算/2:加算/3:サブテクスチャ),Toonテクスチャパス,メモ";
			public const string Bone = ";Bone,ボーン名,ボーン名(英),変形階層,物理後(0/1),位置_x,位置_y,位置_z,回転(0/1),移動(0/1),IK(0/1),表示(0/1),操作(0/1),親ボーン名,表示先(0:オフセット/1:ボーン),表示先ボーン名,オフセット_x,オフセット_y,オフセット_z,回転付与(0/1),移動付与(0/1),付与率,付与親名,軸制限(0/1),制限軸_x,制限軸_y,制限軸_z,ローカル軸(0/1),ローカルX軸_x,ローカルX軸_y,ローカルX軸_z,ローカルZ軸_x,ローカルZ軸_y,ローカルZ軸_z,外部親Key,IKTarget名,IKLoop,IK単位角[deg]";
			public const string IKLink = ";IKLink,親ボーン名,Linkボーン名,角度制限(0/1),XL[deg],XH[deg],YL[deg],YH[deg],ZL[deg],ZH[deg]"; //+親ボーン名追加
			public const string Morph = ";Morph,モーフ名,モーフ名(英),パネル(0:無効/1:眉(左下)/2:目(左上)/3:口(右上)/4:その他(右下)),モーフ種類(0:グループモーフ/1:頂点モーフ/2:ボーンモーフ/3:UV(Tex)モーフ/4:追加UV1モーフ/5:追加UV2モーフ/6:追加UV3モーフ/7:追加UV4モーフ/8:材質モーフ)";
			public const string VertexMorph = ";VertexMorph,親モーフ名,頂点Index,位置オフセット_x,位置オフセット_y,位置オフセット_z";
			public const string UVMorph = ";UVMorph,親モーフ名,頂点Index,UVオフセット_x,UVオフセット_y,UVオフセット_z,UVオフセット_w";
			public const string BoneMorph = ";BoneMorph,親モーフ名,ボーン名,移動量_x,移動量_y,移動量_z,回転量_x[deg],回転量_y[deg],回転量_z[deg]";
			public const string MaterialMorph = ";MaterialMorph,親モーフ名,材質名,演算タイプ(0:乗算/1:加算),拡散色_R,拡散色_G,拡散色_B,拡散色_A(非透過度),反射色_R,反射色_G,反射色_B,反射強度,環境色_R,環境色_G,環境色_B,エッジサイズ,エッジ色_R,エッジ色_G,エッジ色_B,エッジ色_A,Tex_R,Tex_G,Tex_B,Tex_A,スフィア_R,スフィア_G,スフィア_B,スフィア_A,Toon_R,Toon_G,Toon_B,Toon_A";
			public const string GroupMorph = ";GroupMorph,親モーフ名,モーフ名,影響度";
			public const string Node = ";Node,表示枠名,表示枠名(英)";
			public const string NodeElement = ";NodeItem,親表示枠名,対象(0:ボーン/1:モーフ),ボーン名／モーフ名";
			public const string Body = ";Body,剛体名,剛体名(英),関連ボーン名,剛体タイプ(0:Bone/1:物理演算/2:物理演算+ボーン追従),グループ(0~15),非衝突グループ文字列(ex:1 2 3 4),形状(0:球/1:箱/2:カプセル),サイズ_x,サイズ_y,サイズ_z,位置_x,位置_y,位置_z,回転_x[deg],回転_y[deg],回転_z[deg],質量,移動減衰,回転減衰,反発力,摩擦力";
			public const string Joint = ";Joint,Joint名,Joint名(英),剛体名A,剛体名B,位置_x,位置_y,位置_z,回転_x[deg],回転_y[deg],回転_z[deg],移動下限_x,移動下限_y,移動下限_z,移動上限_x,移動上限_y,移動上限_z,回転下限_x[deg],回転下限_y[deg],回転下限_z[deg],回転上限_x[deg],回転上限_y[deg],回転上限_z[deg],バネ定数-移動_x,バネ定数-移動_y,バネ定数-移動_z,バネ定数-回転_x,バネ定数-回転_y,バネ定数-回転_z";
		}

		#endregion

		#endregion

	}
}
