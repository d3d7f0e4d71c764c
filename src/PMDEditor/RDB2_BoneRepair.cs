/*
 * Renames model bones from a Shift_JIS text file. The file's name section gives an ID and a new
 * name on each line, and its tree section gives comma-separated IDs on each line. A placeholder
 * bone name is the ReplacedName prefix followed by a decimal ID, and every bone whose name
 * contains that text takes the listed name. Both readers share one StreamReader and scan forward
 * for their start marker, so the name section must be read first and must come before the tree
 * section in the file. The tree helpers pick out placeholder bones that no tree line mentions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace PMDEditor
{
    public class RDB2_BoneRepair
    {
        /// <summary>
        /// One entry of the name section: the placeholder ID parsed from the file and the name that
        /// replaces it.
        /// </summary>
        public struct BoneName
        {
            public int ID;
            public string Name;

            public BoneName(int id, string name)
            {
                ID = id;
                Name = name;
            }
        }

        #region 定数

        public const string RDB_BON_NAMEPART_START = "NAMEPART_START";
        public const string RDB_BON_NAMEPART_END = "NAMEPART_END";
        public const string RDB_BON_TREEPART_START = "TREEPART_START";
        public const string RDB_BON_TREEPART_END = "TREEPART_END";
        /// <summary>
        /// Prefix of placeholder bone names; with ID 7 the searched text is ReplacedName7.
        /// </summary>
        public const string RDB_BON_REPLACEDNAME = "ReplacedName";

        //ダイアログフィルタ
        public const string DlgFilter = "bonファイル (*.bon)|*.bon|すべてのファイル (*.*)|*.*";

        #endregion

        #region Bonファイル読込

        //ボーン名リスト読込
        public static List<BoneName> ReadBoneData(StreamReader sr)
        {
            List<BoneName> boneNameList = new List<BoneName>();

            // Lines before the start marker are skipped; if there is no start marker, the whole
            // stream is consumed and an empty list is returned.
            while (!sr.EndOfStream)
            {
                string tmpStr = sr.ReadLine();
                if (tmpStr == RDB_BON_NAMEPART_START)
                {
                    while (!sr.EndOfStream)
                    {
                        tmpStr = sr.ReadLine();
                        // Returning right after the end marker leaves the reader on the next line,
                        // where ReadBoneTree resumes; with no end marker, whatever was collected
                        // by the end of the stream is returned.
                        if (tmpStr == RDB_BON_NAMEPART_END) return boneNameList;

                        // Fixed layout: four ID characters, a separator at index 4, then the name,
                        // so 0012 Head gives ID 12 and name Head; a line shorter than five
                        // characters or a non-numeric ID throws.
                        string tmpID = tmpStr.Substring(0, 4);
                        string tmpName = tmpStr.Substring(5, tmpStr.Length - 5);

                        boneNameList.Add(new BoneName(int.Parse(tmpID), tmpName));
                    }
                }
            }

            return boneNameList;
        }

        //ボーン親子構造読込
        public static List<int[]> ReadBoneTree(StreamReader sr)
        {
            List<int[]> treeList = new List<int[]>();

            while (!sr.EndOfStream)
            {
                string tmpStr = sr.ReadLine();
                if (tmpStr == RDB_BON_TREEPART_START)
                {
                    while (!sr.EndOfStream)
                    {
                        tmpStr = sr.ReadLine();
                        if (tmpStr == RDB_BON_TREEPART_END) return treeList;
                        if (tmpStr == "") continue;

                        //親ボーン識別情報の取得
                        string[] dumpIDList = tmpStr.Split(',');
                        int dumpLen = dumpIDList.Length;
                        if (dumpLen > 0)
                        {
                            List<int> treeIntList = new List<int>();
                            for (int i = 0; i < dumpLen; i++)
                            {
                                // Empty fields are dropped, so 3,5, gives [3, 5]; each remaining
                                // field must parse as an integer or the call throws.
                                if (dumpIDList[i] != "") treeIntList.Add(int.Parse(dumpIDList[i]));
                            }
                            treeList.Add(treeIntList.ToArray());
                        }
                    }
                }
            }

            return treeList;
        }

        #endregion

        #region ボーン名入替

        //入替IDリスト作成
        public static int[] GetReplaceID(List<BoneName> nameList)
        {
            List<int> replaceIDList = new List<int>(); //入替IDリスト

            int boneCount = nameList.Count;
            for (int i = 0; i < boneCount; i++)
            {
                replaceIDList.Add(nameList[i].ID);
            }

            return replaceIDList.ToArray();
        }

        //ボーン名入替
        public static void ReplaceBoneName(List<PmxBone> boneList, List<BoneName> nameList)
        {
            //名前を一時入替
            int nameCount = nameList.Count;
            // Walks the names from last to first because matching is by substring. With IDs 1 and
            // 12 in ascending order, ID 12 first renames ReplacedName12, and that bone then no
            // longer matches ReplacedName1; forward order would give both bones the name for ID 1.
            for (int i = nameCount - 1; i >= 0; i--)
            {
                ReplaceBoneName_Unit(boneList, nameList[i]);
            }
        }

        //ボーン名入替(単体)
        public static void ReplaceBoneName_Unit(List<PmxBone> boneList, BoneName boneName)
        {
            string replaceName = RDB_BON_REPLACEDNAME + boneName.ID.ToString();
            int count = boneList.Count;
            for (int i = 0; i < count; i++)
            {
                // Every bone containing the placeholder is renamed, not only the first; bones with
                // no match are left unchanged.
                if (boneList[i].Name.Contains(replaceName)) boneList[i].Name = boneName.Name;
            }
        }

        //ボーン親子構造から入替対象となるものを検出
        public static List<string> GetTreeBoneReplaceName(List<int[]> treeList)
        {
            List<string> replaceName = new List<string>();

            int treeCount = treeList.Count;
            for (int i = 0; i < treeCount; i++)
            {
                int[] IDs = treeList[i];
                int len = IDs.Length;
                for (int j = 0; j < len;j++ )
                {
                    string tmpStr = RDB_BON_REPLACEDNAME + IDs[j].ToString();
                    // One pattern is added for every ID on every line, duplicates included, all
                    // flattened into a single list.
                    replaceName.Add(tmpStr);
                }
            }

            return replaceName;
        }

        //指定文字列が含まれるかを調べる
        public static bool ContainsReplaceName(List<string> nameList, string boneName)
        {
            int count = nameList.Count;
            for (int i = 0; i < count; i++)
            {
                // Substring test, so the pattern ReplacedName1 also matches ReplacedName12; an
                // empty pattern list yields false.
                if (boneName.Contains(nameList[i])) return true;
            }
            return false;
        }

        //ボーン親子構造に含まれない不要ボーンのインデックスを取得
        public static int[] GetNotNeedBoneIndex(List<PmxBone> boneList, List<int[]> treeList)
        {
            List<string> replaceName = GetTreeBoneReplaceName(treeList);
            List<int> delIndex = new List<int>();
            int count = boneList.Count;
            for (int i = 0; i < count; i++)
            {
                string tmpStr = boneList[i].Name;
                // Only placeholder-named bones are candidates. For example, tree [[3, 5]] with
                // bones ReplacedName3, ReplacedName7 and Arm gives [1]. Indices come out in
                // ascending order.
                if (tmpStr.Contains(RDB_BON_REPLACEDNAME) && (!ContainsReplaceName(replaceName, tmpStr))) delIndex.Add(i);
            }
            return delIndex.ToArray();
        }

        #endregion

        //Bon補修(新形式)
        public static bool RepairBone_RDB2(Pmx pmd, string initialFolder)
        {
            bool returnValue = false;
            // The bone list of the passed model is renamed in place, one entry at a time, as the
            // name section is applied.
            try
            {
                //ファイル選択ダイアログを開く
                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    ofd.Filter = DlgFilter;
                    ofd.InitialDirectory = initialFolder;
                    // If the dialog is cancelled, nothing is read and the method returns false.
                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        //ファイルを読む
                        using (StreamReader sr =
                            new StreamReader(ofd.FileName, Encoding.GetEncoding("shift_jis")))
                        {
                            //読込順はあっていないと駄目
                            //ボーン名リスト
                            List<BoneName> boneNameList = ReadBoneData(sr);
                            //ボーン親子構造
                            ReadBoneTree(sr);

                            //ボーン名入れ替え
                            ReplaceBoneName(pmd.BoneList, boneNameList);
                        }
                        // Reached only when no exception was thrown. Any parse or IO error is
                        // swallowed and the method returns false, with the bones possibly half
                        // renamed.
                        returnValue = true;
                    }
                }
            }
            catch
            {
                //エラー
            }
            return returnValue;
        }
    }
}
