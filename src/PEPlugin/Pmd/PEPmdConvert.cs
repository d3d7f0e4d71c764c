/*
 * Converts a model between two in-memory forms, in both directions. CopyToPEPmd fills the
 * plugin-side PEPmd from an MMD_Pmd, and UpdatePmd writes a PEPmd back into an MMD_Pmd. Each
 * direction handles the header and then each collection: vertices, faces, materials, bones, IK,
 * expressions, frame entries, toon names, bodies and joints. Each element goes through a per-type
 * helper that moves its fields one by one, and every helper has a counterpart that reads the same
 * fields back. The two directions mirror each other except where noted below, and the class keeps
 * no state of its own, so everything passes through the arguments.
 */
using System;
using PMDEditor;

namespace PEPlugin.Pmd
{
    public class PEPmdConvert
    {
        /// <summary>
        /// Replaces pe's content with pmd's. path is only stored as FilePath and is not read here.
        /// pe.Header must be a PEHeader, or the cast below throws InvalidCastException.
        /// </summary>
        public static void CopyToPEPmd(MMD_Pmd pmd, PEPmd pe, string path)
        {
            // Every loop below appends with Add, so this Clear is what keeps a second conversion
            // into the same PEPmd from piling onto the first.
            pe.Clear();

            pe.FilePath = path;

            CopyToPEHeadrer(pmd, (PEHeader)pe.Header);

            // Each source element gets a freshly created plugin object, which its helper fills
            // field by field; the same pattern repeats for materials, bones, IK, expressions,
            // frame nodes, bodies and joints.
            int count = pmd.VertexList.Count;
            for (int i = 0; i < count; i++)
            {
                PMD_Vertex vertex = pmd.VertexList[i];
                PEVertex v = new PEVertex();
                CopyToPEVertex(vertex, v);
                pe.Vertex.Add(v);
            }

            // Faces have no per-element helper: the entries go in as they are and in the same
            // order, as do the frame expressions further down.
            count = pmd.FaceList.Count;
            for (int i = 0; i < count; i++)
                pe.Face.Add(pmd.FaceList[i]);

            count = pmd.MaterialList.Count;
            for (int i = 0; i < count; i++)
            {
                PMD_Material material = pmd.MaterialList[i];
                PEMaterial m = new PEMaterial();
                CopyToPEMaterial(material, m);
                pe.Material.Add(m);
            }

            count = pmd.BoneList.Count;
            for (int i = 0; i < count; i++)
            {
                PMD_Bone bone = pmd.BoneList[i];
                PEBone b = new PEBone();
                CopyToPEBone(bone, b);
                pe.Bone.Add(b);
            }

            count = pmd.IKList.Count;
            for (int i = 0; i < count; i++)
            {
                PMD_IK ik = pmd.IKList[i];
                PEIK k = new PEIK();
                CopyToPEIK(ik, k);
                pe.IK.Add(k);
            }

            count = pmd.SkinList.Count;
            for (int i = 0; i < count; i++)
            {
                PMD_Skin skin = pmd.SkinList[i];
                PEExpression expression = new PEExpression();
                CopyToPEExpression(skin, expression);
                pe.Expression.Add(expression);
            }

            count = pmd.FrameWindow.ExpressionList.Count;
            for (int i = 0; i < count; i++)
                pe.FrameExpression.Add(pmd.FrameWindow.ExpressionList[i]);

            count = pmd.FrameWindow.NodeList.Count;
            for (int i = 0; i < count; i++)
            {
                PMD_FrameWindow.FrameNode node = pmd.FrameWindow.NodeList[i];
                PEFrameNode n = new PEFrameNode();
                CopyToPEFrameBone(node, n);
                pe.FrameBone.Add(n);
            }

            // Only the overlapping part of the two toon tables is copied. With, say, 10 slots in
            // pe and 12 in pmd, indices 0 to 9 are filled and pmd's last two names are not carried
            // over.
            count = Math.Min(pe.ToonName.Length, pmd.ToonNames.Length);
            for (int i = 0; i < count; i++)
                pe.ToonName[i] = pmd.ToonNames[i].Name;

            count = pmd.BodyList.Count;
            for (int i = 0; i < count; i++)
            {
                PMD_Body body = pmd.BodyList[i];
                PEBody b = new PEBody();
                CopyToPEBody(body, b);
                pe.Body.Add(b);
            }

            count = pmd.JointList.Count;
            for (int i = 0; i < count; i++)
            {
                PMD_Joint joint = pmd.JointList[i];
                PEJoint j = new PEJoint();
                CopyToPEJoint(joint, j);
                pe.Joint.Add(j);
            }
        }

