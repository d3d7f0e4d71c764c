/*
 * A pose as plain data: a model name and, for each bone named, its rotation and translation; a new
 * pose names no model and holds no bones.
 */
using System.Collections.Generic;

using SlimDX;

namespace PMDEditor
{
    /// <summary>ポーズデータ (ボーンごとの回転と移動)</summary>
    public class Vpd
    {
        public class PoseData
        {
            public string BoneName;
            public Quaternion Rotation;
            public Vector3 Translation;
        }

        public string ModelName;
        public List<PoseData> PoseList;

        public Vpd()
        {
            ModelName = "";
            PoseList = new List<PoseData>();
        }
    }
}
