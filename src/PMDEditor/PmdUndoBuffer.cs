/*
 * Snapshots the index fields that link parts of a Pmx model together, so they can be written back
 * after bones, materials, morphs or bodies are renumbered. Each Remap buffer's constructor walks
 * the model's lists and records, per element in list order, the indexes pointing at the remapped
 * kind. Its static ResetIndex walks the same lists and writes those numbers back by position.
 * Every restore loop stops at the shorter of the saved array and the current list, so extra
 * elements on either side are left alone.
 */
using System;
using System.Linq;

namespace PMDEditor
{
    /// <summary>
    /// Pairs a vertex index with a position vector; the constructor just stores both.
    /// </summary>
    public struct VertexIndexPosition
    {
        public int Index;
        public SlimDX.Vector3 Position;
        public VertexIndexPosition(int index, SlimDX.Vector3 position)
        {
            this.Index = index;
            this.Position = position;
        }
    }

    /// <summary>
    /// Event data holding an undo buffer and a redo buffer; the parameterless constructor leaves
    /// both null.
    /// </summary>
    public class PmdUndoEventArgs : EventArgs
    {
        public PmdUndoBuffer Undo;
        public PmdUndoBuffer Redo;
        public PmdUndoEventArgs() { }
        public PmdUndoEventArgs(PmdUndoBuffer undo, PmdUndoBuffer redo)
        {
            this.Undo = undo;
            this.Redo = redo;
        }
    }

    /// <summary>
    /// Saves and restores the material index of every offset in material morphs, for undoing a
    /// material renumbering.
    /// </summary>
    public class PmdRemapMaterialUndoBuffer : PmdUndoBuffer
    {
        public class Morph
        {
            public int[] Materials;
            /// <summary>
            /// Records one index per offset only when the morph is a material morph; other morphs
            /// get a null array, which ResetIndex treats as nothing to restore.
            /// </summary>
            public Morph(PmxMorph morph)
            {
                if (morph.IsMaterial)
                {
                    this.Materials = new int[morph.OffsetList.Count];
                    for (int i = 0; i < this.Materials.Length; i++) this.Materials[i] = ((PmxMaterialMorph)morph.OffsetList[i]).Index;
                }
                else
                {
                    this.Materials = null;
                }
            }
            /// <summary>
            /// Writes saved indexes back by offset position, skipping the morph if nothing was
            /// saved or it is no longer a material morph; with 4 saved indexes and 3 current
            /// offsets, offsets 0 to 2 are restored.
            /// </summary>
            public void ResetIndex(PmxMorph morph)
            {
                if (this.Materials == null || !morph.IsMaterial) return;
                int count = Math.Min(this.Materials.Length, morph.OffsetList.Count);
                for (int i = 0; i < count; i++)
                {
                    ((PmxMaterialMorph)morph.OffsetList[i]).Index = this.Materials[i];
                }
            }
        }

        /// <summary>
        /// One entry per morph, at the same position the morph had in the model's MorphList when
        /// captured.
        /// </summary>
        public PmdRemapMaterialUndoBuffer.Morph[] Morphs;

        public PmdRemapMaterialUndoBuffer(Pmx pmx)
        {
            int n;

            n = pmx.MorphList.Count;
            this.Morphs = new PmdRemapMaterialUndoBuffer.Morph[n];
            for (int i = 0; i < n; i++) this.Morphs[i] = new PmdRemapMaterialUndoBuffer.Morph(pmx.MorphList[i]);
        }

        /// <summary>
        /// Restores morphs by position up to the shorter count; a model that gained morphs since
        /// the snapshot keeps the new ones unchanged.
        /// </summary>
        public static void ResetIndex(PmdRemapMaterialUndoBuffer buf, Pmx pmx)
        {
            int count;

            count = Math.Min(buf.Morphs.Length, pmx.MorphList.Count);
            for (int i = 0; i < count; i++) buf.Morphs[i].ResetIndex(pmx.MorphList[i]);
        }
    }