        /// <summary>
        /// The English-name flag is read from pmd itself, not from pmd.Header, and lands in
        /// h.EnglishName; UpdatePmd_Headrer sends it back the same way.
        /// </summary>
        public static void CopyToPEHeadrer(MMD_Pmd pmd, IPEHeader h)
        {
            h.Version = pmd.Header.Version;
            h.ModelName = pmd.Header.ModelName;
            h.ModelNameE = pmd.Header.ModelNameE;
            h.Comment = pmd.Header.Comment;
            h.CommentE = pmd.Header.CommentE;
            h.EnglishName = pmd.EnglishFlag;
        }

        /// <summary>
        /// Copies a vertex into the plugin form. UV maps X/Y to TextureUV.X/Y, as UpdatePmd_Vertex
        /// reads them back.
        /// </summary>
        public static void CopyToPEVertex(PMD_Vertex vertex, IPEVertex v)
        {
            v.Position.X = vertex.Position.X;
            v.Position.Y = vertex.Position.Y;
            v.Position.Z = vertex.Position.Z;

            v.Normal.X = vertex.Normal.X;
            v.Normal.Y = vertex.Normal.Y;
            v.Normal.Z = vertex.Normal.Z;

            v.TextureUV.X = vertex.UV.X;
            v.TextureUV.Y = vertex.UV.Y;

            // Negative bone indices are raised to 0 before storing, so Bone[0] = -1 yields Bone1 =
            // 0. UpdatePmd_Vertex writes the stored value back without change, so a round trip
            // turns -1 into 0.
            v.Bone1 = vertex.Bone[0];
            if (v.Bone1 < 0) v.Bone1 = 0;
            v.Bone2 = vertex.Bone[1];
            if (v.Bone2 < 0) v.Bone2 = 0;
            v.Weight = vertex.Weight;
            v.NonEdgeFlag = vertex.NonEdgeFlag;
        }

        /// <summary>
        /// Specular and ambient carry only red, green and blue; diffuse is the only color with
        /// alpha. SphereMode is not copied out, because UpdatePmd_Material derives it again from
        /// SphereFileName.
        /// </summary>
        public static void CopyToPEMaterial(PMD_Material material, IPEMaterial m)
        {
            m.Name = material.Name;

            m.Diffuse.R = material.Diffuse.Red;
            m.Diffuse.G = material.Diffuse.Green;
            m.Diffuse.B = material.Diffuse.Blue;
            m.Diffuse.A = material.Diffuse.Alpha;
            m.Specular.R = material.Specular.Red;
            m.Specular.G = material.Specular.Green;
            m.Specular.B = material.Specular.Blue;
            m.Ambient.R = material.Ambient.Red;
            m.Ambient.G = material.Ambient.Green;
            m.Ambient.B = material.Ambient.Blue;
            m.Shininess = material.Shininess;
            m.Toon = material.ToonNo;
            m.Edge = material.Edge;

            // The count is cast to int here and to uint in UpdatePmd_Material. In an unchecked
            // context, 2147483648 arrives here as -2147483648 and becomes 2147483648 again on the
            // way back, so the bits survive a round trip.
            m.FaceVertexCount = (int)material.FaceVertexCount;

            m.TextureFileName = material.TextureFileName;
            m.SphereFileName = material.SphereFileName;
        }

        /// <summary>
        /// Kind is converted between the two enum types by numeric value, so both enums must keep
        /// matching numbers. A number with no matching member passes through as an unnamed value
        /// rather than failing. IKNum on the PMD side corresponds to IKParent here.
        /// </summary>
        public static void CopyToPEBone(PMD_Bone bone, IPEBone b)
        {
            b.Name = bone.Name;
            b.NameE = bone.NameE;
            b.Parent = bone.Parent;
            b.To = bone.To;
            b.Kind = (BoneKind)bone.Kind;
            b.IKParent = bone.IKNum;
            b.Position.X = bone.Position.X;
            b.Position.Y = bone.Position.Y;
            b.Position.Z = bone.Position.Z;
        }

