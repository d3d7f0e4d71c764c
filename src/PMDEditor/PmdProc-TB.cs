/*
 * Edits the bone list of a PMX model. It records where a projected edge meets a 2D cut line, and
 * it splits bones into paired front/back bones. It also joins left/right bone pairs through a new
 * centre bone, adds operator bones that drive append (付与) rotation or translation, and sets a
 * bone's local X/Z axes from its tail direction. The bone methods first rewire parent, tail and
 * append references, then insert the new bones. Each insert re-reads the index with IndexOf, so
 * shifts from earlier inserts do not misplace later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX;
using SlimDX.Direct3D9;
using PEPlugin;
using PEPlugin.Pmx;
using PEPlugin.Form;
using PEPlugin.SDX;


namespace PMDEditor
{
    partial class PmdProc
    {

        /// <summary>
        /// Cut比率設定
        /// </summary>
        /// <param name="e">the edge whose CrossRate is set</param>
        /// <param name="projPos">projected vertex positions</param>
        /// <param name="v2ixTable">vertex to its index in projPos</param>
        /// <param name="cutLineSt">切断線開始座標(View2D)</param>
        /// <param name="cutLineEd">切断線終了座標(View2D)</param>
        public static void SetCutRateFromCutLine(PmxEdgeInfo e, VertexIndexPosition[] projPos, Dictionary<PmxVertex, int> v2ixTable, Vector2 cutLineSt, Vector2 cutLineEd)
        {
            // The edge's rate is overwritten on each call, so a rate from an earlier cut line
            // never remains.
            {
                Vector2 crossPoint = new Vector2();
                Vector2 crossPointSub = new Vector2();
                // Only X and Y of the projected positions are used, so the crossing test is purely
                // 2D in view space. Both edge vertices must be keys of v2ixTable.
                Vector2 vtx0 = new Vector2(projPos[v2ixTable[e.Vertex0]].Position.X, projPos[v2ixTable[e.Vertex0]].Position.Y);
                Vector2 vtx1 = new Vector2(projPos[v2ixTable[e.Vertex1]].Position.X, projPos[v2ixTable[e.Vertex1]].Position.Y);

                if (GetIntersectPoint(vtx0, vtx1, cutLineSt, cutLineEd, ref crossPoint, ref crossPointSub))
                {
                    // The X component of the point filled in by GetIntersectPoint is stored as the
                    // rate. If no crossing is found, the rate is set to -1.
                    e.CrossRate = crossPoint.X;
                }
                else
                {
                    e.CrossRate = -1.00f;
                }
            }

            return;

        }



        /// <summary>
        /// ボーン列に対応する表裏ボーンを作成
        /// </summary>
        /// <param name="boneIx">処理対象のボーンインデックスリスト</param>
        /// <param name="parent">親に表ボーン/裏ボーン 親を表ボーン＆裏ボーンは子に</param>
        public static void Create_TB_Bone(Pmx pmx, int[] boneIx, bool parent)
        {
            // The two arrays are parallel: newBone[i] is the clone of srcBone[i], and the later
            // loops match them by index.
            PmxBone[] srcBone = new PmxBone[boneIx.Length];
            PmxBone[] newBone = new PmxBone[boneIx.Length];

            for (int i = 0; i < boneIx.Length; i++)
            {
                srcBone[i] = pmx.BoneList[boneIx[i]];
                newBone[i] = srcBone[i].Clone();
                // With parent true, the clone becomes the source's parent and points its tail at
                // the source. With parent false, the clone becomes the source's child, and the
                // source's tail is redirected to the clone if the source uses a tail bone.
                if (parent == true)
                {
                    newBone[i].Name += "-";//表裏ボーンであることを明示
                    srcBone[i].RefParent = newBone[i];
                    newBone[i].SetFlag(PmxBone.BoneFlags.ToBone, true);
                    newBone[i].RefTo_Bone = srcBone[i];
                }
                else
                {
                    newBone[i].Name += "+";//親ボーンの - と対になる向きを明示
                    newBone[i].RefParent = srcBone[i];
                    if (srcBone[i].GetFlag(PmxBone.BoneFlags.ToBone))
                        srcBone[i].RefTo_Bone = newBone[i];
                }
            }
            // This redirect runs before the clones are inserted, so the scan over BoneList does
            // not see them. Their own links to the source bones therefore stay intact.
            for (int i = 0; i < pmx.BoneList.Count; i++)
            {
                PmxBone tBone = pmx.BoneList[i];
                for (int n = 0; n < srcBone.Length; n++)
                {
                    // With parent true, only tail references are moved to the clone, and existing
                    // children keep the source as parent. With parent false, children of the
                    // source are re-parented to the clone, so the clone sits between the source
                    // and its former children.
                    if (parent == true)
                    {
                        if (tBone.GetFlag(PmxBone.BoneFlags.ToBone))
                        {
                            if (tBone.RefTo_Bone == srcBone[n])
                                tBone.RefTo_Bone = newBone[n];
                        }
                    }
                    else if (tBone.RefParent == srcBone[n])
                    {
                        tBone.RefParent = newBone[n];
                    }
                }
            }
            for (int n = 0; n < srcBone.Length; n++)
            {
                int ix = pmx.BoneList.IndexOf(srcBone[n]);
                // Inserting at ix puts the clone just before the source, as its parent, while ix+1
                // puts it just after, as its child. For example, with boneIx {5} and parent true,
                // the clone goes to index 5 and the source moves to 6.
                if (parent == false) ix++;
                pmx.BoneList.Insert(ix, newBone[n]);
            }
        }

        /// <summary>
        /// 左右対称ボーンの登録
        /// </summary>        
        /// <param name="boneIx">ixTableに登録するボーンインデックスリスト</param>
        /// <param name="cpTable">左右変換のペアリストキー順上から(key:Left/value:Right)</param>
        public static void Create_LRSymBoneList(Pmx pmx, int[] boneIx, Dictionary<int, int> ixTable, Dictionary<int, int> cpTable)
        {
            // Dictionary.Add throws if a bone index is already a key, so ixTable must not already
            // contain any entry in boneIx, and boneIx must have no duplicates.
            foreach (int bx in boneIx) ixTable.Add(bx, 0);

            int boneCount = cpTable.Count;
            PmxBone[] boneL = new PmxBone[boneCount];
            PmxBone[] boneR = new PmxBone[boneCount];
            PmxBone[] boneC = new PmxBone[boneCount];

            int loop = 0;
            foreach (int ix in cpTable.Keys)
            {
                if (loop >= boneCount) break;
                PmxBone tBoneL = pmx.BoneList[ix];
                PmxBone tBoneR = pmx.BoneList[cpTable[ix]];
                // A skipped pair does not advance loop, so the filled slots stay contiguous, and
                // boneCount is later cut down to the number actually built.
                if (tBoneL == null || tBoneR == null) continue;

                PmxBone tBoneNew = tBoneL.Clone();

                //表裏ボーン化しつつ、左右対称ボーン同士をくっつける
                tBoneNew.Name = tBoneR.Name + "-" + tBoneL.Name;
                tBoneNew.NameE = "";
                // The centre bone sits halfway between the pair. For example, L at (2,10,0) and R
                // at (-2,10,0) give (0,10,0).
                tBoneNew.Position = (tBoneR.Position + tBoneL.Position) * 0.50f;
                // The resulting chain is R → new centre bone → L, and the new bone's tail points
                // at L.
                tBoneL.RefParent = tBoneNew;
                tBoneNew.RefTo_Bone = tBoneL;
                tBoneNew.RefParent = tBoneR;

                if (tBoneR.RefTo_Bone == tBoneL)
                    tBoneR.RefTo_Bone = tBoneNew;//親同士の参照関係が逆向きなら置き換え

                //制御用非表示ボーン
                if (tBoneL.GetFlag(PmxBone.BoneFlags.Visible) == false) tBoneNew.Flags = tBoneR.Flags;

                boneL[loop] = tBoneL;
                boneR[loop] = tBoneR;
                boneC[loop] = tBoneNew;
                loop++;
            }
            boneCount = loop;


            for (int i = 0; i < boneCount; i++)
            {
                int ix = pmx.BoneList.IndexOf(boneL[i]);
                // The new bone is inserted just before its left bone, so it precedes that bone in
                // the list order.
                pmx.BoneList.Insert(ix, boneC[i]);
            }
            return;
        }

        /// <summary>
        /// 付与ボーンの変更に合わせて操作用ボーンを作成
        /// </summary>
        /// <param name="boneIx">操作対象のボーンインデックスリスト</param>
        public static void Opr_Bone_ToAppend(Pmx pmx, int[] boneIx)
        {
            List<PmxBone> createBoneList = new List<PmxBone>();
            List<PmxBone> checkBoneList = new List<PmxBone>();

            for (int i = 0; i < boneIx.Length; i++)
            {
                PmxBone srcBone = pmx.BoneList[boneIx[i]];
                // Bones that already take append rotation or translation are skipped, as are bones
                // that can neither rotate nor translate. Only bones that would gain an append flag
                // get an operator bone.
                if (srcBone.GetFlag(PmxBone.BoneFlags.AppendRotation) || srcBone.GetFlag(PmxBone.BoneFlags.AppendTranslation))
                    continue;
                bool bAppRot = srcBone.GetFlag(PmxBone.BoneFlags.Rotation);
                bool bAppPos = srcBone.GetFlag(PmxBone.BoneFlags.Translation);
                if (bAppRot == false && bAppPos == false)
                    continue;
                PmxBone opBone = new PmxBone();
                opBone.Name = srcBone.Name + "_op";
                opBone.RefParent = srcBone.RefParent;
                opBone.Position = srcBone.Position;
                opBone.SetFlag(PmxBone.BoneFlags.Rotation, bAppRot);
                opBone.SetFlag(PmxBone.BoneFlags.Translation, bAppPos);
                // The source now takes its rotation and/or translation from the operator bone.
                // Only the flags the source could use are turned on.
                srcBone.SetFlag(PmxBone.BoneFlags.AppendRotation, bAppRot);
                srcBone.SetFlag(PmxBone.BoneFlags.AppendTranslation, bAppPos);
                srcBone.RefAppendParent = opBone;
                createBoneList.Add(opBone);
                checkBoneList.Add(srcBone);
            }

            for (int i = 0; i < createBoneList.Count; i++)
            {
                // createBoneList and checkBoneList are filled in step, so index i pairs each
                // operator bone with its source. The operator bone is inserted just before its
                // source.
                int ix = pmx.BoneList.IndexOf(checkBoneList[i]);
                pmx.BoneList.Insert(ix, createBoneList[i]);
            }
            return;
        }

        /// <summary>
        /// ローカル座標化
        /// </summary>
        /// <param name="bone">対象ボーン</param>
        /// <param name="ix">対象ボーンのインデックス</param>
        /// <returns></returns>
        public static bool Localization(Pmx pmx, PmxBone bone, int ix)
        {
            Vector3 dirVec = Vector3.Zero;
            bool ret = false;
            // The direction comes from the tail bone's position when the ToBone flag is set; the
            // target must pass IsInRange and must not be the bone itself. Otherwise it comes from
            // To_Offset. A zero direction leaves the bone untouched and returns false.
            if (bone.GetFlag(PmxBone.BoneFlags.ToBone))
            {
                if (IsInRange<PmxBone>(pmx.BoneList, bone.To_Bone) && bone.To_Bone != ix)
                    dirVec = pmx.BoneList[bone.To_Bone].Position - bone.Position;
            }
            else
                dirVec = bone.To_Offset;
            if (dirVec != Vector3.Zero)
            {
                dirVec.Normalize();
                Vector3 YList = dirVec;
                Vector3 ZList = Vector3.UnitZ;
                Vector3 XList = Vector3.UnitX;
                // Exactly ±Z directions are set by hand. For example, direction +Z gives LocalX =
                // +Z and LocalZ = -X. The check is exact, so a direction that is only close to Z
                // goes to the general branch.
                if (YList == Vector3.UnitZ)
                {
                    bone.LocalX = Vector3.UnitZ;
                    bone.LocalZ = -Vector3.UnitX;
                    ret = true;
                }
                else if (YList == -Vector3.UnitZ)
                {
                    bone.LocalX = -Vector3.UnitZ;
                    bone.LocalZ = Vector3.UnitX;
                    ret = true;
                }
                else
                {
                    // The rotation from Q.Dir is applied to the unit X and Z axes to get the
                    // bone's local X and Z.
                    Matrix mat = Matrix.RotationQuaternion((Quaternion)PEPlugin.SDX.Q.Dir(YList, ZList, XList, Vector3.UnitZ));
                    bone.LocalX = Vector3.TransformNormal(Vector3.UnitX, mat);
                    bone.LocalZ = Vector3.TransformNormal(Vector3.UnitZ, mat);
                    ret = true;
                }
                if (ret)
                {
                    // Every branch that reaches here has set ret, so any non-zero direction ends
                    // with normalized local axes and the LocalFrame flag on.
                    bone.NormalizeLocal();
                    bone.SetFlag(PmxBone.BoneFlags.LocalFrame, true);
                }
            }
            return ret;
        }
    }
}