    /// <summary>
    /// Saves every field that refers to a bone by index, across bones, vertex weights, bone morphs,
    /// display nodes and rigid bodies, so a bone renumbering can be undone.
    /// </summary>
    public class PmdRemapBoneUndoBuffer : PmdUndoBuffer
    {
        public class Bone
        {
            /// <summary>
            /// Bone indexes of the IK links in link order; null when the bone had no IK at capture
            /// time.
            /// </summary>
            public int[] Links;
            public int Parent = -1;
            public int To = -1;
            public int AppendParent = -1;
            public int Target = -1;
            public Bone(PmxBone bone)
            {
                this.Parent = bone.Parent;
                this.To = bone.To_Bone;
                this.AppendParent = bone.AppendParent;
                if (bone.IK != null)
                {
                    this.Target = bone.IK.Target;
                    this.Links = new int[bone.IK.LinkList.Count];
                    for (int i = 0; i < this.Links.Length; i++) this.Links[i] = bone.IK.LinkList[i].Bone;
                }
                else
                {
                    this.Target = -1;
                    this.Links = null;
                }
            }
            /// <summary>
            /// Restores parent, tail bone and append parent unconditionally; the IK target and
            /// links are written only if the bone currently has IK, and links stop at the shorter
            /// of the two link counts.
            /// </summary>
            public void ResetIndex(PmxBone bone)
            {
                bone.Parent = this.Parent;
                bone.To_Bone = this.To;
                bone.AppendParent = this.AppendParent;
                if (bone.IK != null)
                {
                    bone.IK.Target = this.Target;
                    int count = Math.Min(bone.IK.LinkList.Count, this.Links.Length);
                    for (int i = 0; i < count; i++)
                    {
                        bone.IK.LinkList[i].Bone = this.Links[i];
                    }
                }
            }
        }

        /// <summary>
        /// Holds a vertex's deform type and its weight entries.
        /// </summary>
        public class Vertex
        {
            public PmxVertex.DeformType Deform;
            public PmxVertex.BoneWeight[] Weight;
            public Vertex(PmxVertex vertex)
            {
                this.Deform = vertex.Deform;
                // A separate array is allocated so that later replacing entries in the vertex's
                // own array does not change the snapshot.
                this.Weight = new PmxVertex.BoneWeight[vertex.Weight.Length];
                for (int i = 0; i < vertex.Weight.Length; i++) this.Weight[i] = vertex.Weight[i];
            }
            /// <summary>
            /// Restores the deform type, then the weight entries by position up to the shorter
            /// array length.
            /// </summary>
            public void ResetIndex(PmxVertex vertex)
            {
                if (this.Weight == null) return;
                vertex.Deform = this.Deform;
                int count = Math.Min(this.Weight.Length, vertex.Weight.Length);
                for (int i = 0; i < count; i++) vertex.Weight[i] = this.Weight[i];
            }
        }

        /// <summary>
        /// Bone indexes of each offset in a bone morph; null for every other kind of morph.
        /// </summary>
        public class Morph
        {
            public int[] Bones;
            public Morph(PmxMorph morph)
            {
                if (morph.Kind == PmxMorph.OffsetKind.Bone)
                {
                    this.Bones = new int[morph.OffsetList.Count];
                    for (int i = 0; i < this.Bones.Length; i++) this.Bones[i] = ((PmxBoneMorph)morph.OffsetList[i]).Index;
                }
                else
                {
                    this.Bones = null;
                }
            }
            /// <summary>
            /// Skips morphs with no saved indexes or whose kind is no longer Bone, then restores
            /// offsets by position.
            /// </summary>
            public void ResetIndex(PmxMorph morph)
            {
                if (this.Bones == null || morph.Kind != PmxMorph.OffsetKind.Bone) return;
                int count = Math.Min(this.Bones.Length, morph.OffsetList.Count);
                for (int i = 0; i < count; i++)
                {
                    ((PmxBoneMorph)morph.OffsetList[i]).Index = this.Bones[i];
                }
            }
        }

        /// <summary>
        /// Stores one slot per node element: the bone index for bone elements, -1 for anything
        /// else; for elements [bone 5, morph 2, bone 7] the array is {5, -1, 7}.
        /// </summary>
        public class Node
        {
            public int[] Bones;
            public Node(PmxNode node)
            {
                int count = node.ElementList.Count;
                this.Bones = new int[count];
                for (int i = 0; i < count; i++)
                {
                    if (node.ElementList[i].ElementType == PmxNode.ElementType.Bone)
                        this.Bones[i] = node.ElementList[i].Index;
                    else
                        this.Bones[i] = -1;
                }
            }
            /// <summary>
            /// Writes back only slots that are 0 or above, so non-bone elements keep their current
            /// index; in the example above elements 0 and 2 are set to 5 and 7.
            /// </summary>
            public void ResetIndex(PmxNode node)
            {
                if (this.Bones == null) return;
                int count = Math.Min(this.Bones.Length, node.ElementList.Count);
                for (int i = 0; i < count; i++)
                {
                    if (this.Bones[i] >= 0)
                        node.ElementList[i].Index = this.Bones[i];
                }
            }
        }