        public static void CopyToPEIK(PMD_IK ik, IPEIK k)
        {
            k.IK = ik.IK;
            k.Target = ik.Target;
            k.LoopCount = ik.LoopCount;
            k.LimitOnce = ik.LimitOnce;
            // Clearing first makes Links hold exactly ik's links, even when k is reused and
            // already has some; they are added in their original order.
            k.Links.Clear();
            int count = ik.LinkList.Count;
            for (int i = 0; i < count; i++)
                k.Links.Add(ik.LinkList[i]);
        }

        public static void CopyToPEExpression(PMD_Skin skin, IPEExpression e)
        {
            e.Name = skin.Name;
            e.NameE = skin.NameE;
            // The category is cast by numeric value, like the bone kind; UpdatePmd_Expression
            // stores it back as a plain int.
            e.Category = (ExpressionCategory)skin.Category;
            // Cleared so that e ends with exactly one offset per skin vertex. Each offset is a new
            // PEExpressionOffset carrying the vertex Index and the X, Y and Z displacement.
            e.Offsets.Clear();
            int count = skin.VertexList.Count;
            for (int i = 0; i < count; i++)
            {
                PMD_Skin.SkinVertex skinVertex = skin.VertexList[i];
                IPEExpressionOffset offset = new PEExpressionOffset();
                offset.Index = skinVertex.Index;
                offset.Offset.X = skinVertex.Offset.X;
                offset.Offset.Y = skinVertex.Offset.Y;
                offset.Offset.Z = skinVertex.Offset.Z;
                e.Offsets.Add(offset);
            }
        }

        public static void CopyToPEFrameBone(PMD_FrameWindow.FrameNode node, IPEFrameBone f)
        {
            f.Name = node.Name;
            f.NameE = node.NameE;
            // Cleared so that a reused f holds only this node's bone entries, in the node's order.
            f.Bones.Clear();
            int count = node.BoneList.Count;
            for (int i = 0; i < count; i++)
                f.Bones.Add(node.BoneList[i]);
        }

        public static void CopyToPEBody(PMD_Body body, IPEBody b)
        {
            b.Name = body.Name;
            b.Mode = (BodyMode)body.Mode;
            b.Bone = body.Bone;
            b.Group = body.Group;
            // PassGroup is copied only over the common length of the two arrays. If b's array is
            // longer, its extra entries keep their old values; if it is shorter, pmd's trailing
            // entries are dropped.
            int count = Math.Min(b.PassGroup.Length, body.PassGroup.Length);
            for (int i = 0; i < count; i++)
                b.PassGroup[i] = body.PassGroup[i];
            // The box type is cast by numeric value between PMD_Body.BoxKind and BodyBoxKind; the
            // mode on the line above works the same way.
            b.BoxKind = (BodyBoxKind)body.BoxType;
            b.BoxSize.X = body.BoxSize.X;
            b.BoxSize.Y = body.BoxSize.Y;
            b.BoxSize.Z = body.BoxSize.Z;
            b.Position.X = body.Position.X;
            b.Position.Y = body.Position.Y;
            b.Position.Z = body.Position.Z;
            b.Rotation.X = body.Rotation.X;
            b.Rotation.Y = body.Rotation.Y;
            b.Rotation.Z = body.Rotation.Z;
            b.Mass = body.Mass;
            b.PositionDamping = body.PositionDamping;
            b.RotationDamping = body.RotationDamping;
            b.Restitution = body.Restitution;
            b.Friction = body.Friction;
        }

