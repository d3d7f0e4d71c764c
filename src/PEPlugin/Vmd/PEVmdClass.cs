/*
 * Holds an editable motion: bone, morph, camera, light and self-shadow key lists, plus two-way
 * maps between bone or morph names and the integer indices that bone and morph keys store instead
 * of names. Names are normally set first from a model, through the constructors, Init or the
 * SetNamesFrom methods. FromVmd or FromFile then converts each file key, looks its name up, and
 * appends any unknown name at the next free index. ToVmd and ToFile go the other way, turning
 * indices back into names through the index-to-name maps. NormalizeKeys, TrimKeys and
 * TrimStartBlankKeys edit or replace the key lists, and PEVmdBoneKey holds one bone key and
 * converts it to and from the file-level VmdMotion.
 */
using System;
using System.IO;
using System.Collections.Generic;
using PEPlugin;
using PEPlugin.SDX;
using PEPlugin.Pmd;
using PEPlugin.Pmx;

namespace PEPlugin.Vmd
{
    /// <summary>
    /// VMDクラス
    /// </summary>
    public class PEVmdClass : IPEVmd, ICloneable
    {
        /// <summary>
        /// Name-to-index map for bones; m_ixToBone is its exact inverse, and every method that adds
        /// a name adds it to both, so the two must stay in step.
        /// </summary>
        public Dictionary<string, int> m_nameToBone;
        public Dictionary<int, string> m_ixToBone;
        /// <summary>
        /// Morph counterpart of the bone maps, kept in step with m_ixToMorph in the same way.
        /// </summary>
        public Dictionary<string, int> m_nameToMorph;
        public Dictionary<int, string> m_ixToMorph;
        /// <summary>
        /// Live key lists returned by the Bone, Morph, Camera, Light and SelfShadow properties; the
        /// Trim methods replace these list objects rather than editing them.
        /// </summary>
        public List<IPEVmdBoneKey> m_boneList;
        public List<IPEVmdMorphKey> m_morphList;
        public List<IPEVmdCameraKey> m_cameraList;
        public List<IPEVmdLightKey> m_lightList;
        public List<IPEVmdSelfShadowKey> m_selfShadowList;

        public string m_modelName;
        public string m_filePath;

        /// <summary>
        /// Every other constructor chains here; when IsLocked returns true, Clear is skipped and
        /// the maps and lists are left unassigned.
        /// </summary>
        public PEVmdClass()
        {
            if (PMDEditor.PMDEditorLibClass.IsLocked()) return;
            Clear();
        }

        /// <summary>
        /// A null array leaves that name map empty; otherwise each kept name gets the next index in
        /// array order.
        /// </summary>
        public PEVmdClass(string[] boneNames, string[] morphNames)
            : this()
        {
            if (boneNames != null)
                this.SetBoneNames(boneNames);
            if (morphNames != null)
                this.SetMorphNames(morphNames);
        }

        /// <summary>
        /// Also copies the model name from the PMD header.
        /// </summary>
        public PEVmdClass(IPEPmd pmd)
            : this()
        {
            SetNamesFromPmd(pmd);
        }

        /// <summary>
        /// Copied keys keep their BoneIndex and MorphIndex values while the name maps are rebuilt
        /// from GetBoneNames and GetMorphNames order, so keys stay correctly named only if that
        /// order matches the source's index numbering.
        /// </summary>
        public PEVmdClass(PEVmdClass vmd)
            : this()
        {
            SetBoneNames(vmd.GetBoneNames());
            SetMorphNames(vmd.GetMorphNames());

            // Set after this() has run Clear, which would otherwise reset it.
            ModelName = vmd.ModelName;
            m_boneList = PMDEditor.PmdProc.CloneList<IPEVmdBoneKey>(vmd.m_boneList);
            m_morphList = PMDEditor.PmdProc.CloneList<IPEVmdMorphKey>(vmd.m_morphList);
            m_cameraList = PMDEditor.PmdProc.CloneList<IPEVmdCameraKey>(vmd.m_cameraList);
            m_lightList = PMDEditor.PmdProc.CloneList<IPEVmdLightKey>(vmd.m_lightList);
            m_selfShadowList = PMDEditor.PmdProc.CloneList<IPEVmdSelfShadowKey>(vmd.m_selfShadowList);

            FilePath = vmd.FilePath;
        }

        /// <summary>
        /// Resets names, keys, model name and file path; ClearKeys, by contrast, keeps the name
        /// maps.
        /// </summary>
        public void Clear()
        {
            m_nameToBone = new Dictionary<string, int>();
            m_ixToBone = new Dictionary<int, string>();
            m_nameToMorph = new Dictionary<string, int>();
            m_ixToMorph = new Dictionary<int, string>();

            m_modelName = "";
            m_boneList = new List<IPEVmdBoneKey>();
            m_morphList = new List<IPEVmdMorphKey>();
            m_cameraList = new List<IPEVmdCameraKey>();
            m_lightList = new List<IPEVmdLightKey>();
            m_selfShadowList = new List<IPEVmdSelfShadowKey>();

            FilePath = "";
        }