        public class Body
        {
            public int Bone;
            public Body(PmxBody body)
            {
                this.Bone = body.Bone;
            }
            public void ResetIndex(PmxBody body)
            {
                body.Bone = this.Bone;
            }
        }

        /// <summary>
        /// Each array is indexed like the model list it was built from.
        /// </summary>
        public PmdRemapBoneUndoBuffer.Bone[] Bones;
        public PmdRemapBoneUndoBuffer.Vertex[] Vertexs;
        public PmdRemapBoneUndoBuffer.Morph[] Morphs;
        public PmdRemapBoneUndoBuffer.Node[] Nodes;
        public PmdRemapBoneUndoBuffer.Body[] Bodys;

        public PmdRemapBoneUndoBuffer(Pmx pmx)
        {
            int n;

            n = pmx.BoneList.Count;
            this.Bones = new PmdRemapBoneUndoBuffer.Bone[n];
            for (int i = 0; i < n; i++) this.Bones[i] = new PmdRemapBoneUndoBuffer.Bone(pmx.BoneList[i]);

            n = pmx.VertexList.Count;
            this.Vertexs = new PmdRemapBoneUndoBuffer.Vertex[n];
            for (int i = 0; i < n; i++) this.Vertexs[i] = new PmdRemapBoneUndoBuffer.Vertex(pmx.VertexList[i]);

            n = pmx.MorphList.Count;
            this.Morphs = new PmdRemapBoneUndoBuffer.Morph[n];
            for (int i = 0; i < n; i++) this.Morphs[i] = new PmdRemapBoneUndoBuffer.Morph(pmx.MorphList[i]);

            n = pmx.NodeList.Count;
            this.Nodes = new PmdRemapBoneUndoBuffer.Node[n];
            for (int i = 0; i < n; i++) this.Nodes[i] = new PmdRemapBoneUndoBuffer.Node(pmx.NodeList[i]);

            n = pmx.BodyList.Count;
            this.Bodys = new PmdRemapBoneUndoBuffer.Body[n];
            for (int i = 0; i < n; i++) this.Bodys[i] = new PmdRemapBoneUndoBuffer.Body(pmx.BodyList[i]);
        }

        /// <summary>
        /// Restores each category independently, each loop bounded by the shorter of the saved
        /// array and the current list; for 10 saved bones and a model now holding 12, bones 0 to 9
        /// are reset and 10 and 11 are untouched.
        /// </summary>
        public static void ResetIndex(PmdRemapBoneUndoBuffer buf, Pmx pmx)
        {
            int count;

            count = Math.Min(buf.Bones.Length, pmx.BoneList.Count);
            for (int i = 0; i < count; i++) buf.Bones[i].ResetIndex(pmx.BoneList[i]);

            count = Math.Min(buf.Vertexs.Length, pmx.VertexList.Count);
            for (int i = 0; i < count; i++) buf.Vertexs[i].ResetIndex(pmx.VertexList[i]);

            count = Math.Min(buf.Morphs.Length, pmx.MorphList.Count);
            for (int i = 0; i < count; i++) buf.Morphs[i].ResetIndex(pmx.MorphList[i]);

            count = Math.Min(buf.Nodes.Length, pmx.NodeList.Count);
            for (int i = 0; i < count; i++) buf.Nodes[i].ResetIndex(pmx.NodeList[i]);

            count = Math.Min(buf.Bodys.Length, pmx.BodyList.Count);
            for (int i = 0; i < count; i++) buf.Bodys[i].ResetIndex(pmx.BodyList[i]);
        }
    }

    /// <summary>
    /// Saves the indexes that refer to morphs, namely offsets of group morphs and morph entries in
    /// display nodes, so a morph renumbering can be undone.
    /// </summary>
    public class PmdRemapMorphUndoBuffer : PmdUndoBuffer
    {
        public class Morph
        {
            /// <summary>
            /// Morph indexes of each offset in a group morph; null for other kinds.
            /// </summary>
            public int[] Groups;
            public Morph(PmxMorph morph)
            {
                if (morph.Kind == PmxMorph.OffsetKind.Group)
                {
                    this.Groups = new int[morph.OffsetList.Count];
                    for (int i = 0; i < this.Groups.Length; i++) this.Groups[i] = ((PmxGroupMorph)morph.OffsetList[i]).Index;
                }
                else
                {
                    this.Groups = null;
                }
            }
            /// <summary>
            /// Restores by offset position only if the morph is still a group morph and indexes
            /// were saved.
            /// </summary>
            public void ResetIndex(PmxMorph morph)
            {
                if (this.Groups == null || morph.Kind != PmxMorph.OffsetKind.Group) return;
                int count = Math.Min(this.Groups.Length, morph.OffsetList.Count);
                for (int i = 0; i < count; i++)
                {
                    ((PmxGroupMorph)morph.OffsetList[i]).Index = this.Groups[i];
                }
            }
        }