        /// <summary>
        /// Copies each three-component vector one component at a time. The PMD fields SpConst_Move
        /// and SpConst_Rotate land in SpringConst_Move and SpringConst_Rotate.
        /// </summary>
        public static void CopyToPEJoint(PMD_Joint joint, IPEJoint j)
        {
            j.Name = joint.Name;
            j.BodyA = joint.BodyA;
            j.BodyB = joint.BodyB;
            j.Position.X = joint.Position.X;
            j.Position.Y = joint.Position.Y;
            j.Position.Z = joint.Position.Z;
            j.Rotation.X = joint.Rotation.X;
            j.Rotation.Y = joint.Rotation.Y;
            j.Rotation.Z = joint.Rotation.Z;
            j.Limit_MoveLow.X = joint.Limit_MoveLow.X;
            j.Limit_MoveLow.Y = joint.Limit_MoveLow.Y;
            j.Limit_MoveLow.Z = joint.Limit_MoveLow.Z;
            j.Limit_MoveHigh.X = joint.Limit_MoveHigh.X;
            j.Limit_MoveHigh.Y = joint.Limit_MoveHigh.Y;
            j.Limit_MoveHigh.Z = joint.Limit_MoveHigh.Z;
            j.Limit_AngleLow.X = joint.Limit_AngleLow.X;
            j.Limit_AngleLow.Y = joint.Limit_AngleLow.Y;
            j.Limit_AngleLow.Z = joint.Limit_AngleLow.Z;
            j.Limit_AngleHigh.X = joint.Limit_AngleHigh.X;
            j.Limit_AngleHigh.Y = joint.Limit_AngleHigh.Y;
            j.Limit_AngleHigh.Z = joint.Limit_AngleHigh.Z;
            j.SpringConst_Move.X = joint.SpConst_Move.X;
            j.SpringConst_Move.Y = joint.SpConst_Move.Y;
            j.SpringConst_Move.Z = joint.SpConst_Move.Z;
            j.SpringConst_Rotate.X = joint.SpConst_Rotate.X;
            j.SpringConst_Rotate.Y = joint.SpConst_Rotate.Y;
            j.SpringConst_Rotate.Z = joint.SpConst_Rotate.Z;
        }

        /// <summary>
        /// Rebuilds pmd from pe. Unlike CopyToPEPmd, it does not clear the target as a whole, so
        /// anything pmd holds outside the fields written here stays as it was. pe.Header must be a
        /// PEHeader and each list element must be its concrete PE type, or a cast throws
        /// InvalidCastException.
        /// </summary>
        public static void UpdatePmd(PEPmd pe, MMD_Pmd pmd)
        {
            UpdatePmd_Headrer((PEHeader)pe.Header, pmd);

            UpdatePmd_VertexList(pe, pmd);
            UpdatePmd_FaceList(pe, pmd);
            UpdatePmd_MaterialList(pe, pmd);
            UpdatePmd_BoneList(pe, pmd);
            UpdatePmd_IKList(pe, pmd);

            UpdatePmd_ExpressionList(pe, pmd);
            UpdatePmd_FrameExpressionList(pe, pmd);
            UpdatePmd_FrameBoneList(pe, pmd);
            UpdatePmd_ToonNameList(pe, pmd);

            UpdatePmd_BodyList(pe, pmd);
            UpdatePmd_JointList(pe, pmd);
        }

        public static void UpdatePmd_VertexList(PEPmd pe, MMD_Pmd pmd)
        {
            // Clear comes before Capacity: for a List<T>, setting Capacity below the current Count
            // throws, and after Clear the Count is zero. Presizing to count then avoids repeated
            // growth while adding. Most of the list methods below follow this same
            // clear-then-presize pattern.
            pmd.VertexList.Clear();
            int count = pe.Vertex.Count;
            pmd.VertexList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                PMD_Vertex v = new PMD_Vertex();
                // The cast throws InvalidCastException if the list holds some other IPEVertex
                // implementation. The element casts in the material, bone, IK, expression,
                // frame-node, body and joint methods follow the same rule.
                PEVertex pv = (PEVertex)pe.Vertex[i];
                UpdatePmd_Vertex(pv, v);
                pmd.VertexList.Add(v);
            }
        }

        public static void UpdatePmd_FaceList(PEPmd pe, MMD_Pmd pmd)
        {
            // Face entries are put back as they are, in pe's order, with no per-element
            // conversion.
            pmd.FaceList.Clear();
            int count = pe.Face.Count;
            pmd.FaceList.Capacity = count;
            for (int i = 0; i < count; i++)
                pmd.FaceList.Add(pe.Face[i]);
        }

