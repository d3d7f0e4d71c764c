/*
 * Keeps a pair of dictionaries for each object category of a Pmx model: vertices, materials,
 * bones, morphs and bodies. One maps list position to object, and the other maps the object back
 * to its position. UpdateRef walks the integer indices stored in the model and sets the matching
 * object references through the position-to-object tables. These indices sit in morph offsets,
 * vertex weights, bone links and IK data, node elements, bodies and joints. UpdateIndex goes the
 * other way and rewrites each index from its reference through the object-to-position tables. Any
 * index or reference that cannot be found becomes null and -1.
 */
namespace PMDEditor
{
    using System;
    using System.Collections.Generic;
    using PEPlugin.Pmx;
    using PEPlugin.Vme;
    using SlimDX;

    public class PmxObjectIndexManager
    {
        /// <summary>
        /// Each category has a paired set of tables. The Ix…Table side (position to object) is read
        /// by UpdateRef, and the …IxTable side (object to position) is read by UpdateIndex.
        /// CreateTable_IxToRef fills both sides together from the same list, so for a category
        /// built that way they are inverses of each other.
        /// </summary>
        public Dictionary<int, PmxVertex> th;
        public Dictionary<PmxVertex, int> ti;
        public Dictionary<int, PmxMaterial> tj;
        public Dictionary<PmxMaterial, int> tk;
        public Dictionary<int, PmxBone> tl;
        public Dictionary<PmxBone, int> tm;
        public Dictionary<int, PmxMorph> tn;
        public Dictionary<PmxMorph, int> tp;
        public Dictionary<int, PmxBody> tq;
        public Dictionary<PmxBody, int> tr;
        public Dictionary<int, PmxVertex> IxVertexTable
        {
            get { return this.th; }
            set { this.th = value; }
        }
        public Dictionary<PmxVertex, int> VertexIxTable
        {
            get { return this.ti; }
            set { this.ti = value; }
        }
        public Dictionary<int, PmxMaterial> IxMaterialTable
        {
            get { return this.tj; }
            set { this.tj = value; }
        }
        public Dictionary<PmxMaterial, int> MaterialIxTable
        {
            get { return this.tk; }
            set { this.tk = value; }
        }
        public Dictionary<int, PmxBone> IxBoneTable
        {
            get { return this.tl; }
            set { this.tl = value; }
        }
        public Dictionary<PmxBone, int> BoneIxTable
        {
            get { return this.tm; }
            set { this.tm = value; }
        }
        public Dictionary<int, PmxMorph> IxMorphTable
        {
            get { return this.tn; }
            set { this.tn = value; }
        }
        public Dictionary<PmxMorph, int> MorphIxTable
        {
            get { return this.tp; }
            set { this.tp = value; }
        }
        public Dictionary<int, PmxBody> IxBodyTable
        {
            get { return this.tq; }
            set { this.tq = value; }
        }
        public Dictionary<PmxBody, int> BodyIxTable
        {
            get { return this.tr; }
            set { this.tr = value; }
        }

        /// <summary>
        /// None matches no branch in CreateTable_IxToRef, UpdateRef or UpdateIndex, so calls with
        /// None change nothing. All enters every category branch. Each other value enters only its
        /// own branch.
        /// </summary>
        public enum ObjectType
        {
            None,
            All,
            Vertex,
            Material,
            Bone,
            Morph,
            Body
        };

        /// <summary>
        /// Starts with empty, non-null tables. While a table is empty, UpdateRef or UpdateIndex for
        /// its category clears every index and reference it visits to -1 and null.
        /// </summary>
        public PmxObjectIndexManager()
        {
            this.IxVertexTable = new Dictionary<int, PmxVertex>(0);
            this.VertexIxTable = new Dictionary<PmxVertex, int>(0);
            this.IxMaterialTable = new Dictionary<int, PmxMaterial>(0);
            this.MaterialIxTable = new Dictionary<PmxMaterial, int>(0);
            this.IxBoneTable = new Dictionary<int, PmxBone>(0);
            this.BoneIxTable = new Dictionary<PmxBone, int>(0);
            this.IxMorphTable = new Dictionary<int, PmxMorph>(0);
            this.MorphIxTable = new Dictionary<PmxMorph, int>(0);
            this.IxBodyTable = new Dictionary<int, PmxBody>(0);
            this.BodyIxTable = new Dictionary<PmxBody, int>(0);
        }