        public void FromVmd(PMDEditor.Vmd vmd)
        {
            //キーをクリア
            ClearKeys();

            // Finds the highest index already in use, or -1 when the map is empty, so the first
            // unknown name from the file gets index 0 or continues right after the model's names.
            int boneNameMax = -1;
            foreach (string name in m_nameToBone.Keys)
                boneNameMax = Math.Max(boneNameMax, m_nameToBone[name]);
            int morphNameMax = -1;
            foreach (string name in m_nameToMorph.Keys)
                morphNameMax = Math.Max(morphNameMax, m_nameToMorph[name]);

            // Overwrites any model name taken earlier from a model.
            ModelName = vmd.ModelName;

            //ボーン
            m_boneList.Capacity = vmd.MotionList.Count;
            // ClearKeys has just emptied the list, so setting Capacity to the file's key count
            // only pre-sizes it. A repeated unknown name reuses the index given at its first
            // sight.
            for (int i = 0; i < vmd.MotionList.Count; i++)
            {
                PMDEditor.VmdMotion key = vmd.MotionList[i];
                int nameIndex = -1;
                string name = key.Name;
                if (m_nameToBone.ContainsKey(name))
                    nameIndex = m_nameToBone[name];
                else
                {
                    // Example: with bones at indices 0 to 2, an unknown name gets 3, and a second
                    // unknown name gets 4.
                    boneNameMax++;
                    // Both maps get the new name, so that ToVmd names its keys.
                    m_nameToBone.Add(name, boneNameMax);
                    m_ixToBone.Add(boneNameMax, name);
                    nameIndex = boneNameMax;
                }
                // The constructor does not set a bone index, so it must be assigned here before
                // the key is stored.
                PEVmdBoneKey peKey = new PEVmdBoneKey(key);
                peKey.BoneIndex = nameIndex;
                Bone.Add(peKey);
            }

            //モーフ
            m_morphList.Capacity = vmd.SkinList.Count;
            // Morph names are resolved exactly as bone names, with their own running maximum.
            for (int i = 0; i < vmd.SkinList.Count; i++)
            {
                PMDEditor.VmdSkin key = vmd.SkinList[i];
                int nameIndex = -1;
                string name = key.Name;
                if (m_nameToMorph.ContainsKey(name))
                    nameIndex = m_nameToMorph[name];
                else
                {
                    morphNameMax++;
                    m_nameToMorph.Add(name, morphNameMax);
                    m_ixToMorph.Add(morphNameMax, name);
                    nameIndex = morphNameMax;
                }

                PEVmdMorphKey peKey = new PEVmdMorphKey(key);
                peKey.MorphIndex = nameIndex;
                Morph.Add(peKey);
            }

            //カメラ
            m_cameraList.Capacity = vmd.CameraList.Count;
            // Camera, light and self-shadow keys carry no name, so they are only converted.
            for (int i = 0; i < vmd.CameraList.Count; i++)
            {
                PMDEditor.VmdCamera key = vmd.CameraList[i];
                Camera.Add(new PEVmdCameraKey(key));
            }

            //照明
            m_lightList.Capacity = vmd.LightList.Count;
            for (int i = 0; i < vmd.LightList.Count; i++)
            {
                PMDEditor.VmdLight key = vmd.LightList[i];
                Light.Add(new PEVmdLightKey(key));
            }

            //セルフ影
            m_selfShadowList.Capacity = vmd.SelfShadowList.Count;
            for (int i = 0; i < vmd.SelfShadowList.Count; i++)
            {
                PMDEditor.VmdSelfShadow key = vmd.SelfShadowList[i];
                SelfShadow.Add(new PEVmdSelfShadowKey(key));
            }
        }

        /// <summary>
        /// Builds a new file-level motion from the current lists; every stored key must be the
        /// concrete PE key class, because any other implementation gives null from the as cast and
        /// the ToVmdKey call then throws.
        /// </summary>
        public PMDEditor.Vmd ToVmd()
        {
            PMDEditor.Vmd vmd = new PMDEditor.Vmd();

            vmd.ModelName = ModelName;

            //ボーン
            vmd.MotionList.Capacity = Bone.Count;
            for (int i = 0; i < Bone.Count; i++)
            {
                PMDEditor.VmdMotion key = (Bone[i] as PEVmdBoneKey).ToVmdKey();

                // An index absent from m_ixToBone leaves the name as ToVmdKey built it, and
                // ToVmdKey does not set a name.
                int nameIndex = Bone[i].BoneIndex;
                if (m_ixToBone.ContainsKey(nameIndex))
                    key.Name = m_ixToBone[nameIndex];

                vmd.MotionList.Add(key);
            }

            //モーフ
            vmd.SkinList.Capacity = Morph.Count;
            for (int i = 0; i < Morph.Count; i++)
            {
                PMDEditor.VmdSkin key = (Morph[i] as PEVmdMorphKey).ToVmdKey();

                // Morph keys are named the same way, through m_ixToMorph.
                int nameIndex = Morph[i].MorphIndex;
                if (m_ixToMorph.ContainsKey(nameIndex))
                    key.Name = m_ixToMorph[nameIndex];

                vmd.SkinList.Add(key);
            }

            //カメラ
            vmd.CameraList.Capacity = Camera.Count;
            for (int i = 0; i < Camera.Count; i++)
            {
                PMDEditor.VmdCamera key = (Camera[i] as PEVmdCameraKey).ToVmdKey();
                vmd.CameraList.Add(key);
            }

            //照明
            vmd.LightList.Capacity = Light.Count;
            for (int i = 0; i < Light.Count; i++)
            {
                PMDEditor.VmdLight key = (Light[i] as PEVmdLightKey).ToVmdKey();
                vmd.LightList.Add(key);
            }

            //セルフ影
            vmd.SelfShadowList.Capacity = SelfShadow.Count;
            for (int i = 0; i < SelfShadow.Count; i++)
            {
                PMDEditor.VmdSelfShadow key = (SelfShadow[i] as PEVmdSelfShadowKey).ToVmdKey();
                vmd.SelfShadowList.Add(key);
            }

            return vmd;
        }