        public static void UpdatePmd_MaterialList(PEPmd pe, MMD_Pmd pmd)
        {
            pmd.MaterialList.Clear();
            int count = pe.Material.Count;
            pmd.MaterialList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                PMD_Material m = new PMD_Material();
                PEMaterial pm = (PEMaterial)pe.Material[i];
                UpdatePmd_Material(pm, m);
                pmd.MaterialList.Add(m);
            }
        }

        public static void UpdatePmd_BoneList(PEPmd pe, MMD_Pmd pmd)
        {
            pmd.BoneList.Clear();
            int count = pe.Bone.Count;
            pmd.BoneList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                PMD_Bone m = new PMD_Bone();
                PEBone pb = (PEBone)pe.Bone[i];
                UpdatePmd_Bone(pb, m);
                pmd.BoneList.Add(m);
            }
        }

        public static void UpdatePmd_IKList(PEPmd pe, MMD_Pmd pmd)
        {
            pmd.IKList.Clear();
            int count = pe.IK.Count;
            pmd.IKList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                PMD_IK ik = new PMD_IK();
                PEIK pik = (PEIK)pe.IK[i];
                UpdatePmd_IK(pik, ik);
                pmd.IKList.Add(ik);
            }
        }

        public static void UpdatePmd_ExpressionList(PEPmd pe, MMD_Pmd pmd)
        {
            pmd.SkinList.Clear();
            int count = pe.Expression.Count;
            pmd.SkinList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                PMD_Skin skin = new PMD_Skin();
                PEExpression pe_skin = (PEExpression)pe.Expression[i];
                UpdatePmd_Expression(pe_skin, skin);
                pmd.SkinList.Add(skin);
            }
        }

        public static void UpdatePmd_FrameExpressionList(PEPmd pe, MMD_Pmd pmd)
        {
            // Frame expression entries are appended unchanged after the clear, mirroring how
            // CopyToPEPmd read them.
            pmd.FrameWindow.ExpressionList.Clear();
            int count = pe.FrameExpression.Count;
            for (int i = 0; i < count; i++)
                pmd.FrameWindow.ExpressionList.Add(pe.FrameExpression[i]);
        }

        public static void UpdatePmd_FrameBoneList(PEPmd pe, MMD_Pmd pmd)
        {
            pmd.FrameWindow.NodeList.Clear();
            int count = pe.FrameBone.Count;
            pmd.FrameWindow.NodeList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                PMD_FrameWindow.FrameNode node = new PMD_FrameWindow.FrameNode();
                PEFrameNode pnode = (PEFrameNode)pe.FrameBone[i];
                UpdatePmd_FrameBone(pnode, node);
                pmd.FrameWindow.NodeList.Add(node);
            }
        }

        public static void UpdatePmd_ToonNameList(PEPmd pe, MMD_Pmd pmd)
        {
            // Names are written into pmd's existing toon entries in place, and the array is
            // neither cleared nor resized. If pe has fewer names than pmd has slots, the remaining
            // slots keep their old names.
            int count = Math.Min(pe.ToonName.Length, pmd.ToonNames.Length);
            for (int i = 0; i < count; i++)
                pmd.ToonNames[i].Name = pe.ToonName[i];
        }

        public static void UpdatePmd_BodyList(PEPmd pe, MMD_Pmd pmd)
        {
            pmd.BodyList.Clear();
            int count = pe.Body.Count;
            pmd.BodyList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                PMD_Body body = new PMD_Body();
                PEBody pbody = (PEBody)pe.Body[i];
                UpdatePmd_Body(pbody, body);
                pmd.BodyList.Add(body);
            }
        }

        public static void UpdatePmd_JointList(PEPmd pe, MMD_Pmd pmd)
        {
            pmd.JointList.Clear();
            int count = pe.Joint.Count;
            pmd.JointList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                PMD_Joint joint = new PMD_Joint();
                PEJoint pjoint = (PEJoint)pe.Joint[i];
                UpdatePmd_Joint(pjoint, joint);
                pmd.JointList.Add(joint);
            }
        }

        public static void UpdatePmd_Headrer(IPEHeader h, MMD_Pmd pmd)
        {
            pmd.Header.Version = h.Version;
            pmd.Header.ModelName = h.ModelName;
            pmd.Header.ModelNameE = h.ModelNameE;
            pmd.Header.Comment = h.Comment;
            pmd.Header.CommentE = h.CommentE;
            pmd.EnglishFlag = h.EnglishName;
        }

        /// <summary>
        /// Writes into vertex.Bone by index, so a new PMD_Vertex must already hold a Bone array
        /// with at least two entries. Unlike CopyToPEVertex, nothing is clamped here: Bone1 and
        /// Bone2 go back as they are.
        /// </summary>
        public static void UpdatePmd_Vertex(IPEVertex v, PMD_Vertex vertex)
        {
            vertex.Position.X = v.Position.X;
            vertex.Position.Y = v.Position.Y;
            vertex.Position.Z = v.Position.Z;

            vertex.Normal.X = v.Normal.X;
            vertex.Normal.Y = v.Normal.Y;
            vertex.Normal.Z = v.Normal.Z;

            vertex.UV.X = v.TextureUV.X;
            vertex.UV.Y = v.TextureUV.Y;

            vertex.Bone[0] = v.Bone1;
            vertex.Bone[1] = v.Bone2;
            vertex.Weight = v.Weight;
            vertex.NonEdgeFlag = v.NonEdgeFlag;
        }

        public static void UpdatePmd_Material(IPEMaterial m, PMD_Material material)
        {
            material.Name = m.Name;

            material.Diffuse.Red = m.Diffuse.R;
            material.Diffuse.Green = m.Diffuse.G;
            material.Diffuse.Blue = m.Diffuse.B;
            material.Diffuse.Alpha = m.Diffuse.A;
            material.Specular.Red = m.Specular.R;
            material.Specular.Green = m.Specular.G;
            material.Specular.Blue = m.Specular.B;
            material.Ambient.Red = m.Ambient.R;
            material.Ambient.Green = m.Ambient.G;
            material.Ambient.Blue = m.Ambient.B;
            material.Shininess = m.Shininess;
            material.ToonNo = m.Toon;
            material.Edge = m.Edge;

            // The reverse of the int cast in CopyToPEMaterial; a negative int wraps to a large
            // uint, for example -1 to 4294967295.
            material.FaceVertexCount = (uint)m.FaceVertexCount;

            material.TextureFileName = m.TextureFileName;
            material.SphereFileName = m.SphereFileName;
            // SphereMode has no counterpart on the plugin side, so it is recomputed from the
            // sphere file name. This step must follow the SphereFileName assignment, because it
            // reads that field.
            material.SphereMode = PMD_Material.GetSphereMode(material.SphereFileName);
        }

        public static void UpdatePmd_Bone(IPEBone b, PMD_Bone bone)
        {
            bone.Name = b.Name;
            bone.NameE = b.NameE;
            bone.Parent = b.Parent;
            bone.To = b.To;
            // The enum cast by numeric value again, the reverse of the one in CopyToPEBone.
            bone.Kind = (PMD_Bone.KindType)b.Kind;
            bone.IKNum = b.IKParent;
            bone.Position.X = b.Position.X;
            bone.Position.Y = b.Position.Y;
            bone.Position.Z = b.Position.Z;
        }

        public static void UpdatePmd_IK(IPEIK k, PMD_IK ik)
        {
            ik.IK = k.IK;
            ik.Target = k.Target;
            ik.LoopCount = k.LoopCount;
            ik.LimitOnce = k.LimitOnce;
            // Cleared so the new PMD_IK holds exactly k's links, in their original order.
            ik.LinkList.Clear();
            int count = k.Links.Count;
            for (int i = 0; i < count; i++)
                ik.LinkList.Add(k.Links[i]);
        }

        /// <summary>
        /// Each offset is cast to PEExpressionOffset and then read through the interface into a new
        /// SkinVertex, so the skin's vertex list holds only fresh entries.
        /// </summary>
        public static void UpdatePmd_Expression(IPEExpression e, PMD_Skin skin)
        {
            skin.Name = e.Name;
            skin.NameE = e.NameE;
            skin.Category = (int)e.Category;
            skin.VertexList.Clear();
            int count = e.Offsets.Count;
            for (int i = 0; i < count; i++)
            {
                PMD_Skin.SkinVertex offset = new PMD_Skin.SkinVertex();
                IPEExpressionOffset pe_offset = (PEExpressionOffset)e.Offsets[i];
                offset.Index = pe_offset.Index;
                offset.Offset.X = pe_offset.Offset.X;
                offset.Offset.Y = pe_offset.Offset.Y;
                offset.Offset.Z = pe_offset.Offset.Z;
                skin.VertexList.Add(offset);
            }
        }

        public static void UpdatePmd_FrameBone(IPEFrameBone f, PMD_FrameWindow.FrameNode node)
        {
            node.Name = f.Name;
            node.NameE = f.NameE;
            // Cleared so the node's bone list matches f.Bones exactly, in the same order.
            node.BoneList.Clear();
            int count = f.Bones.Count;
            for (int i = 0; i < count; i++)
                node.BoneList.Add(f.Bones[i]);
        }

        /// <summary>
        /// The mirror of CopyToPEBody. The PassGroup loop writes into body's existing array, so a
        /// new PMD_Body must already hold one, and only the common length of the two arrays is
        /// copied.
        /// </summary>
        public static void UpdatePmd_Body(IPEBody b, PMD_Body body)
        {
            body.Name = b.Name;
            body.Mode = (PMD_Body.ModeType)b.Mode;
            body.Bone = b.Bone;
            body.Group = b.Group;
            int count = Math.Min(b.PassGroup.Length, body.PassGroup.Length);
            for (int i = 0; i < count; i++)
                body.PassGroup[i] = b.PassGroup[i];
            body.BoxType = (PMD_Body.BoxKind)b.BoxKind;
            body.BoxSize.X = b.BoxSize.X;
            body.BoxSize.Y = b.BoxSize.Y;
            body.BoxSize.Z = b.BoxSize.Z;
            body.Position.X = b.Position.X;
            body.Position.Y = b.Position.Y;
            body.Position.Z = b.Position.Z;
            body.Rotation.X = b.Rotation.X;
            body.Rotation.Y = b.Rotation.Y;
            body.Rotation.Z = b.Rotation.Z;
            body.Mass = b.Mass;
            body.PositionDamping = b.PositionDamping;
            body.RotationDamping = b.RotationDamping;
            body.Restitution = b.Restitution;
            body.Friction = b.Friction;
        }

        /// <summary>
        /// The mirror of CopyToPEJoint, writing SpringConst_Move and SpringConst_Rotate back into
        /// SpConst_Move and SpConst_Rotate.
        /// </summary>
        public static void UpdatePmd_Joint(IPEJoint j, PMD_Joint joint)
        {
            joint.Name = j.Name;
            joint.BodyA = j.BodyA;
            joint.BodyB = j.BodyB;
            joint.Position.X = j.Position.X;
            joint.Position.Y = j.Position.Y;
            joint.Position.Z = j.Position.Z;
            joint.Rotation.X = j.Rotation.X;
            joint.Rotation.Y = j.Rotation.Y;
            joint.Rotation.Z = j.Rotation.Z;
            joint.Limit_MoveLow.X = j.Limit_MoveLow.X;
            joint.Limit_MoveLow.Y = j.Limit_MoveLow.Y;
            joint.Limit_MoveLow.Z = j.Limit_MoveLow.Z;
            joint.Limit_MoveHigh.X = j.Limit_MoveHigh.X;
            joint.Limit_MoveHigh.Y = j.Limit_MoveHigh.Y;
            joint.Limit_MoveHigh.Z = j.Limit_MoveHigh.Z;
            joint.Limit_AngleLow.X = j.Limit_AngleLow.X;
            joint.Limit_AngleLow.Y = j.Limit_AngleLow.Y;
            joint.Limit_AngleLow.Z = j.Limit_AngleLow.Z;
            joint.Limit_AngleHigh.X = j.Limit_AngleHigh.X;
            joint.Limit_AngleHigh.Y = j.Limit_AngleHigh.Y;
            joint.Limit_AngleHigh.Z = j.Limit_AngleHigh.Z;
            joint.SpConst_Move.X = j.SpringConst_Move.X;
            joint.SpConst_Move.Y = j.SpringConst_Move.Y;
            joint.SpConst_Move.Z = j.SpringConst_Move.Z;
            joint.SpConst_Rotate.X = j.SpringConst_Rotate.X;
            joint.SpConst_Rotate.Y = j.SpringConst_Rotate.Y;
            joint.SpConst_Rotate.Z = j.SpringConst_Rotate.Z;
        }
    }
}