        /// <summary>
        /// Builds the tables for obj and resolves references from the current indices straight
        /// away. The instance then holds a snapshot of the list order at construction. Tables for
        /// categories outside obj stay empty.
        /// </summary>
        public PmxObjectIndexManager(Pmx pmx, ObjectType obj = ObjectType.All)
            : this()
        {
            this.CreateTable_IxToRef(pmx, obj);
            this.UpdateRef(pmx, obj);
        }

        /// <summary>
        /// Empties the existing dictionaries in place. CreateTable_IxToRef instead swaps in new
        /// dictionary instances, so code holding a table taken from a property sees this clear but
        /// not a rebuild.
        /// </summary>
        public void ClearTable()
        {
            this.IxVertexTable.Clear();
            this.VertexIxTable.Clear();
            this.IxMaterialTable.Clear();
            this.MaterialIxTable.Clear();
            this.IxBoneTable.Clear();
            this.BoneIxTable.Clear();
            this.IxMorphTable.Clear();
            this.MorphIxTable.Clear();
            this.IxBodyTable.Clear();
            this.BodyIxTable.Clear();
        }

        /// <summary>
        /// For each selected category, replaces both tables with new dictionaries sized to the list
        /// and fills them in the list's current order. Keys of the position-to-object table are
        /// unique by construction. If the same object appears twice in a list, adding it a second
        /// time to the object-to-position table throws an ArgumentException, and the rebuild stops
        /// partway. Example: a bone list of 3 bones gives 0, 1 and 2 as keys on one side and as
        /// values on the other.
        /// </summary>
        public void CreateTable_IxToRef(Pmx pmx, ObjectType obj = ObjectType.All)
        {
            if ((obj == ObjectType.All) || (obj == ObjectType.Vertex))
            {
                this.IxVertexTable = new Dictionary<int, PmxVertex>(pmx.VertexList.Count);
                this.VertexIxTable = new Dictionary<PmxVertex, int>(pmx.VertexList.Count);
                for (int i = 0; i < pmx.VertexList.Count; i++)
                {
                    this.IxVertexTable.Add(i, pmx.VertexList[i]);
                    this.VertexIxTable.Add(pmx.VertexList[i], i);
                }
            }
            if ((obj == ObjectType.All) || (obj == ObjectType.Material))
            {
                this.IxMaterialTable = new Dictionary<int, PmxMaterial>(pmx.MaterialList.Count);
                this.MaterialIxTable = new Dictionary<PmxMaterial, int>(pmx.MaterialList.Count);
                for (int i = 0; i < pmx.MaterialList.Count; i++)
                {
                    this.IxMaterialTable.Add(i, pmx.MaterialList[i]);
                    this.MaterialIxTable.Add(pmx.MaterialList[i], i);
                }
            }
            if ((obj == ObjectType.All) || (obj == ObjectType.Bone))
            {
                this.IxBoneTable = new Dictionary<int, PmxBone>(pmx.BoneList.Count);
                this.BoneIxTable = new Dictionary<PmxBone, int>(pmx.BoneList.Count);
                for (int i = 0; i < pmx.BoneList.Count; i++)
                {
                    this.IxBoneTable.Add(i, pmx.BoneList[i]);
                    this.BoneIxTable.Add(pmx.BoneList[i], i);
                }
            }
            if ((obj == ObjectType.All) || (obj == ObjectType.Morph))
            {
                this.IxMorphTable = new Dictionary<int, PmxMorph>(pmx.MorphList.Count);
                this.MorphIxTable = new Dictionary<PmxMorph, int>(pmx.MorphList.Count);
                for (int i = 0; i < pmx.MorphList.Count; i++)
                {
                    this.IxMorphTable.Add(i, pmx.MorphList[i]);
                    this.MorphIxTable.Add(pmx.MorphList[i], i);
                }
            }
            if ((obj == ObjectType.All) || (obj == ObjectType.Body))
            {
                this.IxBodyTable = new Dictionary<int, PmxBody>(pmx.BodyList.Count);
                this.BodyIxTable = new Dictionary<PmxBody, int>(pmx.BodyList.Count);
                for (int i = 0; i < pmx.BodyList.Count; i++)
                {
                    this.IxBodyTable.Add(i, pmx.BodyList[i]);
                    this.BodyIxTable.Add(pmx.BodyList[i], i);
                }
            }
        }

