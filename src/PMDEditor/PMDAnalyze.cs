/*
 * Builds a plain-text health report for a PMD model and gathers the helpers that the report's
 * checks use. AnalyzePmdInfo goes through fixed sections in order: general, vertices, faces,
 * materials, bones, IK, expressions, display frames, English names and toons. Each check appends
 * one line that ends in a ○, △ or × verdict, and ConnectIndex turns a list of offending indices
 * into text. The face checks depend on NormalizeFaceList running first, because it trims and
 * reorders the face list in place. CheckInvalidVertexNormal can also normalize vertex normals, so
 * producing the report can change the model that is passed in. Within AnalyzePmdInfo, scratch
 * lists and dictionaries are shared across sections, and each check clears the ones it reuses
 * before filling them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace PMDEditor
{

    /// <summary>
    /// PMDモデル状況解析用モジュール
    /// </summary>
    static public class PMDAnalyze
    {
        /// <summary>
        /// PMD情報の解析を実行して内容を取得する
        /// </summary>
        static public string AnalyzePmdInfo(MMD_Pmd pmd, string path)
        {
            // Every check writes one line shaped as "label : value | ... verdict", where ○ means
            // fine, △ is a warning and × is an error. A blank line separates each section from the
            // next.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("■全般");
            // s is the scratch buffer for the line being built by each check. In the texture
            // checks it also holds file names for a short time before being overwritten with the
            // report line.
            string s = "";
            s = "モデル名 : " + pmd.Header.ModelName + " | ... ";
            // Only emptiness matters here: any non-empty model name passes, and the name itself is
            // copied into the report line.
            if (pmd.Header.ModelName != "")
                s += "○ OK";
            else
                s += "△ モデル名が空になっています.";
            sb.AppendLine(s);
            // The comment text is masked in the output, so only whether it is empty is reported.
            s = "コメント : (*******) | ... ";
            if (pmd.Header.Comment != "")
                s += "○ OK";
            else
                s += "△ コメントが空になっています.";
            sb.AppendLine(s);
            sb.AppendLine("");

            sb.AppendLine("■頂点");
            int ivno = pmd.VertexList.Count;
            s = "頂点数 : " + ivno.ToString() + " | ... ";
            // The vertex limit is 65535 inclusive, so 65535 vertices pass and 65536 get ×. A list
            // count can't be negative, so the lower bound always holds.
            if (0 <= ivno && ivno <= 65535)  //0未満は判定不能
              s += "○ OK";
            else
              s += "× Bad! 頂点数は65535以下にしてください(PMX形式としては保存可能).";
            sb.AppendLine(s);
            // Besides listing bad normals, CheckInvalidVertexNormal normalizes any normal whose
            // length is more than 0.1 away from 1. From here on the returned list serves as the
            // shared scratch list ivnoProblemList.
            List<int> ivnoProblemList = CheckInvalidVertexNormal(pmd.VertexList);
            ivno = ivnoProblemList.Count;
            s = "不正法線数 : " + ivno.ToString() + " | ... ";
            if (ivno == 0)
              s += "○ OK";
            else
              s += "× Bad! 不正法線の修正を行ってください.";
            sb.AppendLine(s);

            //未参照頂点(ボーンIndex指定範囲外)をカウントする
            ivno = 0;
            // ibnmax is the highest valid bone index. With no bones it is -1, so every vertex bone
            // reference counts as out of range.
            int ibnmax = pmd.BoneList.Count - 1;
            int ivph = pmd.VertexList.Count;
            int i;
            PMD_Vertex vertexConfig;
            int ibn0, ibn1;
            // Each vertex is tested on both bone slots, so the total counts references, not
            // vertices. A vertex with both slots out of range adds 2.
            for (i = 0; i < ivph; i++)
            {
              vertexConfig = pmd.VertexList[i];
              ibn0 = vertexConfig.Bone[0];
              if (ibn0 < 0 || ibn0 > ibnmax)
                ivno++;
              ibn1 = vertexConfig.Bone[1];
              if (ibn1 < 0 || ibn1 > ibnmax)
                ivno++;
            }
            s = "未参照ボーン数 : " + ivno.ToString() + " | ... ";
            if (ivno == 0)
              s += "○ OK";
            else
              s += "× Bad! 未参照ボーンの修正を行ってください.";
            sb.AppendLine(s);

            sb.AppendLine("");

            sb.AppendLine("■面");
            int iface = pmd.FaceList.Count;
            // iface0 is the number of whole triangles from integer division. For example, 10
            // indices give 3 triangles, and the single leftover index is ignored here.
            int iface0 = iface / 3;
            s = "面頂点数 : " + iface.ToString() + " (" + iface0.ToString() + ") | ... ";
            // Below 30000 triangles is OK, from 30000 to 99999 gets an informational note, and
            // 100000 or more gets △.
            if (0 <= iface0 && iface0 < 30000)  //0未満は判定不能
              s += "○ OK";
            else if (iface0 < 100000)
              s += "○ 面数が多すぎるかもしれません(参考程度)";
            else
              s += "△ 面数が多すぎます(正常に動作しない可能性あり)";
            sb.AppendLine(s);

            //未参照頂点Index(面データでの頂点Index指定範囲外)をカウントする
            ibnmax = pmd.VertexList.Count - 1;
            ivnoProblemList.Clear();
            // The recorded values are positions in FaceList, not triangle numbers, so position 7
            // belongs to triangle 2.
            for (i = 0; i < iface; i++)
              if (pmd.FaceList[i] > ibnmax)
                ivnoProblemList.Add(i);
            s = "未参照頂点Index数 : " + ivnoProblemList.Count.ToString() + " | ... ";
            if (ivnoProblemList.Count == 0)
              s += "○ OK";
            else
              s += "× Bad!" + Environment.NewLine +
                   "→以下の面Indexで不正な頂点Indexを確認しました." + Environment.NewLine +
                   ConnectIndex(ivnoProblemList);
            sb.AppendLine(s);

            //面データを面を作る頂点Indexが小さいものを前順に整理する
            // The face list is trimmed to whole triangles first, so the index reads stay within
            // the last whole triangle.
            NormalizeFaceList(pmd);
            // Passing null makes GetBadFaceIndices examine every triangle. It returns three
            // face-list positions per bad triangle, so the count shown is the length divided by 3.
            int[] isel = GetBadFaceIndices(pmd, null);
            s = "不正面数 : " + (isel.Length / 3).ToString() + " | ... ";
            if (isel.Length <= 0)
              s += "○ OK";
            else
              s += "× Bad! 不正面の削除を行ってください.";
            sb.AppendLine(s);

            // Triangles count as duplicates only when their index triples match after
            // NormalizeFaceList has rotated them. For example, (0,1,2) and (2,0,1) match, but
            // (0,2,1) stays distinct because its winding differs.
            isel = GetDuplicateFaceIndices(pmd, null);
            s = "重複面数 : " + (isel.Length / 3).ToString() + " | ... ";
            if (isel.Length <= 0)
              s += "○ OK";
            else
              s += "△ 重複面の削除を行うことが可能です.";
            sb.AppendLine(s);
            sb.AppendLine("");

            //材質関連
            {
              sb.AppendLine("■材質関連");
              string s2;
              int imatno = pmd.MaterialList.Count;
              //材質の面頂点数が0になっているものをチェック
              ivnoProblemList.Clear();
              iface = 0;
              for (i = 0; i < imatno; i++)
              {
                // Materials with no face vertices are recorded by material index and reported as
                // △, not ×.
                if (pmd.MaterialList[i].FaceVertexCount == 0)
                  ivnoProblemList.Add(i);
                iface += (int)pmd.MaterialList[i].FaceVertexCount;
              }
              s = "各材質の面頂点数(0) : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "△" + Environment.NewLine +
                    "→以下の材質(Index)では関連面頂点数が0になっています.正常に動作しない可能性があります." + Environment.NewLine +
                    ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //材質の面頂点数が65535以上になっているものをチェック
              imatno = pmd.MaterialList.Count;
              ivnoProblemList.Clear();
              iface = 0;
              for (i = 0; i < imatno; i++)
              {
                // Any single material that uses more than 65535 face indices is recorded here. The
                // sum of all counts is rebuilt from zero in this loop for the total check below.
                if (pmd.MaterialList[i].FaceVertexCount > 65535)
                  ivnoProblemList.Add(i);
                iface += (int)pmd.MaterialList[i].FaceVertexCount;
              }
              s = "各材質の面頂点数(65536以上) : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "△" + Environment.NewLine +
                     "→以下の材質(Index)では関連面頂点数が多すぎる(65536以上)可能性があります." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);
              s = "面頂点総数 : " + iface.ToString() + " | ... ";
              // The summed material counts must equal the face list length after trimming. For
              // example, materials with 300 and 600 indices match a list of 900, while a list of
              // 901 would already have been trimmed to 900.
              if (iface == pmd.FaceList.Count)
                s += "○ OK";
              else
                s += "× Bad! 材質の総計面頂点数と面関連頂点数が一致しません.";
              sb.AppendLine(s);

              //テクスチャの参照チェック
              ivnoProblemList.Clear();
              iface = 0;
              string strDir = "";
              // Texture names are looked up relative to the folder of the model file.
              // Path.GetDirectoryName is used only when a path was supplied.
              if (path != null && path != "")
                strDir = Path.GetDirectoryName(path);
              for (i = 0; i < imatno; i++)
              {
                s = pmd.MaterialList[i].TextureFileName;
                if (s != null && s != "")
                {
                  s = strDir + "\\" + s;
                  if (!File.Exists(s))
                    ivnoProblemList.Add(i);
                  // iface counts materials that name a texture and becomes the value shown. The
                  // verdict depends only on whether any named file is missing.
                  iface++;
                }
              }
              s = "テクスチャ対象確認 : " + iface.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                    "→以下の材質(Index)では対象のテクスチャファイルが存在しません." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //スフィアテクスチャの参照チェック
              ivnoProblemList.Clear();
              iface = 0;
              for (i = 0; i < imatno; i++)
              {
                // Sphere file names are checked for existence in the same way as textures, against
                // the same directory.
                s = pmd.MaterialList[i].SphereFileName;
                if (s != null && s != "")
                {
                  s = strDir + "\\" + s;
                  if (!File.Exists(s))
                    ivnoProblemList.Add(i);
                  iface++;
                }
              }
              s = "スフィアテクスチャ対象確認 : " + iface.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                    "→以下の材質(Index)では対象のスフィアテクスチャファイルが存在しません." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //スフィアテクスチャの拡張子チェック
              ivnoProblemList.Clear();
              iface = 0;
              for (i = 0; i < imatno; i++)
              {
                s = pmd.MaterialList[i].SphereFileName;
                if (s != null && s != "")
                {
                  // GetSphereMode classifies the sphere file by its name. SphereModeType.None
                  // marks names it doesn't recognize, and those materials are reported.
                  PMD_Material.SphereModeType ismp = PMD_Material.GetSphereMode(s);
                  if (ismp == PMD_Material.SphereModeType.None)
                    ivnoProblemList.Add(i);
                  iface++;
                }
              }
              s = "スフィアテクスチャ拡張子確認 : " + iface.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                    "→以下の材質(Index)では対象のスフィアテクスチャの拡張子(.sp*)が正しくありません." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //PMD側のテクスチャの保存可能不可
              ivnoProblemList.Clear();
              iface = 0;
              for (i = 0; i < imatno; i++)
              {
                s = pmd.MaterialList[i].TextureFileName;
                s2 = pmd.MaterialList[i].SphereFileName;
                // A material is tested when it names either a texture or a sphere file.
                // TestTranslatedTextureName returning false puts the material index in the list.
                if ((s != "") || (s2 != ""))
                {
                  if (!pmd.MaterialList[i].TestTranslatedTextureName())
                    ivnoProblemList.Add(i);
                  iface++;
                }
              }
              s = "テクスチャの正常保存確認 : " + iface.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                    "→以下の材質(Index)では対象のテクスチャが正しく保存されません(領域不足など)." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //Toon設定状態チェック
              ivnoProblemList.Clear();
              s = "Toon設定状況 : ";
              // This check reads only the model's IsToonRejection flag; nothing is counted here,
              // so no index list is reported.
              if (!pmd.IsToonRejection)
                s += "○ OK";
              else
                s += "× Bad! Toon数(Max10)では不足します." +
                     "一部の個別Toonまたは共有Toonの設定を見直してください." + Environment.NewLine;
              sb.AppendLine(s);
            }
            sb.AppendLine("");

            // These three collections are declared outside the section blocks, so the bone, IK,
            // frame, English-name and toon checks all share them. Each check clears them before
            // use, except where noted below.
            Dictionary<int, int> hashFind = new Dictionary<int, int>();
            List<int> ivnoFindList = new List<int>();
            Dictionary<string, int> iHash = new Dictionary<string, int>();

            //ボーン関連
            {
              sb.AppendLine("■ボーン関連");
              //ボーン数の正常性チェック＆循環参照チェック
              int ibonno = pmd.BoneList.Count;
              s = "ボーン数 : " + ibonno.ToString() + " | ... ";
              // 0 bones gets ×, 1 to 1023 is OK, 1024 to 65535 is a △ caution, and 65536 or more
              // gets ×.
              if (ibonno <= 0)
                s += "× Bad! ボーンがありません(稼動不能になります).";
              else if (ibonno < 1024)
                s += "○ OK";
              else if (ibonno < 65536) //システムの仕様としては65535使用可能かもしれないので注意にとどめる
                s += "△ 注意：MMDでの動作に支障が出る可能性があります.";
              else
                s += "× ボーン数が多すぎます.";
              sb.AppendLine(s);
              // GetIllegalBoneReffer returns a new list. ivnoProblemList points to that list from
              // here on, and the later Clear calls act on it.
              ivnoProblemList = GetIllegalBoneReffer(pmd.BoneList);
              s = "循環参照ボーン数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のボーン(Index)ではボーン構造が循環参照になっています." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //親ボーンが子ボーンより後ろに並んでいるものをチェック
              ivnoProblemList.Clear();
              int ibonparent;
              for (i = 0; i < ibonno; i++)
              {
                ibonparent = pmd.BoneList[i].Parent;
                // The check reports the parent, not the child, when a parent sits later in the
                // list. For example, bone 2 with parent 5 reports 5. hashFind keeps a parent
                // shared by several children from being listed twice.
                if (ibonparent != -1 && ibonparent > i && !hashFind.ContainsKey(ibonparent))
                {
                  ivnoProblemList.Add(ibonparent);
                  hashFind.Add(ibonparent, 0);
                }
              }
              s = "Index順序不正数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のボーンでは子ボーンより下位になっています(リストで子より上にしてください)." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //ボーン名の重複・未入力チェック
              ivnoProblemList.Clear();
              string strWork;
              for (i = 0; i < ibonno; i++)
              {
                strWork = pmd.BoneList[i].Name;
                // Empty names go to ivnoProblemList. The first bone with a given name is kept in
                // iHash, and every later bone with that name goes to ivnoFindList. Three bones
                // named alike therefore list the second and third.
                if (strWork == "")
                  ivnoProblemList.Add(i);
                else if (!iHash.ContainsKey(strWork))
                  iHash.Add(strWork, i);
                else
                  ivnoFindList.Add(i);
              }
              s = "ボーン名未入力数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のボーンではボーン名が未入力になっています." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              s = "重複ボーン名数 : " + ivnoFindList.Count.ToString() + " | ... ";
              if (ivnoFindList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のボーンではボーン名が重複しています." + Environment.NewLine +
                     ConnectIndex(ivnoFindList);
              sb.AppendLine(s);

              //ボーン種類のチェック
              ivnoProblemList.Clear();
              int ikind;
              for (i = 0; i < ibonno; i++)
              {
                ikind = (int)pmd.BoneList[i].Kind;
                // Kind is cast to int and must fall in 0 to 9 inclusive.
                if (ikind < 0 || 9 < ikind)
                  ivnoProblemList.Add(i);
              }
              s = "ボーン種類検査(不正数) : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のボーンではボーン種類が正しくありません." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //参照先ボーン(親/子)の範囲チェック
              ivnoProblemList.Clear();
              ibnmax = pmd.BoneList.Count - 1;
              int ito;
              for (i = 0; i < ibonno; i++)
              {
                ibonparent = pmd.BoneList[i].Parent;
                ito = pmd.BoneList[i].To;
                // A parent of -1 means no parent. A bad parent records the bone and skips the To
                // test, so each bone appears at most once. To has no -1 exemption, so any negative
                // To is reported.
                if (ibonparent != -1 && (ibonparent < 0 || ibnmax < ibonparent))
                {
                  ivnoProblemList.Add(i);
                  continue;
                }
                if (ito < 0 || ibnmax < ito)
                  ivnoProblemList.Add(i);
              }
              s = "未参照ボーン数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のボーンでは参照先ボーン(親/子)が正しくありません." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);
              sb.AppendLine("");
            }

            //IK系関連
            {
              sb.AppendLine("■IK関連");
              ivnoProblemList.Clear();
              // hashIK collects every bone used as an IK bone, and hashIKLink collects every link
              // bone. Both feed the "not registered" checks further down.
              Dictionary<int, int> hashIK = new Dictionary<int, int>();
              Dictionary<int, int> hashIKLink = new Dictionary<int, int>();
              List<int> ivnoDupList = new List<int>();
              int iikno = pmd.IKList.Count;
              PMD_IK ik;
              int iikbone, ilinkno, i2, ilink;
              for (i = 0; i < iikno; i++)
              {
                ik = pmd.IKList[i];
                iikbone = ik.IK;
                // An out-of-range IK bone index makes the list indexer throw, and the catch skips
                // only the kind test. The index is still added to hashIK.
                try
                {
                  // hashFind still holds the parents recorded by the index-order check, so a bone
                  // already listed there isn't listed again here.
                  if (pmd.BoneList[iikbone].Kind != PMD_Bone.KindType.IK && !hashFind.ContainsKey(iikbone))
                  {
                    ivnoProblemList.Add(iikbone);
                    hashFind.Add(iikbone, 0);
                  }
                }
                catch
                {
                  //範囲外のボーンIndexは無視する
                }
                // A second IK entry for the same IK bone adds the position of that IK entry in
                // IKList to ivnoDupList, not the bone index.
                if (!hashIK.ContainsKey(iikbone))
                  hashIK.Add(iikbone, 0);
                else
                  ivnoDupList.Add(i);
                ilinkno = ik.LinkList.Count;
                for (i2 = 0; i2 < ilinkno; i2++)
                {
                  ilink = ik.LinkList[i2];
                  try
                  {
                    if (pmd.BoneList[ilink].Kind != PMD_Bone.KindType.IKLink && !hashFind.ContainsKey(ilink))
                    {
                      ivnoProblemList.Add(ilink);
                      hashFind.Add(ilink, 0);
                    }
                  }
                  catch
                  {
                    //範囲外のボーンIndexは無視する
                  }
                  if (!hashIKLink.ContainsKey(ilink))
                    hashIKLink.Add(ilink, 0);
                }
              }
              s = "ボーン種類のIK未対応 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のボーンではボーン種類がIK対応になっていません(IK接続先は未調査)." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //IKに登録されていないIKボーン
              int ibonno = pmd.BoneList.Count;
              ivnoProblemList.Clear();
              for (i = 0; i < ibonno; i++)
                if (pmd.BoneList[i].Kind == PMD_Bone.KindType.IK && !hashIK.ContainsKey(i))
                  ivnoProblemList.Add(i);
              s = "IKボーンの未登録数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のIKボーンがIKに登録されていません." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //IKに登録されていないIK影響下ボーン
              ivnoProblemList.Clear();
              for (i = 0; i < ibonno; i++)
                if (pmd.BoneList[i].Kind == PMD_Bone.KindType.IKLink && !hashIKLink.ContainsKey(i))
                  ivnoProblemList.Add(i);
              s = "IK影響下ボーンの未登録数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のIK影響下ボーンがIKに登録されていません." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //IKループ数のチェック
              ivnoProblemList.Clear();
              // LoopCount above 255 is only a △ warning, and the IK's position in IKList is
              // reported.
              for (i = 0; i < iikno; i++)
                if (pmd.IKList[i].LoopCount > 255)
                  ivnoProblemList.Add(i);
              s = "IKループ数(IK値1)検査 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "△ IK値1(ループ数)は255回が最大になります(MMD側で自動的に調整)." + Environment.NewLine +
                     "→以下のIKが対象" + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //IK影響下ボーンの順序チェック
              ivnoProblemList.Clear();
              // hashFind is cleared here so it can track which IK entries were already listed by
              // the order check.
              hashFind.Clear();
              for (i = 0; i < iikno; i++)
              {
                ik = pmd.IKList[i];
                ilinkno = ik.LinkList.Count;
                // Consecutive link bones are compared, and an IK is flagged when any link index is
                // smaller than the next one. So [5,3,2] passes and [3,5] is flagged, and each IK
                // is listed once.
                for (i2 = 1; i2 < ilinkno; i2++)
                {
                  try
                  {
                    if (ik.LinkList[i2 - 1] < ik.LinkList[i2] && !hashFind.ContainsKey(i))
                    {
                      ivnoProblemList.Add(i);
                      hashFind.Add(i, 0);
                    }
                  }
                  catch
                  {
                  }
                }
              }
              s = "IK影響下ボーンの順序調査 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のIKではIK影響下ボーンの順序が正しくありません." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //IKボーンの親がIK構造内にあるかチェック
              ivnoProblemList.Clear();
              int iikparent;
              for (i = 0; i < iikno; i++)
              {
                try
                {
                  ik = pmd.IKList[i];
                  // The IK bone's parent must not be the target or any link bone. continue and
                  // break keep each IK listed once, and an out-of-range IK bone index is skipped
                  // by the catch.
                  iikparent = pmd.BoneList[ik.IK].Parent;
                  if (ik.Target == iikparent)
                  {
                    ivnoProblemList.Add(i);
                    continue;
                  }
                  ilinkno = ik.LinkList.Count;
                  for (i2 = 0; i2 < ilinkno; i2++)
                    if (ik.LinkList[i2] == iikparent)
                    {
                      ivnoProblemList.Add(i);
                      break;
                    }
                }
                catch
                {
                  //範囲外のボーンIndexは無視する
                }
              }
              s = "IKボーンのIK構造内接続数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のIKではIK構造からIKボーンへ系列が接続されています(IKの親ボーンを要変更)." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              s = "重複IK数 : " + ivnoDupList.Count.ToString() + " | ... ";
              if (ivnoDupList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のIKが重複しています." + Environment.NewLine +
                     ConnectIndex(ivnoDupList);
              sb.AppendLine(s);
              sb.AppendLine("");
            }

            //表情関連
            {
              sb.AppendLine("■表情関連");
              int iskinno = pmd.SkinList.Count;
              s = "表情数 : " + iskinno.ToString() + " | ... ";
              // More than 255 expressions is an error; 255 exactly passes.
              if (iskinno > 255)
                s += "× Bad! 表情数は255が最大です.";
              else
                s += "○ OK";
              sb.AppendLine(s);

              //表情名の重複・未入力チェック
              ivnoProblemList.Clear();
              ivnoFindList.Clear();
              iHash.Clear();
              string strWork;
              // The expression name scan starts at index 0 and uses the same empty and duplicate
              // rules as the bone names.
              for (i = 0; i < iskinno; i++)
              {
                strWork = pmd.SkinList[i].Name;
                if (strWork == "")
                  ivnoProblemList.Add(i);
                else if (!iHash.ContainsKey(strWork))
                  iHash.Add(strWork, i);
                else
                  ivnoFindList.Add(i);
              }
              s = "表情名未入力数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下の表情では表情名が未入力になっています." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              s = "重複表情名数 : " + ivnoFindList.Count.ToString() + " | ... ";
              if (ivnoFindList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下の表情では表情名が重複しています." + Environment.NewLine +
                     ConnectIndex(ivnoFindList);
              sb.AppendLine(s);
              sb.AppendLine("");
            }

            //表示枠系関連
            {
              sb.AppendLine("■表示枠関連");
              //表情枠の登録状況チェック
              hashFind.Clear();
              // hashDup makes an expression registered three or more times still appear once in
              // the duplicate list.
              Dictionary<int, int> hashDup = new Dictionary<int, int>();
              ivnoProblemList.Clear();
              int iexpno = pmd.FrameWindow.ExpressionList.Count;
              int iexp;
              for (i = 0; i < iexpno; i++)
              {
                iexp = pmd.FrameWindow.ExpressionList[i];
                if (!hashFind.ContainsKey(iexp))
                  hashFind.Add(iexp, 0);
                else if (!hashDup.ContainsKey(iexp))
                {
                  ivnoProblemList.Add(iexp);
                  hashDup.Add(iexp, 0);
                }
              }
              s = "表情枠-登録数 : " + iexpno.ToString() + " | ... ";
              // The count is compared against PMD_FrameWindow.MaxExpressionCount, and any entry
              // beyond it gets ×.
              if (iexpno <= PMD_FrameWindow.MaxExpressionCount)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→表情枠数が規定数(255)を越えています.";
              sb.AppendLine(s);

              s = "表情枠-重複登録数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下の表情が表情枠に重複登録されています." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              ivnoProblemList.Clear();
              int iskinno = pmd.SkinList.Count;
              // The scan starts at 1, so expression 0 is never required to appear in the
              // expression frame.
              for (i = 1; i < iskinno; i++)
                if (!hashFind.ContainsKey(i))
                  ivnoProblemList.Add(i);
              s = "表情枠-未登録数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下の表情は表情枠に登録されていません." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);
              sb.AppendLine("");

              //ボーン枠の登録状況チェック
              hashFind.Clear();
              hashDup.Clear();
              ivnoProblemList.Clear();
              ivnoFindList.Clear();
              // Bone 0 is seeded as already registered, so it is never reported as missing. If a
              // node lists bone 0, even its first appearance is reported as a duplicate.
              hashFind.Add(0, 0);
              int iregno = 0;
              int inodeno = pmd.FrameWindow.NodeList.Count;
              PMD_FrameWindow.FrameNode eachNode;
              int inodebone, i2, ibone;
              for (i = 0; i < inodeno; i++)
              {
                eachNode = pmd.FrameWindow.NodeList[i];
                inodebone = eachNode.BoneList.Count;
                for (i2 = 0; i2 < inodebone; i2++)
                {
                  ibone = eachNode.BoneList[i2];
                  if (!hashFind.ContainsKey(ibone))
                    hashFind.Add(ibone, 0);
                  else if (!hashDup.ContainsKey(ibone))
                  {
                    ivnoProblemList.Add(ibone);
                    hashDup.Add(ibone, 0);
                  }
                  // iregno counts every bone entry across all nodes, duplicates included, for the
                  // 65535 total limit.
                  iregno++;
                }
                // Node 0 is exempt from the empty-name check; every other unnamed node is listed
                // with △.
                if (i != 0 && eachNode.Name == "")
                  ivnoFindList.Add(i);
              }
              s = "ボーン枠-枠数 : " + inodeno.ToString() + " | ... ";
              if (inodeno <= 255)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→枠数が規定数(255)を越えています.";
              sb.AppendLine(s);

              s = "ボーン枠-登録総数 : " + iregno.ToString() + " | ... ";
              if (iregno <= 65535)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→登録数が規定数(65535)を越えています.";
              sb.AppendLine(s);

              s = "ボーン枠-未入力枠名 : " + ivnoFindList.Count.ToString() + " | ... ";
              if (ivnoFindList.Count == 0)
                s += "○ OK";
              else
                s += "△ " + Environment.NewLine +
                     "→以下のボーン枠は枠名が未入力になっています." + Environment.NewLine +
                     ConnectIndex(ivnoFindList);
              sb.AppendLine(s);

              s = "ボーン枠-重複登録数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のボーンがボーン枠に重複登録されています." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              ivnoProblemList.Clear();
              int ibonno = pmd.BoneList.Count;
              PMD_Bone bone;
              // The scan starts at 1, and bones with IsUnvisible set are not expected in any
              // frame.
              for (i = 1; i < ibonno; i++)
              {
                bone = pmd.BoneList[i];
                if (!bone.IsUnvisible && !hashFind.ContainsKey(i))
                  ivnoProblemList.Add(i);
              }
              s = "ボーン枠-未登録数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "△ " + Environment.NewLine +
                     "→以下のボーンはボーン枠に登録されていません." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);
              sb.AppendLine("");
            }

            //英名系関連
            {
              sb.AppendLine("■英名関連");
              //英名系フラグのチェック
              s = "英名対応 : ";
              // The English-name checks below run only when EnglishFlag is set. Without it, the
              // report gets just this △ line.
              if (pmd.EnglishFlag)
                s += "○ OK";
              else
                s += "△ 英名非対応になっています.";
              sb.AppendLine(s);
              if (pmd.EnglishFlag)
              {
                //英名コメントのチェック
                s = "モデル名(英名) : " + pmd.Header.ModelNameE + " | ... ";
                if (pmd.Header.ModelNameE != "")
                  s += "○ OK";
                else
                  s += "△ モデル名(英名)が空になっています.";
                sb.AppendLine(s);
                s = "コメント(英名) : (*******) | ... ";
                if (pmd.Header.CommentE != "")
                  s += "○ OK";
                else
                  s += "△ コメント(英名)が空になっています.";
                sb.AppendLine(s);

                sb.AppendLine("");

                int ihph;
                string strWork;

                //ボーン名(英名)の重複・未入力チェック
                ivnoProblemList.Clear();
                ivnoFindList.Clear();
                iHash.Clear();

                ihph = pmd.BoneList.Count;
                for (i = 0; i < ihph; i++)
                {
                  strWork = pmd.BoneList[i].NameE;
                  if (strWork == "")
                    ivnoProblemList.Add(i);
                  else if (!iHash.ContainsKey(strWork))
                    iHash.Add(strWork, i);
                  else
                    ivnoFindList.Add(i);
                }
                s = "ボーン名(英名)未入力数 : " + ivnoProblemList.Count.ToString() + " | ... ";
                if (ivnoProblemList.Count == 0)
                  s += "○ OK";
                else
                  s += "× Bad! " + Environment.NewLine +
                       "→以下のボーンではボーン名(英名)が未入力になっています." + Environment.NewLine +
                       ConnectIndex(ivnoProblemList);
                sb.AppendLine(s);

                s = "重複ボーン名(英名)数 : " + ivnoFindList.Count.ToString() + " | ... ";
                if (ivnoFindList.Count == 0)
                  s += "○ OK";
                else
                  s += "× Bad! " + Environment.NewLine +
                       "→以下のボーンではボーン名(英名)が重複しています." + Environment.NewLine +
                       ConnectIndex(ivnoFindList);
                sb.AppendLine(s);

                sb.AppendLine("");

                //表情名(英名)の重複・未入力チェック
                ivnoProblemList.Clear();
                ivnoFindList.Clear();
                iHash.Clear();

                ihph = pmd.SkinList.Count;
                // Unlike the Japanese expression scan, this loop starts at 1, so expression 0's
                // English name is never checked.
                for (i = 1; i < ihph; i++)
                {
                  strWork = pmd.SkinList[i].NameE;
                  if (strWork == "")
                    ivnoProblemList.Add(i);
                  else if (!iHash.ContainsKey(strWork))
                    iHash.Add(strWork, i);
                  else
                    ivnoFindList.Add(i);
                }
                s = "表情名(英名)未入力数 : " + ivnoProblemList.Count.ToString() + " | ... ";
                if (ivnoProblemList.Count == 0)
                  s += "○ OK";
                else
                  s += "× Bad! " + Environment.NewLine +
                       "→以下の表情では表情名(英名)が未入力になっています." + Environment.NewLine +
                       ConnectIndex(ivnoProblemList);
                sb.AppendLine(s);

                s = "重複表情名(英名)数 : " + ivnoFindList.Count.ToString() + " | ... ";
                if (ivnoFindList.Count == 0)
                  s += "○ OK";
                else
                  s += "× Bad! " + Environment.NewLine +
                       "→以下の表情では表情名(英名)が重複しています." + Environment.NewLine +
                       ConnectIndex(ivnoFindList);
                sb.AppendLine(s);
                sb.AppendLine("");

                //表示枠名(英名)の未入力チェック
                ivnoProblemList.Clear();
                ivnoFindList.Clear();

                PMD_FrameWindow.FrameNode eachNode;
                ihph = pmd.FrameWindow.NodeList.Count;
                for (i = 0; i < ihph; i++)
                {
                  eachNode = pmd.FrameWindow.NodeList[i];
                  // As with the Japanese frame names, node 0 is exempt from the English-name
                  // check.
                  if (i != 0 && eachNode.NameE == "")
                    ivnoFindList.Add(i);
                }
                s = "表示枠名(英名)未入力数 : " + ivnoFindList.Count.ToString() + " | ... ";
                if (ivnoFindList.Count == 0)
                  s += "○ OK";
                else
                  s += "△ " + Environment.NewLine +
                       "→以下の表示枠(英名)は枠名が未入力になっています." + Environment.NewLine +
                       ConnectIndex(ivnoFindList);
                sb.AppendLine(s);
              }
            }

            {
              // This toon section runs whether or not EnglishFlag is set, and it covers only toon
              // slots that some material actually uses.
              sb.AppendLine("");
              sb.AppendLine("■Toon関連(使用分のみ)");

              //登録されてるToon名がToonごとで正常設定されてるかチェック
              List<int> ivnoList = new List<int>();
              int ihph;

              ihph = pmd.MaterialList.Count;
              int ihno0 = 0;
              // A material's ToonNo counts as a slot only when it falls in 0 to ToonNames.Length -
              // 1. Any other value is ignored, and each slot is listed once.
              int ihno1 = pmd.ToonNames.Length - 1;
              for (i = 0; i < ihph; i++)
              {
                int iw = pmd.MaterialList[i].ToonNo;
                if (ihno0 <= iw && iw <= ihno1)
                  if (!ivnoList.Contains(iw))
                    ivnoList.Add(iw);
              }

              ivnoProblemList.Clear();
              hashFind.Clear();
              ihph = ivnoList.Count;
              for (i = 0; i < ihph; i++)
              {
                int iw = ivnoList[i];
                if (pmd.ToonNames[iw].Name == "")
                  if (!hashFind.ContainsKey(iw))
                  {
                    ivnoProblemList.Add(iw);
                    hashFind.Add(iw, 0);
                  }
              }
              s = "Toon名未入力数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下のToon名(Index:0->toon01)が未入力になっています." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);

              //既定の共有Toon名(toon01.bmp～toon10.bmp)を集める
              Dictionary<string, int> hspFix = new Dictionary<string, int>();
              // A freshly constructed MMD_Pmd supplies the default toon names. A used slot whose
              // name matches one of them is treated as shared and isn't looked for on disk.
              MMD_Pmd pmdChk = new MMD_Pmd();
              ihph = pmdChk.ToonNames.Length;
              for (i = 0; i < ihph; i++)
              {
                string ws = pmdChk.ToonNames[i].Name;
                if (!hspFix.ContainsKey(ws))
                  hspFix.Add(ws, i);
              }

              //有効なテクスチャへの参照できるかチェック
              ivnoProblemList.Clear();
              ihph = ivnoList.Count;
              string strDir = "";
              if (path != null && path != "")
                strDir = Path.GetDirectoryName(path);
              string ws2;
              for (i = 0; i < ihph; i++)
              {
                int iw = ivnoList[i];
                string ws = pmd.ToonNames[iw].Name;
                // Only non-empty names that aren't among the defaults are resolved against the
                // model's directory. A missing file reports the slot index.
                if (ws != "")
                  if (!hspFix.ContainsKey(ws))
                  {
                    ws2 = strDir + "\\" + ws;
                    if (!File.Exists(ws2))
                      ivnoProblemList.Add(iw);
                  }
              }
              s = "個別Toon未参照数 : " + ivnoProblemList.Count.ToString() + " | ... ";
              if (ivnoProblemList.Count == 0)
                s += "○ OK";
              else
                s += "× Bad! " + Environment.NewLine +
                     "→以下の個別Toon(Index:0->toon01)では対象のテクスチャファイルが存在しません." + Environment.NewLine +
                     ConnectIndex(ivnoProblemList);
              sb.AppendLine(s);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Index番号を接続する
        /// </summary>
        static public string ConnectIndex(List<int> indexList)
        {
          // For example, [3, 7, 12] becomes "→(3, 7, 12)", and an empty list becomes "→( )".
          int icnt = indexList.Count;
          if (icnt <= 0)
            return "→( )";
          StringBuilder sb = new StringBuilder();
          sb.Append(indexList[0].ToString());
          for (int i = 1; i < icnt; i++)
            sb.Append(", " + indexList[i].ToString());
          return "→(" + sb.ToString() + ")";
        }

        /// <summary>
        /// 不正な頂点法線のリストを得る
        /// </summary>
        static public List<int> CheckInvalidVertexNormal(List<PMD_Vertex> vertexList)
        {
          // The result lists vertex indices whose normal is all zero, infinite or NaN, or whose
          // processing threw. Normals that are only the wrong length are normalized rather than
          // listed.
          int ivcnt = vertexList.Count;
          List<int> lret = new List<int>(ivcnt);
          for (int i = 0; i < ivcnt; i++)
          {
            try
            {
              float fx = vertexList[i].Normal.X;
              float fy = vertexList[i].Normal.Y;
              float fz = vertexList[i].Normal.Z;
              // A zero normal has no direction and can't be normalized, so it is recorded before
              // any length math runs.
              if (fx == 0.0F && fy == 0.0F && fz == 0.0F)
              {
                lret.Add(i);
                continue;
              }
              if (float.IsInfinity(fx) || float.IsInfinity(fy) || float.IsInfinity(fz))
              {
                lret.Add(i);
                continue;
              }
              if (float.IsNaN(fx) || float.IsNaN(fy) || float.IsNaN(fz))
              {
                lret.Add(i);
                continue;
              }
              if (float.IsNegativeInfinity(fx) || float.IsNegativeInfinity(fy) || float.IsNegativeInfinity(fz))
              {
                lret.Add(i);
                continue;
              }
              if (float.IsPositiveInfinity(fx) || float.IsPositiveInfinity(fy) || float.IsPositiveInfinity(fz))
              {
                lret.Add(i);
                continue;
              }
              try
              {
                // The length is built from float products and then widened to double. A normal
                // more than 0.1 from unit length is normalized in place, so (0,0,2) is fixed,
                // while (0,0,1.05) is left as it is and not reported.
                double dl = Math.Sqrt(fx * fx + fy * fy + fz * fz);
                double dsub = Math.Abs(dl - 1);
                if (dsub > 0.1)
                  vertexList[i].Normal.Normalize();
              }
              catch
              {
                lret.Add(i);
                continue;
              }
            }
            catch
            {
              // Any exception while reading a vertex or its normal records that vertex, and the
              // scan goes on.
              lret.Add(i);
            }
          }
          // The list was sized for every vertex being bad, and TrimExcess returns the unused
          // capacity.
          lret.TrimExcess();
          return lret;
        }

        /// <summary>
        /// 不正な面(範囲外の頂点Indexまたは同じ頂点を含む面)を構成する
        /// 面頂点Indexのリストを3項目単位で返却する
        /// </summary>
        static public int[] GetBadFaceIndices(MMD_Pmd pmd, int[] selected)
        {
          //念のため選択Indexリストが指定されていないなら全面を対象とする
          int i;
          // A null selection becomes every face-list position, 0 to Count - 1.
          if (selected == null)
          {
            selected = new int[pmd.FaceList.Count];
            for (i = 0; i < pmd.FaceList.Count; i++)
              selected[i] = i;
          }

          //不正indexリストは最大数を想定してサイズを作る
          List<int> ret = new List<int>(pmd.FaceList.Count);

          int cnt = pmd.VertexList.Count;
          int sub = selected.Length;
          // Only every third selected entry is examined, so a selection is taken as three entries
          // per triangle. Each examined entry is rounded down to the start of its triangle, so
          // position 7 reads positions 6, 7 and 8.
          for (i = 0; i < sub; i += 3)
          {
            int v1idx = selected[i];
            v1idx = (v1idx / 3) * 3;
            int v1 = pmd.FaceList[v1idx];
            int v2 = pmd.FaceList[v1idx + 1];
            int v3 = pmd.FaceList[v1idx + 2];

            // A triangle is bad when any index is outside 0 to VertexList.Count - 1 or when two
            // corners share a vertex. For example, (4,4,9) is degenerate.
            if (v1 < 0 || cnt <= v1 ||
                v2 < 0 || cnt <= v2 ||
                v3 < 0 || cnt <= v3 ||
                v1 == v2 || v1 == v3 || v2 == v3)
            {
              // The returned values are face-list positions of the bad triangle, not vertex
              // indices.
              ret.Add(v1idx);
              ret.Add(v1idx + 1);
              ret.Add(v1idx + 2);
            }
          }
          return ret.ToArray();
        }

        /// <summary>
        /// 最小構成面数の整数倍になっていない面情報を整理する
        /// ．．．最後の中途半端な頂点は削除する
        /// </summary>
        static public void NormalizeFaceList(MMD_Pmd pmd)
        {
          // The length is rounded down to a whole number of triangles. For example, 11 entries
          // become 9, and 2 are removed from the end.
          int iAfter3 = (pmd.FaceList.Count / 3) * 3;

          if (iAfter3 < pmd.FaceList.Count)
          {
            int iremove = pmd.FaceList.Count - iAfter3;
            for (int i = 0; i < iremove; i++)
              pmd.FaceList.RemoveAt(pmd.FaceList.Count - 1);
          }

          //面ごとに最小の頂点Indexが先頭になるよう並びを回転する
          for (int i = 0; i < iAfter3; i += 3)
          {
            int v1 = pmd.FaceList[i];
            int v2 = pmd.FaceList[i + 1];
            int v3 = pmd.FaceList[i + 2];

            // Rotating keeps the cyclic order, so winding is preserved. (5,2,8) becomes (2,8,5)
            // and (5,8,2) becomes (2,5,8). Ties are handled the same way, so (2,1,1) becomes
            // (1,1,2).
            if (v1 > v2 || v1 > v3)
            {
              if (v2 <= v3)
              {
                pmd.FaceList[i] = v2;
                pmd.FaceList[i + 1] = v3;
                pmd.FaceList[i + 2] = v1;
              }
              else
              {
                pmd.FaceList[i] = v3;
                pmd.FaceList[i + 1] = v1;
                pmd.FaceList[i + 2] = v2;
              }
            }
          }
        }


        /// <summary>
        /// 循環参照になっているボーンを取得する
        /// </summary>
        /// <returns>循環参照になっているボーンIndexのリスト</returns>
        static public List<int> GetIllegalBoneReffer(List<PMD_Bone> boneList)
        {
          // For each bone i, the loop walks up the parent chain until it reaches a bone whose
          // parent is i, leaves the list, or hits a bone already marked.
          int icnt = boneList.Count;
          List<int> lret = new List<int>(icnt);
          Dictionary<int, int> hashMarked = new Dictionary<int, int>(icnt);  //循環参照と判定済みのボーンIndex

          int iopen = 0;
          int i;
          for (i = 0; i < icnt; ++i)
          {
            PMD_Bone bone = boneList[i];

            iopen = 0;
            while (true)
            {
              int iparent = bone.Parent;
              // Stopping at marked bones means only the first bone of a cycle in list order is
              // reported. For 0→1→2→0, bone 0 is marked, and bones 1 and 2 stop on reaching it.
              if ((hashMarked.ContainsKey(iparent)) ||
                  (hashMarked.ContainsKey(i)))
                break;
              if (iparent == i)  //親をたどって自分自身に戻ればエラー
              {
                if (hashMarked.ContainsKey(i))
                  break;
                lret.Add(i);
                hashMarked.Add(i, 0);
                break;
              }
              // A parent of -1 or any out-of-range index ends the walk without reporting.
              if ((iparent < 0) || (iparent >= icnt))
                break;
              bone = boneList[iparent];

              iopen++;
              // The step cap ends walks that enter a cycle not containing i, which would otherwise
              // loop forever.
              if (iopen > icnt)  //たどった回数がボーン数を超えてしまったら脱出する
                break;
            }
          }
          return lret;
        }


        /// <summary>
        /// 重複する面データが存在するIndexのリストを取得する
        /// </summary>
        static public int[] GetDuplicateFaceIndices(MMD_Pmd pmd, int[] selected)
        {
          //念のため選択Indexリストが指定されていないなら全面を対象とする
          int i;
          // As in GetBadFaceIndices, a null selection covers every face-list position, and each
          // examined entry is rounded down to its triangle's start.
          if (selected == null)
          {
            selected = new int[pmd.FaceList.Count];
            for (i = 0; i < pmd.FaceList.Count; i++)
              selected[i] = i;
          }

          //重複面Indexリストは最大数を想定して作る
          List<int> ret = new List<int>(pmd.FaceList.Count);

          var snum = selected.Length;
          //数値インデックスによるHashを作る(データの内容,三角面の番号)
          var dictP = new Dictionary<string, int>(snum);
          for (i = 0; i < snum; i += 3)
          {
            int iPoseType = selected[i];
            int v1IndexOrg = (iPoseType / 3) * 3;

            int v1 = pmd.FaceList[v1IndexOrg];
            int v2 = pmd.FaceList[v1IndexOrg + 1];
            int v3 = pmd.FaceList[v1IndexOrg + 2];
            //キーを作る
            var key = v1.ToString() + "," + v2.ToString() + "," + v3.ToString();
            // The first triangle with a given key is kept, and every later one is returned as
            // three face-list positions. For example, (0,1,2) at position 0 and again at 9 yield
            // 9, 10 and 11.
            if (dictP.ContainsKey(key))
            {
              ret.Add(v1IndexOrg);
              ret.Add(v1IndexOrg + 1);
              ret.Add(v1IndexOrg + 2);
            }
            else
            {
              dictP.Add(key, i);
            }
          }

          return ret.ToArray();
        }
    }
}
