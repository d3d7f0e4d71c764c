/*
 * Builds a plain-text, Japanese-language validation report for a PMX model from the results in a
 * PmxAnalyzeData object. The Pmx overload wraps the model in a new analysis object and forwards to
 * the data overload, which does all the formatting. That method walks fixed sections in order
 * (system, model info, vertices, faces, materials, bones, morphs, display frames, rigid bodies,
 * joints). For each check it appends one line with a count and a verdict. It reads no state
 * besides its argument and the objects reachable from it.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SlimDX;
using SlimDX.Direct3D9;
using PEPlugin;
using PEPlugin.Pmx;
using PEPlugin.Pmd;

namespace PMDEditor
{
    public static class PmxAnalyzeText
    {
        public static Func<int[], string> dw;
        /// <summary>
        /// Convenience entry point that constructs a fresh PmxAnalyzeData from the model on every
        /// call and returns the same text as the data overload.
        /// </summary>
        public static string InfoText(Pmx pmx)
        {
            return InfoText(new PmxAnalyzeData(pmx));
        }
        /// <summary>
        /// Each check line has the form "label : value | ... verdict". The verdict is "○ OK", a "△"
        /// advisory, or a "× Bad!" error. For list-based checks, the verdict is followed on a new
        /// line by the offending element indices.
        /// </summary>
        public static string InfoText(PmxAnalyzeData data)
        {
            var sb = new StringBuilder();
            // The header UV count, model name and bone count are read straight from the analyzed
            // model, while every pass/fail decision comes from the flags and arrays on the data
            // object.
            var apmx = data.AnalyzePmx;
            // Within this method, the local lambda hides the static field of the same name, so the
            // static field has no effect on the output. For example, it formats new[] {3, 7, 12}
            // as "(3,7,12)". It is only called when the array is non-empty, so "()" never appears.
            Func<int[], string> dw = (ix) => "(" + string.Join(",", ix) + ")";

            sb.AppendLine("■システム");
            // The UV count is shown whatever it is, and the verdict depends only on the
            // BadUVACount flag.
            sb.AppendLine("追加UV数 : " + apmx.Header.ElementFormat.UVACount + " | ... " + (!data.BadUVACount ? "○ OK" : "× Bad! 追加UV数が正しくありません."));
            sb.AppendLine();

            sb.AppendLine("■モデル情報");
            sb.AppendLine("モデル名 : " + apmx.ModelInfo.ModelName + " | ... " + (!data.ModelNameEmpty ? "○ OK" : "△ モデル名が空になっています."));
            // The model comment is never printed; a fixed masked placeholder stands in its place,
            // and only its emptiness is checked.
            sb.AppendLine("コメント : (*******) | ... " + (!data.CommentEmpty ? "○ OK" : "△ コメントが空になっています."));
            sb.AppendLine();

            sb.AppendLine("■頂点");
            // The vertex checks use "<= 0", so zero, or any negative count, yields OK. A missing
            // model name or comment, and unreferenced vertices, get the milder "△" marker rather
            // than "× Bad!".
            sb.AppendLine("不正法線数 : " + data.InvalidNormalCount + " | ... " + (data.InvalidNormalCount <= 0 ? "○ OK" : "× Bad! 不正法線の修正を行ってください."));
            sb.AppendLine("不正ウェイト数 : " + data.InvalidWeightCount + " | ... " + (data.InvalidWeightCount <= 0 ? "○ OK" : "× Bad! ウェイトの正規化を行ってください."));
            sb.AppendLine("未設定SDEF値 : " + data.SDEFEmptyCount + " | ... " + (data.SDEFEmptyCount <= 0 ? "○ OK" : "× Bad! SDEF関連の修正が必要です."));
            sb.AppendLine("単独(面非参照)頂点数 : " + data.OutFaceVertexCount + " | ... " + (data.OutFaceVertexCount <= 0 ? "○ OK" : "△ 単独(面非参照)頂点の修正が可能です."));
            sb.AppendLine();

            sb.AppendLine("■面");
            // BadRefFaceCount is printed as is, without the division by three used on the next two
            // lines.
            sb.AppendLine("不正参照頂点数 : " + data.BadRefFaceCount + " | ... " + (data.BadRefFaceCount <= 0 ? "○ OK" : "× Bad! 面の頂点参照を修正してください."));
            // The division is integer division on a per-index count. A BadFaceCount of 9 prints 3
            // faces, and 10 also prints 3. The verdict tests the undivided value, so a count of 1
            // or 2 prints 0 alongside the Bad marker.
            sb.AppendLine("不正面数 : " + data.BadFaceCount / 3 + " | ... " + (data.BadFaceCount <= 0 ? "○ OK" : "× Bad! 不正面の修正を行ってください."));
            sb.AppendLine("重複面数 : " + data.DupliFaceCount / 3 + " | ... " + (data.DupliFaceCount <= 0 ? "○ OK" : "△ 重複面の修正が可能です."));
            sb.AppendLine();

            sb.AppendLine("■材質");
            // Material checks list the indices of the affected materials. Unnamed or faceless
            // materials are advisory, while duplicate names and missing texture, sphere or toon
            // files are errors.
            sb.AppendLine("材質名未設定 : " + data.NameEmptyMaterials.Length + " | ... " + (data.NameEmptyMaterials.Length <= 0 ? "○ OK" : "△ 以下の材質は名称が未設定になっています." + Environment.NewLine + dw(data.NameEmptyMaterials)));
            sb.AppendLine("材質名重複数 : " + data.NameDupliMaterials.Length + " | ... " + (data.NameDupliMaterials.Length <= 0 ? "○ OK" : "× Bad! 以下の材質は名称が重複しています." + Environment.NewLine + dw(data.NameDupliMaterials)));
            sb.AppendLine("面を含まない材質 : " + data.NonFaceMaterials.Length + " | ... " + (data.NonFaceMaterials.Length <= 0 ? "○ OK" : "△ 以下の材質には面が含まれません." + Environment.NewLine + dw(data.NonFaceMaterials)));
            sb.AppendLine("テスクチャ無効材質 : " + data.NonExistTexMaterials.Length + " | ... " + (data.NonExistTexMaterials.Length <= 0 ? "○ OK" : "× Bad! 以下の材質のテスクチャファイルが存在しません." + Environment.NewLine + dw(data.NonExistTexMaterials)));
            sb.AppendLine("スフィアテスクチャ無効材質 : " + data.NonExistSphereTexMaterials.Length + " | ... " + (data.NonExistSphereTexMaterials.Length <= 0 ? "○ OK" : "× Bad! 以下の材質のスフィアテスクチャファイルが存在しません." + Environment.NewLine + dw(data.NonExistSphereTexMaterials)));
            sb.AppendLine("スフィア設定無効材質 : " + data.NoneSphereModeMaterials.Length + " | ... " + (data.NoneSphereModeMaterials.Length <= 0 ? "○ OK" : "× Bad! 以下の材質はスフィア設定が無効になっています." + Environment.NewLine + dw(data.NoneSphereModeMaterials)));
            sb.AppendLine("Toonテスクチャ無効材質 : " + data.NonExistToonTexMaterials.Length + " | ... " + (data.NonExistToonTexMaterials.Length <= 0 ? "○ OK" : "× Bad! 以下の材質のToonテスクチャファイルが存在しません." + Environment.NewLine + dw(data.NonExistToonTexMaterials)));
            // The material face total is divided by three for display like the face counts above,
            // but its verdict comes from the separate InvalidMaterialSumFace flag, not from the
            // number shown.
            sb.AppendLine("材質の面総数 : " + data.MaterialSumFaceCount / 3 + " | ... " + (!data.InvalidMaterialSumFace ? "○ OK" : "× Bad! 材質の面総数と面数が合致しません."));
            sb.AppendLine();

            sb.AppendLine("■ボーン");
            // The printed count is the model's bone list size, while the verdict uses ZeroBone. A
            // model with no bones is reported as unable to move.
            sb.AppendLine("ボーン数 : " + apmx.BoneList.Count + " | ... " + (!data.ZeroBone ? "○ OK" : "× Bad! ボーンがありません(稼動不能になります)."));
            sb.AppendLine("ボーン名未設定 : " + data.NameEmptyBones.Length + " | ... " + (data.NameEmptyBones.Length <= 0 ? "○ OK" : "× Bad! 以下のボーンは名称が未設定になっています." + Environment.NewLine + dw(data.NameEmptyBones)));
            sb.AppendLine("ボーン名重複数 : " + data.NameDupliBones.Length + " | ... " + (data.NameDupliBones.Length <= 0 ? "○ OK" : "× Bad! 以下のボーンは名称が重複しています." + Environment.NewLine + dw(data.NameDupliBones)));
            // Circular parent chains are reported as errors with the bone indices involved.
            sb.AppendLine("循環参照 : " + data.IllegalRefferBones.Length + " | ... " + (data.IllegalRefferBones.Length <= 0 ? "○ OK" : "× Bad! 以下のボーンはボーン構造が循環参照になっています." + Environment.NewLine + dw(data.IllegalRefferBones)));
            // A bone whose parent is deformed after it is only a "△" advisory, asking the user to
            // check bone order and deformation order.
            sb.AppendLine("系列順序確認 : " + data.IllegalOrderBones.Length + " | ... " + (data.IllegalOrderBones.Length <= 0 ? "○ OK" : "△ 以下のボーンは親の変形順序が子より後になります(ボーン順と変形順序を確認してください)." + Environment.NewLine + dw(data.IllegalOrderBones)));
            // The following reference checks (parent, display target, append parent, IK target, IK
            // link) each list the bones whose setting is reported invalid.
            sb.AppendLine("親参照不正 : " + data.NullParentBones.Length + " | ... " + (data.NullParentBones.Length <= 0 ? "○ OK" : "× Bad! 以下のボーンは親ボーン設定が正しくありません." + Environment.NewLine + dw(data.NullParentBones)));
            sb.AppendLine("表示先参照不正 : " + data.NullToBones.Length + " | ... " + (data.NullToBones.Length <= 0 ? "○ OK" : "× Bad! 以下のボーンは表示先ボーン設定が正しくありません." + Environment.NewLine + dw(data.NullToBones)));
            sb.AppendLine("付与親参照不正 : " + data.NullAppendParentBones.Length + " | ... " + (data.NullAppendParentBones.Length <= 0 ? "○ OK" : "× Bad! 以下のボーンは付与親ボーン設定が正しくありません." + Environment.NewLine + dw(data.NullAppendParentBones)));
            sb.AppendLine("IKTarget参照不正 : " + data.NullIKTargetBones.Length + " | ... " + (data.NullIKTargetBones.Length <= 0 ? "○ OK" : "× Bad! 以下のボーンはIKTargetボーン設定が正しくありません." + Environment.NewLine + dw(data.NullIKTargetBones)));
            sb.AppendLine("IKLink参照不正 : " + data.NullIKLinkBones.Length + " | ... " + (data.NullIKLinkBones.Length <= 0 ? "○ OK" : "× Bad! 以下のボーンに含まれるIKTLinkボーン設定が正しくありません." + Environment.NewLine + dw(data.NullIKLinkBones)));
            sb.AppendLine();

            sb.AppendLine("■モーフ");
            sb.AppendLine("モーフ名未設定 : " + data.NameEmptyMorphs.Length + " | ... " + (data.NameEmptyMorphs.Length <= 0 ? "○ OK" : "× Bad! 以下のモーフは名称が未設定になっています." + Environment.NewLine + dw(data.NameEmptyMorphs)));
            sb.AppendLine("モーフ名重複数 : " + data.NameDupliMorphs.Length + " | ... " + (data.NameDupliMorphs.Length <= 0 ? "○ OK" : "× Bad! 以下のモーフは名称が重複しています." + Environment.NewLine + dw(data.NameDupliMorphs)));
            // Morphs whose offset entries are invalid are listed by morph index, not by offset
            // index.
            sb.AppendLine("モーフオフセット参照不正 : " + data.IllegalRefferMorphs.Length + " | ... " + (data.IllegalRefferMorphs.Length <= 0 ? "○ OK" : "× Bad! 以下のモーフに含まれるオフセット要素が正しくありません." + Environment.NewLine + dw(data.IllegalRefferMorphs)));
            sb.AppendLine();

            sb.AppendLine("■表示枠");
            sb.AppendLine("枠名未設定 : " + data.NameEmptyNodes.Length + " | ... " + (data.NameEmptyNodes.Length <= 0 ? "○ OK" : "× Bad! 以下の表示枠は名称が未設定になっています." + Environment.NewLine + dw(data.NameEmptyNodes)));
            sb.AppendLine("枠名重複数 : " + data.NameDupliNodes.Length + " | ... " + (data.NameDupliNodes.Length <= 0 ? "○ OK" : "× Bad! 以下の表示枠は名称が重複しています." + Environment.NewLine + dw(data.NameDupliNodes)));
            // Bones and morphs missing from every display frame are advisory, but registering the
            // same one twice is an error.
            sb.AppendLine("未登録ボーン : " + data.UnregisterNodeBones.Length + " | ... " + (data.UnregisterNodeBones.Length <= 0 ? "○ OK" : "△ 以下のボーンは表示枠に登録されていません." + Environment.NewLine + dw(data.UnregisterNodeBones)));
            sb.AppendLine("未登録モーフ : " + data.UnregisterNodeMorphs.Length + " | ... " + (data.UnregisterNodeMorphs.Length <= 0 ? "○ OK" : "△ 以下のモーフは表示枠に登録されていません." + Environment.NewLine + dw(data.UnregisterNodeMorphs)));
            sb.AppendLine("重複登録ボーン : " + data.DupliRegisterNodeBones.Length + " | ... " + (data.DupliRegisterNodeBones.Length <= 0 ? "○ OK" : "× Bad! 以下のボーンは表示枠に重複登録されています." + Environment.NewLine + dw(data.DupliRegisterNodeBones)));
            sb.AppendLine("重複登録モーフ : " + data.DupliRegisterNodeMorphs.Length + " | ... " + (data.DupliRegisterNodeMorphs.Length <= 0 ? "○ OK" : "× Bad! 以下のモーフは表示枠に重複登録されています." + Environment.NewLine + dw(data.DupliRegisterNodeMorphs)));
            // These two lines list display-frame indices rather than bone or morph indices, since
            // the message names the frames that contain the bad entries.
            sb.AppendLine("登録ボーン参照不正 : " + data.NullRefferNodeBones.Length + " | ... " + (data.NullRefferNodeBones.Length <= 0 ? "○ OK" : "× Bad! 以下の表示枠に含まれるボーンが正しくありません." + Environment.NewLine + dw(data.NullRefferNodeBones)));
            sb.AppendLine("登録モーフ参照不正 : " + data.NullRefferNodeMorphs.Length + " | ... " + (data.NullRefferNodeMorphs.Length <= 0 ? "○ OK" : "× Bad! 以下の表示枠に含まれるモーフが正しくありません." + Environment.NewLine + dw(data.NullRefferNodeMorphs)));
            // The last two frame checks are boolean only and print no count or index list, just
            // the label and verdict.
            sb.AppendLine("表情枠登録 : ... " + (!data.ContainBoneExpNode ? "○ OK" : "× Bad! 表情枠にボーンが登録されています."));
            sb.AppendLine("システム枠状況 : ... " + (!data.IllegalSystemNode ? "○ OK" : "× Bad! Root／表情枠設定は不正です."));
            sb.AppendLine();

            sb.AppendLine("■剛体");
            // For rigid bodies and joints, an unnamed element is advisory while a duplicate name
            // or a broken reference is an error.
            sb.AppendLine("剛体名未設定 : " + data.NameEmptyBodys.Length + " | ... " + (data.NameEmptyBodys.Length <= 0 ? "○ OK" : "△ 以下の剛体は名称が未設定になっています." + Environment.NewLine + dw(data.NameEmptyBodys)));
            sb.AppendLine("剛体名重複数 : " + data.NameDupliBodys.Length + " | ... " + (data.NameDupliBodys.Length <= 0 ? "○ OK" : "× Bad! 以下の剛体は名称が重複しています." + Environment.NewLine + dw(data.NameDupliBodys)));
            sb.AppendLine("ボーン参照不正 : " + data.NullRefferBoneBodys.Length + " | ... " + (data.NullRefferBoneBodys.Length <= 0 ? "○ OK" : "× Bad! 以下の剛体はボーン設定が正しくありません." + Environment.NewLine + dw(data.NullRefferBoneBodys)));
            sb.AppendLine();

            sb.AppendLine("■Joint");
            sb.AppendLine("Joint名未設定 : " + data.NameEmptyJoints.Length + " | ... " + (data.NameEmptyJoints.Length <= 0 ? "○ OK" : "△ 以下のJointは名称が未設定になっています." + Environment.NewLine + dw(data.NameEmptyJoints)));
            sb.AppendLine("Joint名重複数 : " + data.NameDupliJoints.Length + " | ... " + (data.NameDupliJoints.Length <= 0 ? "○ OK" : "× Bad! 以下のJointは名称が重複しています." + Environment.NewLine + dw(data.NameDupliJoints)));
            // Joints are checked separately for their A and B body references, so a joint with
            // both wrong appears in both lists.
            sb.AppendLine("剛体A参照不正 : " + data.NullRefferBodyAJoints.Length + " | ... " + (data.NullRefferBodyAJoints.Length <= 0 ? "○ OK" : "× Bad! 以下のJointは剛体A設定が正しくありません." + Environment.NewLine + dw(data.NullRefferBodyAJoints)));
            sb.AppendLine("剛体B参照不正 : " + data.NullRefferBodyBJoints.Length + " | ... " + (data.NullRefferBodyBJoints.Length <= 0 ? "○ OK" : "× Bad! 以下のJointは剛体B設定が正しくありません." + Environment.NewLine + dw(data.NullRefferBodyBJoints)));

            // The Joint section is the last one and, unlike the others, is not followed by a blank
            // line.
            return sb.ToString();
        }

    }
}
