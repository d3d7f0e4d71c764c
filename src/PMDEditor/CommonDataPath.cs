/*
 * Holds static paths to the program's data, plugin and library folders and to the settings and
 * list files inside them. Each path is built once from the application's startup folder when the
 * class is first used. The setters are public, so any path can be replaced later, but paths
 * already derived from it are not rebuilt.
 */
using Microsoft.Win32;
using System.Windows.Forms;

namespace PMDEditor
{
    /// <summary>
    /// プログラムで扱うファイルパス
    /// </summary>
    public static class CommonDataPath
    {
        #region プロパティ
        public static string DataFolder { get; set; }
        public static string PluginFolder { get; set; }
        public static string LibFolder { get; set; }
        public static string BootTextPath { get; set; }
        public static string ToonPath { get; set; }
        public static string TexEditPath { get; set; }
        public static string SlimDXAssemblyPath { get; set; }
        public static string ExpGetDLLPath { get; set; }
        public static string ViewSettingFolder { get; set; }
        public static string MaterialFolder { get; set; }
        public static string EnTableFilePath { get; set; }
        public static string IKLimitPath { get; set; }
        public static string VmdListPath { get; set; }
        public static string PoseSliderFolder { get; set; }

        public static string ListItemColorPath_Bone { get; set; }
        public static string ListItemColorPath_MorphPanel { get; set; }
        public static string ListItemColorPath_MorphKind { get; set; }
        public static string ListItemColorPath_BodyMode { get; set; }
        public static string ListItemColorPath_BodyGroup { get; set; }
        #endregion

        /// <summary>
        /// The static constructor runs before any property is first read, so every path has a value
        /// on first access; later assignments build on DataFolder and LibFolder set just above, so
        /// their order matters.
        /// </summary>
        static CommonDataPath()
        {
            DataFolder = Application.StartupPath + @"\_data";
            PluginFolder = Application.StartupPath + @"\_plugin";
            LibFolder = Application.StartupPath + @"\Lib";
            SlimDXAssemblyPath = LibFolder + @"\SlimDX\SlimDX.dll";
            ExpGetDLLPath = LibFolder + @"\VmdViewObj\expRm.dll";

            ViewSettingFolder = DataFolder + @"\表示設定";
            MaterialFolder = DataFolder + @"\材質リスト";
            PoseSliderFolder = DataFolder + @"\スライダ変形";
            BootTextPath = DataFolder + @"\_boot.txt";
            ToonPath = DataFolder + @"\_toon.txt";
            TexEditPath = DataFolder + @"\TexEdit.txt";
            EnTableFilePath = DataFolder + @"\和英変換.txt";
            IKLimitPath = DataFolder + @"\IK制限角.txt";
            VmdListPath = DataFolder + @"\VMDリスト.txt";

            // This folder string already ends with a backslash, so the file names below are
            // appended without one.
            var folder = DataFolder + @"\リスト表示用\";
            ListItemColorPath_Bone = folder + @"ボーン種類.txt";
            ListItemColorPath_MorphPanel = folder + @"モーフパネル.txt";
            ListItemColorPath_MorphKind = folder + @"モーフ種類.txt";
            ListItemColorPath_BodyMode = folder + @"剛体タイプ.txt";
            ListItemColorPath_BodyGroup = folder + @"剛体グループ.txt";
        }
    }
}
