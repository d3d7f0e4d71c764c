/*
 * Holds one shared table of per-bone angle limits keyed by bone name, and LoadFromFile fills it
 * from a comma-separated text file read as Shift_JIS. The static constructor creates the table, so
 * it exists before any load.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using SlimDX;
using PEPlugin.SDX;
using System;

namespace PMDEditor
{
    /// <summary>
    /// IK角度制限を格納
    /// </summary>
    public static class PmxIKAngleLimit
    {
        public static Dictionary<string, LimitAngle> AngleTable { get; set; }

        //========================================================================

        static PmxIKAngleLimit()
        {
            AngleTable = new Dictionary<string, LimitAngle>();
        }

        //========================================================================

        public static void LoadFromFile(string path)
        {
            try
            {
                // A missing file returns early and leaves the current table as it is. Any
                // exception while reading or parsing is swallowed, so the table may be left
                // cleared or partly filled.
                if (!File.Exists(path)) return;

                string[] src = File.ReadAllLines(path, Encoding.GetEncoding("shift_jis"));
                AngleTable.Clear();

                int c = src.Length;
                for (int i = 0; i < c; ++i)
                {
                    string s = src[i];
                    // Empty lines and lines starting with ';' are skipped, and so are lines
                    // without exactly seven fields; for a repeated bone name only its first line
                    // is kept.
                    if (s.Length == 0 || s[0] == ';') continue;
                    var v = s.Split(',');
                    if (v.Length != 7) continue;
                    string boneName = v[0];
                    if (AngleTable.ContainsKey(boneName)) continue;

                    LimitAngle la = new LimitAngle();
                    // Fields run lowX, highX, lowY, highY, lowZ, highZ. A field that fails to
                    // parse leaves that component at 0, and both vectors then pass through Q.D2R.
                    float.TryParse(v[1], out la.Low.X);
                    float.TryParse(v[2], out la.High.X);
                    float.TryParse(v[3], out la.Low.Y);
                    float.TryParse(v[4], out la.High.Y);
                    float.TryParse(v[5], out la.Low.Z);
                    float.TryParse(v[6], out la.High.Z);

                    la.Low = Q.D2R(la.Low);
                    la.High = Q.D2R(la.High);

                    AngleTable.Add(boneName, la);
                }
            }
            catch (Exception)
            {
            }
        }

        //====================================================
        // 構造体
        //====================================================

        public struct LimitAngle
        {
            public Vector3 Low;
            public Vector3 High;
        }
    }
}