        /// <summary>
        /// Turns stored indices into object references, category by category. A category's branch
        /// resolves every place that points into its list, even when that place lives in another
        /// list; the Bone branch, for example, touches vertex weights, bones, bone morphs, node
        /// elements and bodies. An index missing from the table, such as -1 or one at or past the
        /// list count, clears the reference and sets the index to -1. Example: with 10 vertices, a
        /// vertex morph offset with index 12 ends with RefVertex null and Index -1.
        /// </summary>
        public void UpdateRef(Pmx pmx, ObjectType obj = ObjectType.All)
        {
            if ((obj == ObjectType.All) || (obj == ObjectType.Vertex))
            {
                // Vertex and UV morphs both point into the vertex list, and they are checked with
                // two separate ifs. Each loop assumes every offset of such a morph has the
                // matching offset type: a failed as-cast gives null, and the member access then
                // throws.
                for (int i = 0; i < pmx.MorphList.Count; i++)
                {
                    PmxMorph morph = pmx.MorphList[i];
                    if (morph.OffsetList.Count > 0)
                    {
                        if (morph.IsVertex)
                        {
                            for (int j = 0; j < morph.OffsetList.Count; j++)
                            {
                                PmxVertexMorph vm = morph.OffsetList[j] as PmxVertexMorph;
                                if (this.IxVertexTable.ContainsKey(vm.Index))
                                {
                                    vm.RefVertex = this.IxVertexTable[vm.Index];
                                }
                                else
                                {
                                    vm.RefVertex = null;
                                    vm.Index = -1;
                                }
                            }
                        }
                        if (morph.IsUV)
                        {
                            for (int j = 0; j < morph.OffsetList.Count; j++)
                            {
                                PmxUVMorph vm = morph.OffsetList[j] as PmxUVMorph;
                                if (this.IxVertexTable.ContainsKey(vm.Index))
                                {
                                    vm.RefVertex = this.IxVertexTable[vm.Index];
                                }
                                else
                                {
                                    vm.RefVertex = null;
                                    vm.Index = -1;
                                }
                            }
                        }
                    }
                }
            }
            // Only material morph offsets refer to materials, so this branch visits nothing else.
            if ((obj == ObjectType.All) || (obj == ObjectType.Material))
            {
                for (int i = 0; i < pmx.MorphList.Count; i++)
                {
                    PmxMorph morph = pmx.MorphList[i];
                    if ((morph.OffsetList.Count > 0) && (morph.IsMaterial))
                    {
                        for (int j = 0; j < morph.OffsetList.Count; j++)
                        {
                            PmxMaterialMorph vm = morph.OffsetList[j] as PmxMaterialMorph;
                            if (this.IxMaterialTable.ContainsKey(vm.Index))
                            {
                                vm.RefMaterial = this.IxMaterialTable[vm.Index];
                            }
                            else
                            {
                                vm.RefMaterial = null;
                                vm.Index = -1;
                            }
                        }
                    }
                }
            }
            if ((obj == ObjectType.All) || (obj == ObjectType.Bone))
            {
                // Resolves each weight entry of every vertex on its own. A vertex whose Bone is -1
                // or out of range ends with RefBone null and Bone -1 for that entry.
                for (int i = 0; i < pmx.VertexList.Count; i++)
                {
                    PmxVertex v = pmx.VertexList[i];
                    for (int j = 0; j < v.Weight.Length; j++)
                        if (this.IxBoneTable.ContainsKey(v.Weight[j].Bone))
                        {
                            v.Weight[j].RefBone = this.IxBoneTable[v.Weight[j].Bone];
                        }
                        else
                        {
                            v.Weight[j].RefBone = null;
                            v.Weight[j].Bone = -1;
                        }
                }
                // A bone carries five kinds of bone links: Parent, To_Bone, AppendParent, the IK
                // target and each IK link. Each one is resolved independently, so one invalid link
                // leaves the others intact. Example: a root bone stored with Parent -1 keeps -1
                // and gets a null RefParent.
                for (int i = 0; i < pmx.BoneList.Count; i++)
                {
                    PmxBone b = pmx.BoneList[i];
                    if (this.IxBoneTable.ContainsKey(b.Parent))
                    {
                        b.RefParent = this.IxBoneTable[b.Parent];
                    }
                    else
                    {
                        b.RefParent = null;
                        b.Parent = -1;
                    }
                    if (this.IxBoneTable.ContainsKey(b.To_Bone))
                    {
                        b.RefTo_Bone = this.IxBoneTable[b.To_Bone];
                    }
                    else
                    {
                        b.RefTo_Bone = null;
                        b.To_Bone = -1;
                    }
                    if (this.IxBoneTable.ContainsKey(b.AppendParent))
                    {
                        b.RefAppendParent = this.IxBoneTable[b.AppendParent];
                    }
                    else
                    {
                        b.RefAppendParent = null;
                        b.AppendParent = -1;
                    }
                    if (this.IxBoneTable.ContainsKey(b.IK.Target))
                    {
                        b.IK.RefTarget = this.IxBoneTable[b.IK.Target];
                    }
                    else
                    {
                        b.IK.RefTarget = null;
                        b.IK.Target = -1;
                    }
                    for (int j = 0; j < b.IK.LinkList.Count; j++)
                        if (this.IxBoneTable.ContainsKey(b.IK.LinkList[j].Bone))
                        {
                            b.IK.LinkList[j].RefBone = this.IxBoneTable[b.IK.LinkList[j].Bone];
                        }
                        else
                        {
                            b.IK.LinkList[j].RefBone = null;
                            b.IK.LinkList[j].Bone = -1;
                        }
                }
                // Bone morph offsets are resolved like the other morph kinds, with the same
                // as-cast assumption about offset types.
                for (int i = 0; i < pmx.MorphList.Count; i++)
                {
                    PmxMorph morph = pmx.MorphList[i];
                    if ((morph.OffsetList.Count > 0) && (morph.IsBone))
                    {
                        for (int j = 0; j < morph.OffsetList.Count; j++)
                        {
                            PmxBoneMorph vm = morph.OffsetList[j] as PmxBoneMorph;
                            if (this.IxBoneTable.ContainsKey(vm.Index))
                            {
                                vm.RefBone = this.IxBoneTable[vm.Index];
                            }
                            else
                            {
                                vm.RefBone = null;
                                vm.Index = -1;
                            }
                        }
                    }
                }
                // Reads node elements as bone indices only when their ElementType is Bone. Morph
                // elements are left for the Morph branch, so a Bone-only call never clears them.
                for (int i = 0; i < pmx.NodeList.Count; i++)
                {
                    PmxNode node = pmx.NodeList[i];
                    for (int j = 0; j < node.ElementList.Count; j++)
                    {
                        PmxNode.NodeElement elm = node.ElementList[j];
                        if (elm.ElementType == PmxNode.ElementType.Bone)
                        {
                            if (this.IxBoneTable.ContainsKey(elm.Index))
                            {
                                elm.RefBone = this.IxBoneTable[elm.Index];
                            }
                            else
                            {
                                elm.RefBone = null;
                                elm.Index = -1;
                            }
                        }
                    }
                }
                // Each rigid body holds a single bone index, and a body with no valid bone ends
                // with RefBone null and Bone -1.
                for (int i = 0; i < pmx.BodyList.Count; i++)
                {
                    PmxBody b = pmx.BodyList[i];
                    if (this.IxBoneTable.ContainsKey(b.Bone))
                    {
                        b.RefBone = this.IxBoneTable[b.Bone];
                    }
                    else
                    {
                        b.RefBone = null;
                        b.Bone = -1;
                    }
                }
            }
            if ((obj == ObjectType.All) || (obj == ObjectType.Morph))
            {
                // Group morph offsets index into the morph list itself, so they are resolved
                // through the morph table.
                for (int i = 0; i < pmx.MorphList.Count; i++)
                {
                    PmxMorph morph = pmx.MorphList[i];
                    if ((morph.OffsetList.Count > 0) && (morph.IsGroup))
                    {
                        for (int j = 0; j < morph.OffsetList.Count; j++)
                        {
                            PmxGroupMorph vm = morph.OffsetList[j] as PmxGroupMorph;
                            if (this.IxMorphTable.ContainsKey(vm.Index))
                            {
                                vm.RefMorph = this.IxMorphTable[vm.Index];
                            }
                            else
                            {
                                vm.RefMorph = null;
                                vm.Index = -1;
                            }
                        }
                    }
                }
                // Morph-type node elements are handled here, mirroring the bone-type handling in
                // the Bone branch.
                for (int i = 0; i < pmx.NodeList.Count; i++)
                {
                    PmxNode node = pmx.NodeList[i];
                    for (int j = 0; j < node.ElementList.Count; j++)
                    {
                        PmxNode.NodeElement elm = node.ElementList[j];
                        if (elm.ElementType == PmxNode.ElementType.Morph)
                        {
                            if (this.IxMorphTable.ContainsKey(elm.Index))
                            {
                                elm.RefMorph = this.IxMorphTable[elm.Index];
                            }
                            else
                            {
                                elm.RefMorph = null;
                                elm.Index = -1;
                            }
                        }
                    }
                }
            }
            if ((obj == ObjectType.All) || (obj == ObjectType.Body))
            {
                // Each joint links two bodies. BodyA and BodyB are resolved separately, so a joint
                // can end with one side valid and the other at -1.
                for (int i = 0; i < pmx.JointList.Count; i++)
                {
                    PmxJoint j = pmx.JointList[i];
                    if (this.IxBodyTable.ContainsKey(j.BodyA))
                    {
                        j.RefBodyA = this.IxBodyTable[j.BodyA];
                    }
                    else
                    {
                        j.RefBodyA = null;
                        j.BodyA = -1;
                    }
                    if (this.IxBodyTable.ContainsKey(j.BodyB))
                    {
                        j.RefBodyB = this.IxBodyTable[j.BodyB];
                    }
                    else
                    {
                        j.RefBodyB = null;
                        j.BodyB = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Reverse of UpdateRef. It rewrites every stored index from its object reference through
        /// the object-to-position tables, visiting the same places in the same category branches.
        /// Those tables must already match the current lists, so rebuild them with
        /// CreateTable_IxToRef after editing. A null reference, or one whose object is no longer in
        /// the table, ends as null and -1. Example: if a bone moves from position 5 to 2 and the
        /// tables are rebuilt, every index pointing at it becomes 2; a removed bone gives -1.
        /// </summary>
        public void UpdateIndex(Pmx pmx, ObjectType obj = ObjectType.All)
        {
            if ((obj == ObjectType.All) || (obj == ObjectType.Vertex))
            {
                for (int i = 0; i < pmx.MorphList.Count; i++)
                {
                    PmxMorph morph = pmx.MorphList[i];
                    if (morph.OffsetList.Count > 0)
                    {
                        if (morph.IsVertex)
                        {
                            for (int j = 0; j < morph.OffsetList.Count; j++)
                            {
                                PmxVertexMorph vm = morph.OffsetList[j] as PmxVertexMorph;
                                // The null test comes first because Dictionary.ContainsKey throws
                                // an ArgumentNullException on a null key.
                                if ((vm.RefVertex != null) && (this.VertexIxTable.ContainsKey(vm.RefVertex)))
                                {
                                    vm.Index = this.VertexIxTable[vm.RefVertex];
                                }
                                else
                                {
                                    vm.RefVertex = null;
                                    vm.Index = -1;
                                }
                            }
                        }
                        if (morph.IsUV)
                        {
                            for (int j = 0; j < morph.OffsetList.Count; j++)
                            {
                                PmxUVMorph vm = morph.OffsetList[j] as PmxUVMorph;
                                if ((vm.RefVertex != null) && (this.VertexIxTable.ContainsKey(vm.RefVertex)))
                                {
                                    vm.Index = this.VertexIxTable[vm.RefVertex];
                                }
                                else
                                {
                                    vm.RefVertex = null;
                                    vm.Index = -1;
                                }
                            }
                        }
                    }
                }
            }
            if ((obj == ObjectType.All) || (obj == ObjectType.Material))
            {
                // Material morph offsets take their new index from the rebuilt material table, so
                // they follow a material when the material list is reordered.
                for (int i = 0; i < pmx.MorphList.Count; i++)
                {
                    PmxMorph morph = pmx.MorphList[i];
                    if (morph.OffsetList.Count > 0)
                    {
                        if ((morph.OffsetList.Count > 0) && (morph.IsMaterial))
                        {
                            for (int j = 0; j < morph.OffsetList.Count; j++)
                            {
                                PmxMaterialMorph vm = morph.OffsetList[j] as PmxMaterialMorph;
                                if ((vm.RefMaterial != null) && (this.MaterialIxTable.ContainsKey(vm.RefMaterial)))
                                {
                                    vm.Index = this.MaterialIxTable[vm.RefMaterial];
                                }
                                else
                                {
                                    vm.RefMaterial = null;
                                    vm.Index = -1;
                                }
                            }
                        }
                    }
                }
            }
            if ((obj == ObjectType.All) || (obj == ObjectType.Bone))
            {
                for (int i = 0; i < pmx.VertexList.Count; i++)
                {
                    PmxVertex v = pmx.VertexList[i];
                    // Weights follow their bone object, so after the bone list is reordered a
                    // vertex still points at the same bone under its new index.
                    for (int j = 0; j < v.Weight.Length; j++)
                        if ((v.Weight[j].RefBone != null) && (this.BoneIxTable.ContainsKey(v.Weight[j].RefBone)))
                        {
                            v.Weight[j].Bone = this.BoneIxTable[v.Weight[j].RefBone];
                        }
                        else
                        {
                            v.Weight[j].RefBone = null;
                            v.Weight[j].Bone = -1;
                        }
                }
                // Rewrites the same five links as in UpdateRef, each from its reference. A link
                // whose bone was removed becomes null and -1 on its own.
                for (int i = 0; i < pmx.BoneList.Count; i++)
                {
                    PmxBone b = pmx.BoneList[i];
                    if ((b.RefParent != null) && (this.BoneIxTable.ContainsKey(b.RefParent)))
                    {
                        b.Parent = this.BoneIxTable[b.RefParent];
                    }
                    else
                    {
                        b.RefParent = null;
                        b.Parent = -1;
                    }
                    if ((b.RefTo_Bone != null) && (this.BoneIxTable.ContainsKey(b.RefTo_Bone)))
                    {
                        b.To_Bone = this.BoneIxTable[b.RefTo_Bone];
                    }
                    else
                    {
                        b.RefTo_Bone = null;
                        b.To_Bone = -1;
                    }
                    if ((b.RefAppendParent != null) && (this.BoneIxTable.ContainsKey(b.RefAppendParent)))
                    {
                        b.AppendParent = this.BoneIxTable[b.RefAppendParent];
                    }
                    else
                    {
                        b.RefAppendParent = null;
                        b.AppendParent = -1;
                    }
                    if ((b.IK.RefTarget != null) && (this.BoneIxTable.ContainsKey(b.IK.RefTarget)))
                    {
                        b.IK.Target = this.BoneIxTable[b.IK.RefTarget];
                    }
                    else
                    {
                        b.IK.RefTarget = null;
                        b.IK.Target = -1;
                    }
                    for (int j = 0; j < b.IK.LinkList.Count; j++)
                        if ((b.IK.LinkList[j].RefBone != null) && (this.BoneIxTable.ContainsKey(b.IK.LinkList[j].RefBone)))
                        {
                            b.IK.LinkList[j].Bone = this.BoneIxTable[b.IK.LinkList[j].RefBone];
                        }
                        else
                        {
                            b.IK.LinkList[j].RefBone = null;
                            b.IK.LinkList[j].Bone = -1;
                        }
                }
                // Bone morph offsets get their indices back from their RefBone, and RefBone must
                // have been set earlier, for example by UpdateRef.
                for (int i = 0; i < pmx.MorphList.Count; i++)
                {
                    PmxMorph morph = pmx.MorphList[i];
                    if ((morph.OffsetList.Count > 0) && (morph.IsBone))
                    {
                        for (int j = 0; j < morph.OffsetList.Count; j++)
                        {
                            PmxBoneMorph vm = morph.OffsetList[j] as PmxBoneMorph;
                            if ((vm.RefBone != null) && (this.BoneIxTable.ContainsKey(vm.RefBone)))
                            {
                                vm.Index = this.BoneIxTable[vm.RefBone];
                            }
                            else
                            {
                                vm.RefBone = null;
                                vm.Index = -1;
                            }
                        }
                    }
                }
                // Only bone-type node elements are rewritten here. Morph-type elements wait for
                // the Morph branch, so a Bone-only call leaves them untouched.
                for (int i = 0; i < pmx.NodeList.Count; i++)
                {
                    PmxNode node = pmx.NodeList[i];
                    for (int j = 0; j < node.ElementList.Count; j++)
                    {
                        PmxNode.NodeElement elm = node.ElementList[j];
                        if (elm.ElementType == PmxNode.ElementType.Bone)
                        {
                            if ((elm.RefBone != null) && (this.BoneIxTable.ContainsKey(elm.RefBone)))
                            {
                                elm.Index = this.BoneIxTable[elm.RefBone];
                            }
                            else
                            {
                                elm.RefBone = null;
                                elm.Index = -1;
                            }
                        }
                    }
                }
                // Bodies keep their bone through RefBone, so reordering the bone list updates Bone
                // to the new position.
                for (int i = 0; i < pmx.BodyList.Count; i++)
                {
                    PmxBody b = pmx.BodyList[i];
                    if ((b.RefBone != null) && (this.BoneIxTable.ContainsKey(b.RefBone)))
                    {
                        b.Bone = this.BoneIxTable[b.RefBone];
                    }
                    else
                    {
                        b.RefBone = null;
                        b.Bone = -1;
                    }
                }
            }
            if ((obj == ObjectType.All) || (obj == ObjectType.Morph))
            {
                // Group morphs point at other morphs, so reordering the morph list needs this pass
                // to keep each group pointing at the same members.
                for (int i = 0; i < pmx.MorphList.Count; i++)
                {
                    PmxMorph morph = pmx.MorphList[i];
                    if (morph.OffsetList.Count > 0)
                    {
                        if ((morph.OffsetList.Count > 0) && (morph.IsGroup))
                        {
                            for (int j = 0; j < morph.OffsetList.Count; j++)
                            {
                                PmxGroupMorph vm = morph.OffsetList[j] as PmxGroupMorph;
                                if ((vm.RefMorph != null) && (this.MorphIxTable.ContainsKey(vm.RefMorph)))
                                {
                                    vm.Index = this.MorphIxTable[vm.RefMorph];
                                }
                                else
                                {
                                    vm.RefMorph = null;
                                    vm.Index = -1;
                                }
                            }
                        }
                    }
                }
                // Morph-type node elements get their indices from the rebuilt morph table in the
                // same way.
                for (int i = 0; i < pmx.NodeList.Count; i++)
                {
                    PmxNode node = pmx.NodeList[i];
                    for (int j = 0; j < node.ElementList.Count; j++)
                    {
                        PmxNode.NodeElement elm = node.ElementList[j];
                        if (elm.ElementType == PmxNode.ElementType.Morph)
                        {
                            if ((elm.RefMorph != null) && (this.MorphIxTable.ContainsKey(elm.RefMorph)))
                            {
                                elm.Index = this.MorphIxTable[elm.RefMorph];
                            }
                            else
                            {
                                elm.RefMorph = null;
                                elm.Index = -1;
                            }
                        }
                    }
                }
            }
            if ((obj == ObjectType.All) || (obj == ObjectType.Body))
            {
                // Joint ends are rewritten from RefBodyA and RefBodyB, so joints keep their bodies
                // when the body list is reordered.
                for (int i = 0; i < pmx.JointList.Count; i++)
                {
                    PmxJoint j = pmx.JointList[i];
                    if ((j.RefBodyA != null) && (this.BodyIxTable.ContainsKey(j.RefBodyA)))
                    {
                        j.BodyA = this.BodyIxTable[j.RefBodyA];
                    }
                    else
                    {
                        j.RefBodyA = null;
                        j.BodyA = -1;
                    }
                    if ((j.RefBodyB != null) && (this.BodyIxTable.ContainsKey(j.RefBodyB)))
                    {
                        j.BodyB = this.BodyIxTable[j.RefBodyB];
                    }
                    else
                    {
                        j.RefBodyB = null;
                        j.BodyB = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a temporary manager for obj, whose constructor already resolves references, and
        /// then resolves them again with the same unchanged tables. The manager and its tables are
        /// dropped when the method returns. A later UpdateIndex therefore needs its own instance,
        /// with tables rebuilt from the edited lists.
        /// </summary>
        public static void UpdateObjectRef(Pmx pmx, ObjectType obj = ObjectType.All)
        {
            PmxObjectIndexManager om = new PmxObjectIndexManager(pmx, obj);
            om.UpdateRef(pmx, obj);
        }
    }
}
