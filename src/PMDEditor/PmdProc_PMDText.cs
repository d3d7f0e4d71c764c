/*
 * Converts rigid bodies and joints to and from a line-based text form. ToText writes one field per
 * line: the names of the linked bone or bodies, angles in degrees, and numbers in the invariant
 * culture. FromText splits text into blocks at empty lines, and FromText_Unit turns each block
 * back into an object. It resolves names against the model's current bones or bodies and turns
 * degrees back into radians. Empty names are written as NullText and an empty pass-group as
 * "[Null]", so no field line is ever empty. Blocks that fail to parse or name an unknown bone or
 * body are left out of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

namespace PMDEditor
{
    /// <summary>
    /// PMDTextクラス
    /// </summary>
    public static partial class PmdProc
    {
        /// <summary>
        /// PMD専用のテキスト形式があった場合、ここにまとめる
        /// </summary>
        public static partial class PMDText
        {
            /// <summary>
            /// 剛体Body関連PMDText
            /// </summary>
            public static class Body
            {
                /// <summary>
                /// Stands in for an empty pass-group list so the line is never empty. FromText_Unit
                /// turns it back into an empty string.
                /// </summary>
                public static string PassGroupNullText = "[Null]";

                public static string ToText(Pmx pmd,int bodyIndex)
                {
                    try
                    {
                        // Writes ten lines in the order FromText_Unit reads them. These are name,
                        // bone name, mode, group, pass groups, box type, box size, position and
                        // rotation in degrees. The tenth line holds mass, position damping,
                        // rotation damping, restitution and friction, joined by commas.
                        StringBuilder sb = new StringBuilder();
                        PmxBody body = pmd.BodyList[bodyIndex];

                        //一連の情報を並べていく

                        //名前
                        string name = body.Name;
                        // An empty name is written as NullText because an empty line would be
                        // taken as a block separator by FromText.
                        if (name == "")
                            name = PmdProc.PMDText.NullText;
                        sb.AppendLine(name);

                        //Bone
                        if (body.Bone >= 0)
                        {
                            // A negative bone index is written as PmxBody.NullBoneName. An index
                            // past BoneList throws, and the method then returns an empty string.
                            string boneName = pmd.BoneList[body.Bone].Name;
                            if (boneName == "")
                                boneName = PmdProc.PMDText.NullText;
                            sb.AppendLine(boneName);
                        }
                        else
                            sb.AppendLine(PmxBody.NullBoneName);

                        //AutoType
                        sb.AppendLine(((int)body.Mode).ToString());

                        //剛体グループ
                        sb.AppendLine(body.Group.ToString());
                        //剛体グループ非対象
                        string groupText = body.GetPassGroupText();
                        // A pass-group text of only spaces counts as empty and is also written as
                        // the "[Null]" marker.
                        if (groupText.Trim() == "")
                            groupText = PassGroupNullText;
                        sb.AppendLine(groupText);

                        //BoxType
                        sb.AppendLine(((int)body.BoxType).ToString());
                        //BoxSize
                        sb.AppendLine(ToVectorString(body.BoxSize));
                        //Position
                        sb.AppendLine(ToVectorString(body.Position));
                        //Rotation
                        SlimDX.Vector3 rot = body.Rotation;
                        // The body stores radians and the text shows degrees. FromText_Unit
                        // applies DegreeToRadian to the same three components to undo this.
                        rot.X = SDXLib.Geometry.RadianToDegree(rot.X);
                        rot.Y = SDXLib.Geometry.RadianToDegree(rot.Y);
                        rot.Z = SDXLib.Geometry.RadianToDegree(rot.Z);
                        sb.AppendLine(ToVectorString(rot));

                        //Etc(mass,damp,restit,frict)
                        sb.AppendLine(
                            body.Mass.ToString(CultureInfo.InvariantCulture) + "," +
                            body.PositionDamping.ToString(CultureInfo.InvariantCulture) + "," +
                            body.RotationDamping.ToString(CultureInfo.InvariantCulture) + "," +
                            body.Restitution.ToString(CultureInfo.InvariantCulture) + "," +
                            body.Friction.ToString(CultureInfo.InvariantCulture));


                        return sb.ToString();
                    }
                    catch
                    {
                        // Any failure yields an empty string rather than a partial text.
                        return "";
                    }
                }

                /// <summary>
                /// Uses the invariant culture's number format, so the decimal mark is always a
                /// period and the comma only separates the parts that FromVectorString reads.
                /// </summary>
                public static string ToVectorString(SlimDX.Vector3 v)
                {
                    return v.X.ToString(CultureInfo.InvariantCulture) + "," + v.Y.ToString(CultureInfo.InvariantCulture) + "," + v.Z.ToString(CultureInfo.InvariantCulture);
                }
                /// <summary>
                /// Parts that fail to parse stay at zero, so "1,abc,3" gives (1, 0, 3). Text
                /// without exactly three comma-separated parts gives (0, 0, 0).
                /// </summary>
                public static SlimDX.Vector3 FromVectorString(string s)
                {
                    SlimDX.Vector3 ret = SlimDX.Vector3.Zero;
                    string[] vector = s.Split(',');
                    if (vector.Length == 3)
                    {
                        float t;
                        if (float.TryParse(vector[0], NumberStyles.Float, CultureInfo.InvariantCulture, out t))
                            ret.X = t;
                        if (float.TryParse(vector[1], NumberStyles.Float, CultureInfo.InvariantCulture, out t))
                            ret.Y = t;
                        if (float.TryParse(vector[2], NumberStyles.Float, CultureInfo.InvariantCulture, out t))
                            ret.Z = t;
                    }
                    return ret;

                }

                public static PmxBody FromText_Unit(Pmx pmd, string[] lines)
                {
                    // A block with fewer than ten lines throws on the first missing index and is
                    // rejected through the catch, which returns null.
                    try
                    {
                        //ボーン情報に対して [ボーン名] - [ボーンインデックス] のペアの辞書を初期化する
                        System.Collections.Generic.Dictionary<string, int> i2n = new Dictionary<string, int>();
                        // Only the first bone with a given name enters the table, so a name shared
                        // by several bones resolves to the lowest index.
                        int boneCount = pmd.BoneList.Count;
                        for (int bi = 0; bi < boneCount; bi++)
                        {
                            string boneName = pmd.BoneList[bi].Name;
                            if (i2n.ContainsKey(boneName) == false)
                                i2n.Add(boneName, bi);
                        }

                        //ボーン指定の部分は、ボーン名をここでボーンインデックスに変換する
                        //名前に一致するボーンが見つからなかった場合は処理中断
                        string boneText = lines[1];
                        // NullText becomes the empty string before trimming, so it matches a bone
                        // whose name is empty. The name is compared exactly after trimming, so
                        // case and inner spaces must match.
                        if (boneText == PMDText.NullText)
                            boneText = "";
                        boneText = boneText.Trim();
                        int boneIndex = -1;
                        if (boneText == PmxBody.NullBoneName)
                            boneIndex = -1;//ボーン無しの場合はボーンIDに-1を指定する
                        else
                        {
                            if (i2n.ContainsKey(boneText) == false)
                                return null;
                            else
                                boneIndex = i2n[boneText];
                        }

                        //いったんそのままインポートしてみる

                        PmxBody ret = new PmxBody();
                        // The body name gets the same treatment as the bone line: NullText means
                        // empty, and surrounding spaces are removed.
                        ret.Name = lines[0];
                        if (ret.Name == PMDText.NullText)
                            ret.Name = "";
                        ret.Name = ret.Name.Trim();
                        ret.Bone = boneIndex;

                        //AutoType
                        int vt;
                        // A field that fails to parse keeps the new PmxBody's default value
                        // instead of rejecting the block. A parsed integer is cast to the enum
                        // unchanged.
                        if (int.TryParse(lines[2].Trim(), out vt))
                            ret.Mode = (PmxBody.ModeType)vt;

                        //剛体グループ
                        if (int.TryParse(lines[3].Trim(), out vt))
                            ret.Group = vt;

                        //剛体グループ非対象(-1:要素なし,表示は[Null])
                        string ppgroup = lines[4].Trim();
                        // The "[Null]" marker written by ToText becomes an empty pass-group text
                        // before SetPassGroup_FromText reads it.
                        if (ppgroup == PassGroupNullText)
                            ppgroup = "";
                        ret.SetPassGroup_FromText(ppgroup);

                        //BoxType
                        if (int.TryParse(lines[5].Trim(), out vt))
                            ret.BoxType = (PmxBody.BoxKind)vt;

                        //BoxSize
                        ret.BoxSize = FromVectorString(lines[6].Trim());

                        //Position
                        ret.Position = FromVectorString(lines[7].Trim());

                        //Rotation
                        ret.Rotation = FromVectorString(lines[8].Trim());
                        // The rotation line holds degrees, and each component is converted back to
                        // radians in place.
                        ret.Rotation.X = SDXLib.Geometry.DegreeToRadian(ret.Rotation.X);
                        ret.Rotation.Y = SDXLib.Geometry.DegreeToRadian(ret.Rotation.Y);
                        ret.Rotation.Z = SDXLib.Geometry.DegreeToRadian(ret.Rotation.Z);

                        //etc(Mass,PosDamp,RotDamp,Restitution,Friction)
                        string[] etc = lines[9].Trim().Split(',');
                        // The five physics values are set only when the line has exactly five
                        // parts. TryParse writes zero into any field whose part fails, so
                        // "1,x,0.5,0,0.5" sets PositionDamping to 0.
                        if (etc.Length == 5)
                        {
                            float.TryParse(etc[0], NumberStyles.Float, CultureInfo.InvariantCulture, out ret.Mass);
                            float.TryParse(etc[1], NumberStyles.Float, CultureInfo.InvariantCulture, out ret.PositionDamping);
                            float.TryParse(etc[2], NumberStyles.Float, CultureInfo.InvariantCulture, out ret.RotationDamping);
                            float.TryParse(etc[3], NumberStyles.Float, CultureInfo.InvariantCulture, out ret.Restitution);
                            float.TryParse(etc[4], NumberStyles.Float, CultureInfo.InvariantCulture, out ret.Friction);
                        }


                        return ret;
                    }
                    catch
                    {
                        // Any exception, including a missing line, yields null, which FromText
                        // treats as a rejected block.
                        return null;
                    }
                }

                public static List<PmxBody> FromText(Pmx pmd, string[] lines)
                {
                    try
                    {
                        List<PmxBody> result = new List<PmxBody>();


                        int li = 0;
                        int lc = lines.Length;
                        int lc1 = lc - 1;
                        bool next = false;
                        List<string> temp = new List<string>();
                        // A block ends at an empty line or at the last line, and the last line is
                        // added to the block first. Runs of empty lines give empty blocks, which
                        // are skipped. A line of spaces is not empty and joins the current block.
                        // Ten body lines, a blank and ten more lines give two FromText_Unit calls.
                        for (; li < lc; li++)
                        {
                            if (lines[li] == "")
                                next = true;//空行なら次の部品処理へ
                            else if (li == lc1)//最終行なら
                            {
                                temp.Add(lines[li]);
                                next = true;//次の部品へ
                            }
                            else
                                temp.Add(lines[li]);

                            if (next)
                            {
                                if (temp.Count > 0)
                                {
                                    // A rejected block is dropped silently, so the result can hold
                                    // fewer bodies than there were blocks.
                                    PmxBody unit = FromText_Unit(pmd, temp.ToArray());
                                    if (unit != null)
                                        result.Add(unit);

                                    temp.Clear();
                                }
                                next = false;
                            }
                        }

                        return result;
                    }
                    catch
                    {
                        // A null line array throws and returns null, while an empty array returns
                        // an empty list.
                        return null;
                    }

                }




            }


            public static class Joint
            {
                public static string ToText(Pmx pmd,int jointIndex)
                {
                    try
                    {
                        // Writes eleven lines. These are name, body A name, body B name, position
                        // and rotation in degrees, the low and high move limits, the low and high
                        // angle limits in degrees, and the move and rotation spring constants. An
                        // empty name on any of the first three lines is written as NullText.
                        StringBuilder sb = new StringBuilder();
                        PmxJoint joint = pmd.JointList[jointIndex];

                        sb.AppendLine(joint.Name == "" ? NullText : joint.Name);
                        // A BodyA or BodyB outside BodyList throws, and the method returns an
                        // empty string.
                        string aBodyName = pmd.BodyList[joint.BodyA].Name;
                        sb.AppendLine(aBodyName == "" ? NullText : aBodyName);
                        string bBodyName = pmd.BodyList[joint.BodyB].Name;
                        sb.AppendLine(bBodyName == "" ? NullText : bBodyName);

                        sb.AppendLine(ToVectorString(joint.Position));
                        SlimDX.Vector3 tv = joint.Rotation;
                        tv.X = SDXLib.Geometry.RadianToDegree(tv.X);
                        tv.Y = SDXLib.Geometry.RadianToDegree(tv.Y);
                        tv.Z = SDXLib.Geometry.RadianToDegree(tv.Z);
                        sb.AppendLine(ToVectorString(tv));
                        sb.AppendLine(ToVectorString(joint.Limit_MoveLow));
                        sb.AppendLine(ToVectorString(joint.Limit_MoveHigh));
                        // The angle limits are stored in radians and written in degrees, the same
                        // as the rotation line.
                        tv = joint.Limit_AngleLow;
                        tv.X = SDXLib.Geometry.RadianToDegree(tv.X);
                        tv.Y = SDXLib.Geometry.RadianToDegree(tv.Y);
                        tv.Z = SDXLib.Geometry.RadianToDegree(tv.Z);
                        sb.AppendLine(ToVectorString(tv));
                        tv = joint.Limit_AngleHigh;
                        tv.X = SDXLib.Geometry.RadianToDegree(tv.X);
                        tv.Y = SDXLib.Geometry.RadianToDegree(tv.Y);
                        tv.Z = SDXLib.Geometry.RadianToDegree(tv.Z);
                        sb.AppendLine(ToVectorString(tv));
                        sb.AppendLine(ToVectorString(joint.SpConst_Move));
                        sb.AppendLine(ToVectorString(joint.SpConst_Rotate));

                        return sb.ToString();
                    }
                    catch
                    {
                        return "";
                    }
                }

                /// <summary>
                /// Uses the same text form as Body.ToVectorString, so a vector written by either
                /// class reads back through either FromVectorString.
                /// </summary>
                public static string ToVectorString(SlimDX.Vector3 v)
                {
                    return v.X.ToString(CultureInfo.InvariantCulture) + "," + v.Y.ToString(CultureInfo.InvariantCulture) + "," + v.Z.ToString(CultureInfo.InvariantCulture);
                }
                /// <summary>
                /// Unparsed parts stay at zero, and text without exactly three parts gives (0, 0,
                /// 0).
                /// </summary>
                public static SlimDX.Vector3 FromVectorString(string s)
                {
                    SlimDX.Vector3 ret = SlimDX.Vector3.Zero;
                    string[] vector = s.Split(',');
                    if (vector.Length == 3)
                    {
                        float t;
                        if (float.TryParse(vector[0], NumberStyles.Float, CultureInfo.InvariantCulture, out t))
                            ret.X = t;
                        if (float.TryParse(vector[1], NumberStyles.Float, CultureInfo.InvariantCulture, out t))
                            ret.Y = t;
                        if (float.TryParse(vector[2], NumberStyles.Float, CultureInfo.InvariantCulture, out t))
                            ret.Z = t;
                    }
                    return ret;

                }

                public static PmxJoint FromText_Unit(Pmx pmd, string[] lines)
                {
                    try
                    {
                        //剛体情報に対して [剛体名] - [剛体インデックス] のペアの辞書を初期化する
                        System.Collections.Generic.Dictionary<string, int> i2n = new Dictionary<string, int>();
                        // Only the first body with a given name enters the table, so duplicate
                        // body names resolve to the lowest index.
                        int bodyCount = pmd.BodyList.Count;
                        for (int bi = 0; bi < bodyCount; bi++)
                        {
                            string bodyName = pmd.BodyList[bi].Name;
                            if (i2n.ContainsKey(bodyName) == false)
                                i2n.Add(bodyName, bi);
                        }


                        string bodyA = lines[1];
                        if (bodyA == PMDText.NullText)
                            bodyA = "";
                        bodyA = bodyA.Trim();

                        string bodyB = lines[2];
                        if (bodyB == PMDText.NullText)
                            bodyB = "";
                        bodyB = bodyB.Trim();


                        bool nameA = i2n.ContainsKey(bodyA);
                        bool nameB = i2n.ContainsKey(bodyB);
                        // Both body lines must name an existing body after NullText mapping and
                        // trimming. Otherwise the whole joint is rejected with null.
                        if (nameA == false || nameB == false)
                            return null;


                        PmxJoint ret = new PmxJoint();
                        ret.Name = lines[0];
                        if (ret.Name == PMDText.NullText)
                            ret.Name = "";
                        ret.Name = ret.Name.Trim();

                        ret.BodyA = i2n[bodyA];
                        ret.BodyB = i2n[bodyB];

                        ret.Position = FromVectorString(lines[3].Trim());

                        //回転角度を読み込んだ場合、ラジアンに直す
                        ret.Rotation = FromVectorString(lines[4].Trim());
                        // The rotation and both angle limits are read as degrees and converted to
                        // radians component by component. The move limits and spring constants are
                        // taken as written.
                        ret.Rotation.X = SDXLib.Geometry.DegreeToRadian(ret.Rotation.X);
                        ret.Rotation.Y = SDXLib.Geometry.DegreeToRadian(ret.Rotation.Y);
                        ret.Rotation.Z = SDXLib.Geometry.DegreeToRadian(ret.Rotation.Z);

                        ret.Limit_MoveLow = FromVectorString(lines[5].Trim());
                        ret.Limit_MoveHigh = FromVectorString(lines[6].Trim());

                        ret.Limit_AngleLow = FromVectorString(lines[7].Trim());
                        ret.Limit_AngleLow.X = SDXLib.Geometry.DegreeToRadian(ret.Limit_AngleLow.X);
                        ret.Limit_AngleLow.Y = SDXLib.Geometry.DegreeToRadian(ret.Limit_AngleLow.Y);
                        ret.Limit_AngleLow.Z = SDXLib.Geometry.DegreeToRadian(ret.Limit_AngleLow.Z);

                        ret.Limit_AngleHigh = FromVectorString(lines[8].Trim());
                        ret.Limit_AngleHigh.X = SDXLib.Geometry.DegreeToRadian(ret.Limit_AngleHigh.X);
                        ret.Limit_AngleHigh.Y = SDXLib.Geometry.DegreeToRadian(ret.Limit_AngleHigh.Y);
                        ret.Limit_AngleHigh.Z = SDXLib.Geometry.DegreeToRadian(ret.Limit_AngleHigh.Z);

                        ret.SpConst_Move = FromVectorString(lines[9].Trim());
                        // A block with fewer than eleven lines throws here or earlier, and the
                        // catch returns null.
                        ret.SpConst_Rotate = FromVectorString(lines[10].Trim());

                        return ret;
                    }
                    catch
                    {
                        return null;
                    }
                }

                public static List<PmxJoint> FromText(Pmx pmd, string[] lines)
                {
                    try
                    {
                        List<PmxJoint> result = new List<PmxJoint>();


                        int li = 0;
                        int lc = lines.Length;
                        int lc1 = lc - 1;
                        bool next = false;
                        List<string> temp = new List<string>();
                        // Splits blocks by the same rule as Body.FromText: an empty line or the
                        // last line closes a block, and empty blocks are skipped.
                        for (; li < lc; li++)
                        {
                            if (lines[li] == "")
                                next = true;//空行なら次の部品処理へ
                            else if (li == lc1)//最終行なら
                            {
                                temp.Add(lines[li]);
                                next = true;//次の部品へ
                            }
                            else
                                temp.Add(lines[li]);

                            if (next)
                            {
                                if (temp.Count > 0)
                                {
                                    // A joint naming an unknown body comes back as null and is
                                    // left out, so the result can be shorter than the number of
                                    // blocks.
                                    PmxJoint unit = FromText_Unit(pmd, temp.ToArray());
                                    if (unit != null)
                                        result.Add(unit);

                                    temp.Clear();
                                }
                                next = false;
                            }
                        }

                        return result;
                    }
                    catch
                    {
                        // A null line array throws and returns null, while an empty array returns
                        // an empty list.
                        return null;
                    }

                }


            }


        }

    }
}