        //メンバ変数への外部操作用
        public string ModelName
        {
            get { return m_modelName; }
            set { m_modelName = value; }
        }
        /// <summary>
        /// Returns the current list object itself, so callers add and remove keys directly. A
        /// reference held across a Trim call points to the discarded list.
        /// </summary>
        public IList<IPEVmdBoneKey> Bone
        {
            get { return m_boneList; }
        }
        public IList<IPEVmdMorphKey> Morph
        {
            get { return m_morphList; }
        }
        public IList<IPEVmdCameraKey> Camera
        {
            get { return m_cameraList; }
        }
        public IList<IPEVmdLightKey> Light
        {
            get { return m_lightList; }
        }
        public IList<IPEVmdSelfShadowKey> SelfShadow
        {
            get { return m_selfShadowList; }
        }
        public String FilePath
        {
            get { return m_filePath; }
            set { m_filePath = value; }
        }

        /// <summary>
        /// Replaces both bone maps; null, empty and repeated names are skipped without using an
        /// index, so indices stay contiguous from 0 but can differ from array positions. Example:
        /// ["a", "", "b", "a", "c"] gives a=0, b=1, c=2. A null array throws.
        /// </summary>
        public void SetBoneNames(string[] names)
        {
            m_nameToBone.Clear();
            m_ixToBone.Clear();
            int index = 0;
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                if (string.IsNullOrEmpty(name)) continue;
                if (m_nameToBone.ContainsKey(name)) continue;
                m_nameToBone.Add(name, index);
                m_ixToBone.Add(index, name);
                index++;
            }
        }
        /// <summary>
        /// Returns null for an index with no name.
        /// </summary>
        public string GetBoneName(int index)
        {
            if (m_ixToBone.ContainsKey(index))
                return m_ixToBone[index];
            return null;
        }
        /// <summary>
        /// Returns names in the dictionary's key order, not sorted by index.
        /// </summary>
        public string[] GetBoneNames()
        {
            int count = m_nameToBone.Keys.Count;
            string[] names = new string[count];
            if (count > 0) m_nameToBone.Keys.CopyTo(names, 0);
            return names;
        }
        /// <summary>
        /// Returns -1 for an unknown name; a null name throws from ContainsKey.
        /// </summary>
        public int GetBoneIndex(string name)
        {
            if (m_nameToBone.ContainsKey(name))
                return m_nameToBone[name];
            return -1;
        }