        /// <summary>
        /// Same layout as the bone snapshot's node entries, but keeps morph element indexes and -1
        /// for the rest.
        /// </summary>
        public class Node
        {
            public int[] Morphs;
            public Node(PmxNode node)
            {
                int count = node.ElementList.Count;
                this.Morphs = new int[count];
                for (int i = 0; i < count; i++)
                {
                    if (node.ElementList[i].ElementType == PmxNode.ElementType.Morph)
                        this.Morphs[i] = node.ElementList[i].Index;
                    else
                        this.Morphs[i] = -1;
                }
            }
            /// <summary>
            /// Non-morph slots hold -1 and are skipped, leaving bone elements untouched.
            /// </summary>
            public void ResetIndex(PmxNode node)
            {
                if (this.Morphs == null) return;
                int count = Math.Min(this.Morphs.Length, node.ElementList.Count);
                for (int i = 0; i < count; i++)
                {
                    if (this.Morphs[i] >= 0)
                        node.ElementList[i].Index = this.Morphs[i];
                }
            }
        }

        public PmdRemapMorphUndoBuffer.Morph[] Morphs;
        public PmdRemapMorphUndoBuffer.Node[] Nodes;

        public PmdRemapMorphUndoBuffer(Pmx pmx)
        {
            int n;

            n = pmx.MorphList.Count;
            this.Morphs = new PmdRemapMorphUndoBuffer.Morph[n];
            for (int i = 0; i < n; i++) this.Morphs[i] = new PmdRemapMorphUndoBuffer.Morph(pmx.MorphList[i]);

            n = pmx.NodeList.Count;
            this.Nodes = new PmdRemapMorphUndoBuffer.Node[n];
            for (int i = 0; i < n; i++) this.Nodes[i] = new PmdRemapMorphUndoBuffer.Node(pmx.NodeList[i]);
        }

        /// <summary>
        /// Restores morphs first and nodes second, each by position up to the shorter count.
        /// </summary>
        public static void ResetIndex(PmdRemapMorphUndoBuffer buf, Pmx pmx)
        {
            int count;

            count = Math.Min(buf.Morphs.Length, pmx.MorphList.Count);
            for (int i = 0; i < count; i++) buf.Morphs[i].ResetIndex(pmx.MorphList[i]);

            count = Math.Min(buf.Nodes.Length, pmx.NodeList.Count);
            for (int i = 0; i < count; i++) buf.Nodes[i].ResetIndex(pmx.NodeList[i]);
        }
    }
    /// <summary>
    /// Saves the two rigid body indexes of every joint so a body renumbering can be undone.
    /// </summary>
    public class PmdRemapBodyUndoBuffer : PmdUndoBuffer
    {
        public class Joint
        {
            public int BodyA;
            public int BodyB;
            public Joint(PmxJoint joint)
            {
                this.BodyA = joint.BodyA;
                this.BodyB = joint.BodyB;
            }
            public void ResetIndex(PmxJoint joint)
            {
                joint.BodyA = this.BodyA;
                joint.BodyB = this.BodyB;
            }
        }

        public PmdRemapBodyUndoBuffer.Joint[] Joints;

        public PmdRemapBodyUndoBuffer(Pmx pmx)
        {
            int n;

            n = pmx.JointList.Count;
            this.Joints = new PmdRemapBodyUndoBuffer.Joint[n];
            for (int i = 0; i < n; i++) this.Joints[i] = new PmdRemapBodyUndoBuffer.Joint(pmx.JointList[i]);
        }

        /// <summary>
        /// Restores joints by position up to the shorter of the saved and current joint counts.
        /// </summary>
        public static void ResetIndex(PmdRemapBodyUndoBuffer buf, Pmx pmx)
        {
            int count = Math.Min(buf.Joints.Length, pmx.JointList.Count);
            for (int i = 0; i < count; i++) buf.Joints[i].ResetIndex(pmx.JointList[i]);
        }
    }
}