        /// <summary>
        /// Same rules as SetBoneNames, applied to the morph maps.
        /// </summary>
        public void SetMorphNames(string[] names)
        {
            m_nameToMorph.Clear();
            m_ixToMorph.Clear();
            int index = 0;
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                if (string.IsNullOrEmpty(name)) continue;
                if (m_nameToMorph.ContainsKey(name)) continue;
                m_nameToMorph.Add(name, index);
                m_ixToMorph.Add(index, name);
                index++;
            }
        }
        /// <summary>
        /// Returns null for an index with no morph name.
        /// </summary>
        public string GetMorphName(int index)
        {
            if (m_ixToMorph.ContainsKey(index))
                return m_ixToMorph[index];
            return null;
        }
        /// <summary>
        /// Returns morph names in dictionary key order.
        /// </summary>
        public string[] GetMorphNames()
        {
            int count = m_nameToMorph.Keys.Count;
            string[] names = new string[count];
            if (count > 0) m_nameToMorph.Keys.CopyTo(names, 0);
            return names;
        }
        /// <summary>
        /// Returns -1 for an unknown morph name.
        /// </summary>
        public int GetMorphIndex(string name)
        {
            if (m_nameToMorph.ContainsKey(name))
                return m_nameToMorph[name];
            return -1;
        }

        /// <summary>
        /// Sets names first and then drops all keys, so old indices cannot point at the new model's
        /// names.
        /// </summary>
        public void Init(IPEPmd pmd)
        {
            SetNamesFromPmd(pmd);
            ClearKeys();
        }
        public void Init(IPXPmx pmx)
        {
            // Names come from pmx only through its concrete PXPmx type, taken with an as cast.
            SetNamesFromPmx(pmx as PXPmx);
            ClearKeys();
        }

        public void SetNamesFromPmd(IPEPmd pmd)
        {
            // Collects names by model position; SetBoneNames then drops empty and repeated names,
            // so the resulting indices follow the cleaned order.
            string[] boneNames = new string[pmd.Bone.Count];
            for (int i = 0; i < boneNames.Length; i++)
                boneNames[i] = pmd.Bone[i].Name;

            string[] morphNames = new string[pmd.Expression.Count];
            for (int i = 0; i < morphNames.Length; i++)
                morphNames[i] = pmd.Expression[i].Name;

            ModelName = pmd.Header.ModelName;
            SetBoneNames(boneNames);
            SetMorphNames(morphNames);
        }

        /// <summary>
        /// Same as the IPEPmd overload, reading the editor's own PMD lists.
        /// </summary>
        public void SetNamesFromPmd(PMDEditor.MMD_Pmd pmd)
        {
            string[] boneNames = new string[pmd.BoneList.Count];
            for (int i = 0; i < boneNames.Length; i++)
                boneNames[i] = pmd.BoneList[i].Name;

            string[] morphNames = new string[pmd.SkinList.Count];
            for (int i = 0; i < morphNames.Length; i++)
                morphNames[i] = pmd.SkinList[i].Name;

            ModelName = pmd.Header.ModelName;
            SetBoneNames(boneNames);
            SetMorphNames(morphNames);
        }

        /// <summary>
        /// Bone and morph names come from the PMX lists; the model name comes from ModelInfo.
        /// </summary>
        public void SetNamesFromPmx(PMDEditor.Pmx pmx)
        {
            string[] boneNames = new string[pmx.BoneList.Count];
            for (int i = 0; i < boneNames.Length; i++)
                boneNames[i] = pmx.BoneList[i].Name;

            string[] morphNames = new string[pmx.MorphList.Count];
            for (int i = 0; i < morphNames.Length; i++)
                morphNames[i] = pmx.MorphList[i].Name;

            ModelName = pmx.ModelInfo.ModelName;
            SetBoneNames(boneNames);
            SetMorphNames(morphNames);
        }

        /// <summary>
        /// VMDのキーを削除
        /// </summary>
        public void ClearKeys()
        {
            // Keeps the name maps and model name, so FromVmd can reuse the model's indices.
            m_boneList.Clear();
            m_morphList.Clear();
            m_cameraList.Clear();
            m_lightList.Clear();
            m_selfShadowList.Clear();
        }

        /// <summary>
        /// keyの正規化
        /// </summary>
        public void NormalizeKeys()
        {
            // For each list, walks from the end and marks every key whose identity was already
            // seen, so the last occurrence of each identity is kept. Bone and morph keys are
            // identified by frame and index packed into a long (frame 10, bone 3 gives 10 × 2^32 +
            // 3); camera, light and self-shadow keys are identified by frame alone. The marked
            // indices arrive in descending order, so each RemoveAt leaves the pending indices
            // valid. Each list is then sorted with its keys' own comparison.
            Dictionary<int, int> frameDict = new Dictionary<int, int>();
            Dictionary<long, int> tempDict = new Dictionary<long, int>();

            //ボーン
            List<int> removeKeys = new List<int>();
            if (m_boneList.Count > 0)
            {
                for (int i = m_boneList.Count - 1; i >= 0; i--)
                {
                    int frame = ((IPEVmdFrameKey)m_boneList[i]).FrameIndex;
                    long temp = (((long)frame << 32) + m_boneList[i].BoneIndex);
                    if (tempDict.ContainsKey(temp))
                        removeKeys.Add(i);
                    else
                        tempDict.Add(temp, 0);
                }
                for (int i = 0; i < removeKeys.Count; i++)
                    m_boneList.RemoveAt(removeKeys[i]);
                m_boneList.Sort();
            }

            //モーフ
            if (m_morphList.Count > 0)
            {
                tempDict.Clear();
                removeKeys.Clear();
                for (int i = m_morphList.Count - 1; i >= 0; i--)
                {
                    int frame = ((IPEVmdFrameKey)m_morphList[i]).FrameIndex;
                    long temp = (((long)frame << 32) + m_morphList[i].MorphIndex);
                    if (tempDict.ContainsKey(temp))
                        removeKeys.Add(i);
                    else
                        tempDict.Add(temp, 0);
                }
                for (int i = 0; i < removeKeys.Count; i++)
                    m_morphList.RemoveAt(removeKeys[i]);
                m_morphList.Sort();
            }

            //カメラ
            if (m_cameraList.Count > 0)
            {
                frameDict.Clear();
                removeKeys.Clear();
                for (int i = m_cameraList.Count - 1; i >= 0; i--)
                {
                    int frame = ((IPEVmdFrameKey)m_cameraList[i]).FrameIndex;
                    if (frameDict.ContainsKey(frame))
                        removeKeys.Add(i);
                    else
                        frameDict.Add(frame, 0);
                }
                for (int i = 0; i < removeKeys.Count; i++)
                    m_cameraList.RemoveAt(removeKeys[i]);
                m_cameraList.Sort();
            }
            //照明
            if (m_lightList.Count > 0)
            {
                frameDict.Clear();
                removeKeys.Clear();
                for (int i = m_lightList.Count - 1; i >= 0; i--)
                {
                    int frame = ((IPEVmdFrameKey)m_lightList[i]).FrameIndex;
                    if (frameDict.ContainsKey(frame))
                        removeKeys.Add(i);
                    else
                        frameDict.Add(frame, 0);
                }
                for (int i = 0; i < removeKeys.Count; i++)
                    m_lightList.RemoveAt(removeKeys[i]);
                m_lightList.Sort();
            }
            //セルフ影
            if (m_selfShadowList.Count > 0)
            {
                frameDict.Clear();
                removeKeys.Clear();
                for (int i = m_selfShadowList.Count - 1; i >= 0; i--)
                {
                    int frame = ((IPEVmdFrameKey)m_selfShadowList[i]).FrameIndex;
                    if (frameDict.ContainsKey(frame))
                        removeKeys.Add(i);
                    else
                        frameDict.Add(frame, 0);
                }
                for (int i = 0; i < removeKeys.Count; i++)
                    m_selfShadowList.RemoveAt(removeKeys[i]);
                m_selfShadowList.Sort();
            }
        }

        /// <summary>
        /// Loads the file into a fresh Vmd and passes it to FromVmd, which keeps the current name
        /// maps, so names should be set from the target model first. FilePath changes only after a
        /// successful load.
        /// </summary>
        public void FromFile(string path)
        {
            PMDEditor.Vmd vmd = new PMDEditor.Vmd();
            vmd.FromFile(path);
            FromVmd(vmd);

            FilePath = path;
        }

        /// <summary>
        /// With trimKeys true, runs of identical keys are collapsed before writing. FilePath is
        /// updated only after the bytes are written.
        /// </summary>
        public void ToFile(string path, bool trimKeys = true)
        {
            if (trimKeys) TrimKeys();

            PMDEditor.Vmd vmd = ToVmd();
            File.WriteAllBytes(path, vmd.ToBytes());
            FilePath = path;
        }

        /// <summary>
        /// Sets the fixed model name used for camera and light motion files.
        /// </summary>
        public void SetModelNameForCameraLight()
        {
            ModelName = "カメラ・照明";
        }

        /// <summary>
        /// 先頭の空きフレームを詰め、最初のキーを0フレームに合わせる
        /// </summary>
        public void TrimStartBlankKeys()
        {
            // Starts at int.MaxValue so any key lowers it. With no keys at all it stays there, and
            // the shift loops below have nothing to change.
            int minFrame = int.MaxValue;
            m_boneList.ForEach(delegate(IPEVmdBoneKey key) { minFrame = Math.Min(minFrame, key.FrameIndex); });
            m_morphList.ForEach(delegate(IPEVmdMorphKey key) { minFrame = Math.Min(minFrame, key.FrameIndex); });
            m_cameraList.ForEach(delegate(IPEVmdCameraKey key) { minFrame = Math.Min(minFrame, key.FrameIndex); });
            m_lightList.ForEach(delegate(IPEVmdLightKey key) { minFrame = Math.Min(minFrame, key.FrameIndex); });
            m_selfShadowList.ForEach(delegate(IPEVmdSelfShadowKey key) { minFrame = Math.Min(minFrame, key.FrameIndex); });
           
            // A minimum at or below 0 needs no shift.
            if (minFrame <= 0) return;

            // Example: an earliest key at frame 30 moves to 0, and a key at 45 moves to 15. All
            // five lists shift together, so their timing relative to one another is kept.
            m_boneList.ForEach(delegate(IPEVmdBoneKey key) { key.FrameIndex -= minFrame; });
            m_morphList.ForEach(delegate(IPEVmdMorphKey key) { key.FrameIndex -= minFrame; });
            m_cameraList.ForEach(delegate(IPEVmdCameraKey key) { key.FrameIndex -= minFrame; });
            m_lightList.ForEach(delegate(IPEVmdLightKey key) { key.FrameIndex -= minFrame; });
            m_selfShadowList.ForEach(delegate(IPEVmdSelfShadowKey key) { key.FrameIndex -= minFrame; });
        }

        /// <summary>
        /// 重複キーを削除する
        /// </summary>
        public void TrimKeys()
        {
            // Self-shadow keys are not part of this pass.
            TrimBoneKeys();
            TrimMorphKeys();
            TrimCameraKeys();
            TrimLightKeys();
        }

        /// <summary>
        /// 重複したボーンキーを削除する
        /// </summary>
        public void TrimBoneKeys()
        {
            // Relies on each bone's keys being in frame order in the list, as after NormalizeKeys,
            // because "neighbor" here means the next key in list order.
            if (m_boneList.Count <= 0) return;
            // Checks indices 0 to count-1 only; keys with any other bone index are never examined
            // and are always kept.
            int boneCount = m_nameToBone.Keys.Count;

            Dictionary<IPEVmdBoneKey, int> trimDict = new Dictionary<IPEVmdBoneKey, int>(m_boneList.Count);
            List<IPEVmdBoneKey> boneKeys;
            for (int boneIx = 0; boneIx < boneCount; boneIx++)
            {
                // FindAll keeps list order. A key is marked when it equals both neighbors, so the
                // first and last key of each bone are always kept. Example: four equal keys at
                // frames 0, 10, 20 and 30 lose 10 and 20. Comparison is against the original
                // neighbors, so a whole run of equal keys collapses to its two ends.
                boneKeys = m_boneList.FindAll(key => key.BoneIndex == boneIx);
                for (int keyIx = 1; keyIx < boneKeys.Count - 1; keyIx++)
                {
                    IPEVmdBoneKey prevKey = boneKeys[keyIx - 1];
                    IPEVmdBoneKey currKey = boneKeys[keyIx];
                    IPEVmdBoneKey nextKey = boneKeys[keyIx + 1];
                    if (EqualsBoneKey(prevKey, currKey) && EqualsBoneKey(currKey, nextKey) && !trimDict.ContainsKey(currKey))
                        trimDict.Add(currKey, 0);
                }
            }

            // Builds a new list and swaps it in, rather than removing keys in place.
            List<IPEVmdBoneKey> trimedKeys = new List<IPEVmdBoneKey>(m_boneList.Count - trimDict.Keys.Count);
            for (int i = 0; i < m_boneList.Count; i++)
            {
                IPEVmdBoneKey key = m_boneList[i];
                if (!trimDict.ContainsKey(key))
                    trimedKeys.Add(key);
            }
            m_boneList = trimedKeys;
        }

        /// <summary>
        /// Frame index is not compared, so keys at different frames can be equal. Floats are
        /// compared exactly, and interpolations through PEVmdIPL's == operator.
        /// </summary>
        public static bool EqualsBoneKey(IPEVmdBoneKey key1, IPEVmdBoneKey key2)
        {
            return ((key1.BoneIndex == key2.BoneIndex)
                && (key1.Translation.X == key2.Translation.X)
                && (key1.Translation.Y == key2.Translation.Y)
                && (key1.Translation.Z == key2.Translation.Z)
                && (key1.Rotation.X == key2.Rotation.X)
                && (key1.Rotation.Y == key2.Rotation.Y)
                && (key1.Rotation.Z == key2.Rotation.Z)
                && (key1.Rotation.W == key2.Rotation.W)
                && ((key1.IplR as PEVmdIPL) == (key2.IplR as PEVmdIPL))
                && ((key1.IplX as PEVmdIPL) == (key2.IplX as PEVmdIPL))
                && ((key1.IplY as PEVmdIPL) == (key2.IplY as PEVmdIPL))
                && ((key1.IplZ as PEVmdIPL) == (key2.IplZ as PEVmdIPL)));
        }

        /// <summary>
        /// 重複したモーフキーを削除する
        /// </summary>
        public void TrimMorphKeys()
        {
            // Same neighbor rule as TrimBoneKeys, grouped by morph index, with list order taken as
            // frame order.
            if (m_morphList.Count <= 0) return;
            int morphCount = m_nameToMorph.Keys.Count;

            Dictionary<IPEVmdMorphKey, int> trimDict = new Dictionary<IPEVmdMorphKey, int>(m_morphList.Count);
            List<IPEVmdMorphKey> morphKeys;
            for (int morphIx = 0; morphIx < morphCount; morphIx++)
            {
                morphKeys = m_morphList.FindAll(key => key.MorphIndex == morphIx);
                for (int keyIx = 1; keyIx < morphKeys.Count - 1; keyIx++)
                {
                    IPEVmdMorphKey prevKey = morphKeys[keyIx - 1];
                    IPEVmdMorphKey currKey = morphKeys[keyIx];
                    IPEVmdMorphKey nextKey = morphKeys[keyIx + 1];
                    if (EqualsMorphKey(prevKey, currKey) && EqualsMorphKey(currKey, nextKey) && !trimDict.ContainsKey(currKey))
                        trimDict.Add(currKey, 0);
                }
            }

            List<IPEVmdMorphKey> trimedKeys = new List<IPEVmdMorphKey>(m_morphList.Count - trimDict.Keys.Count);
            for (int i = 0; i < m_morphList.Count; i++)
            {
                IPEVmdMorphKey key = m_morphList[i];
                if (!trimDict.ContainsKey(key))
                    trimedKeys.Add(key);
            }
            m_morphList = trimedKeys;
        }

        /// <summary>
        /// Frame index is not compared; only the morph index and the exact value are.
        /// </summary>
        public static bool EqualsMorphKey(IPEVmdMorphKey key1, IPEVmdMorphKey key2)
        {
            return ((key1.MorphIndex == key2.MorphIndex)
                && (key1.Value == key2.Value));
        }

        /// <summary>
        /// 重複したカメラキーを削除する
        /// </summary>
        public void TrimCameraKeys()
        {
            // Camera keys have no per-object index, so the neighbor test runs over the whole list
            // in its current order.
            if (m_cameraList.Count <= 0) return;

            Dictionary<IPEVmdCameraKey, int> trimDict = new Dictionary<IPEVmdCameraKey, int>(m_cameraList.Count);
            List<IPEVmdCameraKey> cameraKeys = m_cameraList;
            for (int keyIx = 1; keyIx < m_cameraList.Count - 1; keyIx++)
            {
                IPEVmdCameraKey prevKey = cameraKeys[keyIx - 1];
                IPEVmdCameraKey currKey = cameraKeys[keyIx];
                IPEVmdCameraKey nextKey = cameraKeys[keyIx + 1];
                if (EqualsCameraKey(prevKey, currKey) && EqualsCameraKey(currKey, nextKey) && !trimDict.ContainsKey(currKey))
                    trimDict.Add(currKey, 0);
            }

            List<IPEVmdCameraKey> trimedKeys = new List<IPEVmdCameraKey>(m_cameraList.Count - trimDict.Keys.Count);
            for (int i = 0; i < m_cameraList.Count; i++)
            {
                IPEVmdCameraKey key = m_cameraList[i];
                if (!trimDict.ContainsKey(key))
                    trimedKeys.Add(key);
            }
            m_cameraList = trimedKeys;
        }

        /// <summary>
        /// Compares position, angle, distance, FOV, the IsPers flag and all six interpolations,
        /// with exact float equality.
        /// </summary>
        public static bool EqualsCameraKey(IPEVmdCameraKey key1, IPEVmdCameraKey key2)
        {
            return ((key1.Position.X == key2.Position.X)
                && (key1.Position.Y == key2.Position.Y)
                && (key1.Position.Z == key2.Position.Z)
                && (key1.Angle.X == key2.Angle.X)
                && (key1.Angle.Y == key2.Angle.Y)
                && (key1.Angle.Z == key2.Angle.Z)
                && (key1.Distance == key2.Distance)
                && (key1.FOV == key2.FOV)
                && (key1.IsPers == key2.IsPers)
                && ((key1.IplR as PEVmdIPL) == (key2.IplR as PEVmdIPL))
                && ((key1.IplX as PEVmdIPL) == (key2.IplX as PEVmdIPL))
                && ((key1.IplY as PEVmdIPL) == (key2.IplY as PEVmdIPL))
                && ((key1.IplZ as PEVmdIPL) == (key2.IplZ as PEVmdIPL))
                && ((key1.IplD as PEVmdIPL) == (key2.IplD as PEVmdIPL))
                && ((key1.IplFOV as PEVmdIPL) == (key2.IplFOV as PEVmdIPL)));
        }

        /// <summary>
        /// 重複した照明キーを削除する
        /// </summary>
        public void TrimLightKeys()
        {
            // Same whole-list neighbor rule as TrimCameraKeys.
            if (m_lightList.Count <= 0) return;

            Dictionary<IPEVmdLightKey, int> trimDict = new Dictionary<IPEVmdLightKey, int>(m_lightList.Count);
            List<IPEVmdLightKey> lightKeys = m_lightList;
            for (int keyIx = 1; keyIx < m_lightList.Count - 1; keyIx++)
            {
                IPEVmdLightKey prevKey = lightKeys[keyIx - 1];
                IPEVmdLightKey currKey = lightKeys[keyIx];
                IPEVmdLightKey nextKey = lightKeys[keyIx + 1];
                if (EqualsLightKey(prevKey, currKey) && EqualsLightKey(currKey, nextKey) && !trimDict.ContainsKey(currKey))
                    trimDict.Add(currKey, 0);
            }

            List<IPEVmdLightKey> trimedKeys = new List<IPEVmdLightKey>(m_lightList.Count - trimDict.Keys.Count);
            for (int i = 0; i < m_lightList.Count; i++)
            {
                IPEVmdLightKey key = m_lightList[i];
                if (!trimDict.ContainsKey(key))
                    trimedKeys.Add(key);
            }
            m_lightList = trimedKeys;
        }

        /// <summary>
        /// Compares only color and direction, exactly; frame is not compared.
        /// </summary>
        public static bool EqualsLightKey(IPEVmdLightKey key1, IPEVmdLightKey key2)
        {
            return ((key1.Color.X == key2.Color.X)
                && (key1.Color.Y == key2.Color.Y)
                && (key1.Color.Z == key2.Color.Z)
                && (key1.Direction.X == key2.Direction.X)
                && (key1.Direction.Y == key2.Direction.Y)
                && (key1.Direction.Z == key2.Direction.Z));
        }

        #region ICloneable メンバ

        /// <summary>
        /// Both Clone routes go through the copy constructor.
        /// </summary>
        object ICloneable.Clone()
        {
            return new PEVmdClass(this);
        }

        #endregion

        public PEVmdClass Clone()
        {
            return new PEVmdClass(this);
        }

    }


    /// <summary>
    /// ボーンキー
    /// </summary>
    public class PEVmdBoneKey : PEVmdFrameKey, IPEVmdBoneKey
    {
        /// <summary>
        /// The fields start as new objects, so a key built with the parameterless constructor never
        /// holds null values.
        /// </summary>
        public int m_iBoneIndex;
        public V3 m_trans = new V3();
        public Q m_rot = new Q();
        public PEVmdIPL m_iplX = new PEVmdIPL();
        public PEVmdIPL m_iplY = new PEVmdIPL();
        public PEVmdIPL m_iplZ = new PEVmdIPL();
        public PEVmdIPL m_iplR = new PEVmdIPL();

        public PEVmdBoneKey() { }

        /// <summary>
        /// The cast selects the interface overload below; without it this constructor would resolve
        /// to itself.
        /// </summary>
        public PEVmdBoneKey(PEVmdBoneKey key)
            : this((IPEVmdBoneKey)key)
        { }

        /// <summary>
        /// Copies vector and rotation through their copy constructors and clones each
        /// interpolation. The property setters cast to V3, Q and PEVmdIPL, so values of other
        /// implementations throw.
        /// </summary>
        public PEVmdBoneKey(IPEVmdBoneKey key)
        {
            this.FrameIndex = key.FrameIndex;
            this.BoneIndex = key.BoneIndex;
            this.Translation = new V3(key.Translation);
            this.Rotation = new Q(key.Rotation);
            this.IplX = (IPEVmdIPL)key.IplX.Clone();
            this.IplY = (IPEVmdIPL)key.IplY.Clone();
            this.IplZ = (IPEVmdIPL)key.IplZ.Clone();
            this.IplR = (IPEVmdIPL)key.IplR.Clone();
        }

        /// <summary>
        /// BoneIndex keeps its default of 0 here; FromVmd assigns the real index afterward.
        /// </summary>
        public PEVmdBoneKey(PMDEditor.VmdMotion key)
        {
            FromVmdKey(key);
        }

        public void FromVmdKey(PMDEditor.VmdMotion key)
        {
            FrameIndex = key.FrameIndex;
            // Assigns the file key's values directly, without the copy constructors ToVmdKey uses.
            m_trans = key.Position;
            m_rot = key.Rotate;

            m_iplX = new PEVmdIPL(key.IPL.MoveX);
            m_iplY = new PEVmdIPL(key.IPL.MoveY);
            m_iplZ = new PEVmdIPL(key.IPL.MoveZ);
            m_iplR = new PEVmdIPL(key.IPL.Rotate);
        }

        public PMDEditor.VmdMotion ToVmdKey()
        {
            // The nested IPL initializer has no new, so it sets members on the IPL object that the
            // VmdMotion constructor already holds. No name is set; ToVmd adds it from the index
            // map.
            return new PMDEditor.VmdMotion()
            {
                FrameIndex = this.FrameIndex,
                Position = new V3(m_trans),
                Rotate = new Q(m_rot),
                IPL =
                {
                    MoveX = m_iplX.ToVmdIpl(),
                    MoveY = m_iplY.ToVmdIpl(),
                    MoveZ = m_iplZ.ToVmdIpl(),
                    Rotate = m_iplR.ToVmdIpl()
                }
            };
        }

        #region メンバ変数の外部操作用プロパティ

        public int BoneIndex
        {
            get { return m_iBoneIndex; }
            set { m_iBoneIndex = value; }
        }

        public IPEVector3 Translation
        {
            get { return m_trans; }
            // Casts to V3, so a value of any other IPEVector3 implementation throws.
            set { m_trans = (V3)value; }
        }

        public IPEQuaternion Rotation
        {
            get { return m_rot; }
            set { m_rot = (Q)value; }
        }

        public IPEVmdIPL IplX
        {
            get { return m_iplX; }
            // The IPL setters all require PEVmdIPL values.
            set { m_iplX = (PEVmdIPL)value; }
        }
        public IPEVmdIPL IplY
        {
            get { return m_iplY; }
            set { m_iplY = (PEVmdIPL)value; }
        }
        public IPEVmdIPL IplZ
        {
            get { return m_iplZ; }
            set { m_iplZ = (PEVmdIPL)value; }
        }
        public IPEVmdIPL IplR
        {
            get { return m_iplR; }
            set { m_iplR = (PEVmdIPL)value; }
        }

        /// <summary>
        /// Hides the base property with a plain forward, so both typed views read the same frame
        /// value.
        /// </summary>
        public new int FrameIndex
        {
            get { return base.FrameIndex; }
            set { base.FrameIndex = value; }
        }

        #endregion

        #region IComparable<IPEVmdBoneKey> メンバ
        /// <summary>
        /// Ordering comes from the base class CompareTo; NormalizeKeys relies on it when sorting
        /// bone keys.
        /// </summary>
        public new int CompareTo(IPEVmdBoneKey other)
        {
            return base.CompareTo(other);
        }
        #endregion

        #region ICloneable メンバ
        object ICloneable.Clone()
        {
            return new PEVmdBoneKey(this);
        }
        #endregion

        /// <summary>
        /// Typed clone routed through the copy constructor.
        /// </summary>
        new public PEVmdBoneKey Clone()
        {
            return (PEVmdBoneKey)((ICloneable)this).Clone();
        }
    }
}
