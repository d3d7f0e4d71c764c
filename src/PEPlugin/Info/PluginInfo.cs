/*
 * Scans plugin DLLs by reflection and records, for each plugin class found, the DLL path, the full
 * type name and the DLL's directory with the plugin folder stripped off. FindPEPlugins passes the
 * full name of IPEPlugin to FindPlugins. FindPlugins lists every .dll below the folder, including
 * subfolders, and joins the results of FindPlugin for each one. FindPlugin loads one assembly and
 * keeps the public, non-abstract classes that implement the named interface. If loading fails,
 * FindPlugin shows a warning dialog instead of throwing, so one bad DLL does not stop the scan.
 * CreatePEInstance later loads the stored path again and instantiates the stored class name.
 */
using PEPlugin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PEPlugin.Info
{
    /// <summary>
    /// プラグイン情報。
    /// <para>プラグインの情報を表す情報です。基本的なクラス構造は以下の通りです。</para>
    /// <para>・存在するdllのファイル名</para>
    /// <para>・プラグインが内部で宣言しているクラスのフルパス。名前空間と合わせて、"NameSpace.ClassName"という形式です。</para>
    /// <para>・プラグインの格納されている実際のサブフォルダへのパス</para>
    /// <para>このクラスの配列を用いることで、PMDEditor(ホスト)にプラグインの更新を通知することができます。</para>
    /// <para>型や変数名にInfoを付けているのは、単純にPMDE.PluginInfoとPEpluginの名前が被らないようにするためです。</para>
    /// </summary>
    public class PluginInfo
    {
        /// <summary>
        /// Backing fields for the three properties. The setters assign as given, with no checks.
        /// </summary>
        private string m_assemblyPath;
        private string m_className;
        private string m_subFolderName;

        /// <summary>
        /// プラグインが格納されているDllへのエクスプローラ相対パス。
        /// </summary>
        public string AssemblyPath
        {
            get { return m_assemblyPath; }
            set { m_assemblyPath = value; }
        }

        /// <summary>
        /// プラグインのフルネーム。
        /// </summary>
        public string ClassName
        {
            get { return m_className; }
            set { m_className = value; }
        }

        /// <summary>
        /// プラグインのdllファイルを格納しているサブフォルダの名前。
        /// </summary>
        public string SubFolderName
        {
            get { return m_subFolderName; }
            set { m_subFolderName = value; }
        }



        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="cls"></param>
        public PluginInfo(string path, string cls)
        {
            AssemblyPath = path;
            ClassName = cls;
            // A plugin found without a subfolder gets an empty string here, not null.
            SubFolderName = "";
        }
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="cls"></param>
        /// <param name="subFolder"></param>
        public PluginInfo(string path, string cls, string subFolder)
        {
            AssemblyPath = path;
            ClassName = cls;
            SubFolderName = subFolder;
        }



        // 指定したDllからインターフェースを継承したプラグイン情報を取得する
        // 自信が呼び出して、プラグインを検索する
        // 条件：クラスがパブリック、抽象でない、かつインターフェースを実装している
        /// <summary>
        /// 指定したdllからプラグイン情報を取得する。
        /// </summary>
        /// <param name="dllPath"></param>
        /// <param name="pluginFolder"></param>
        /// <param name="interfaceName"></param>
        /// <returns></returns>
        public static PluginInfo[] FindPlugin(string dllPath, string pluginFolder, string interfaceName)
        {
            List<PluginInfo> plugins = new List<PluginInfo>();
            // A null or empty path skips loading and returns an empty array.
            if (!string.IsNullOrEmpty(dllPath))
            {
                try
                {
                    // Exceptions thrown here or by GetTypes below go to the catch, which reports
                    // them in a dialog.
                    Assembly topDll = Assembly.LoadFrom(dllPath);

                    // exeからの相対パスに置き換えたサブディレクトリ名
                    string subDirName = Path.GetDirectoryName(dllPath);
                    // The trailing-separator form is removed first, so that the bare folder name
                    // that follows does not leave a leading separator.
                    subDirName = subDirName.Replace(pluginFolder + Path.DirectorySeparatorChar, "");
                    // The bare folder name covers a DLL placed directly in the plugin folder,
                    // whose directory has no trailing separator. For example, folder "plugins"
                    // with "plugins\A\x.dll" gives "A", and with "plugins\x.dll" gives "".
                    subDirName = subDirName.Replace(pluginFolder, "");   // どうも押されている場合がある。　とりあえず力ずく

                    // GetTypes throws ReflectionTypeLoadException if any type in the assembly
                    // fails to load, so such a DLL contributes no plugins at all.
                    Type[] types = topDll.GetTypes();

                    foreach (Type t in types)
                    {
                        // GetInterface returns null when the class does not implement the
                        // interface, so only implementing classes pass.
                        if (t.IsClass
                         && t.IsPublic
                         && !t.IsAbstract
                         && t.GetInterface(interfaceName) != null)
                        {
                            // One DLL can yield several entries that share the same path and
                            // subfolder.
                            plugins.Add(new PluginInfo(dllPath, t.FullName, subDirName));
                        }
                    }
                }
                catch (Exception ex)
                {
                    string fileName = Path.GetFileName(dllPath);
                    string message = fileName + " の読み込みに失敗しました." + Environment.NewLine + Environment.NewLine;
                    // For a type-load failure, the outer message is generic, so the message of
                    // each loader exception is listed on its own line instead.
                    if (ex is ReflectionTypeLoadException)
                    {
                        var rEx = ex as ReflectionTypeLoadException;
                        foreach (Exception eex in rEx.LoaderExceptions)
                        {
                            message += eex.Message + Environment.NewLine;
                        }
                    }
                    else
                    {
                        message += ex.Message;
                    }

                    // The dialog is modal, so the scan waits once for each failing DLL until the
                    // user closes it.
                    MessageBox.Show(message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            // Returns an empty array, never null, when the path is empty or when loading fails
            // before any class is added.
            return plugins.ToArray();
        }
        /// <summary>
        /// 指定したフォルダ以下のdllからプラグイン情報を取得する。
        /// </summary>
        /// <param name="pluginFolder"></param>
        /// <param name="interfaceName"></param>
        /// <returns></returns>
        public static PluginInfo[] FindPlugins(string pluginFolder, string interfaceName)
        {
            List<PluginInfo> plugins = new List<PluginInfo>();

            // プラグインフォルダ以下のすべてのdllファイルを抽出している
            string[] files = Directory.GetFiles(pluginFolder, "*.dll", SearchOption.AllDirectories);
            // Directory.GetFiles throws if the folder does not exist, and FindPlugin does not
            // catch that, so the exception reaches the caller.
            int fCount = files.Length;
            for (int i = 0; i < fCount; i++)
            {
                PluginInfo[] buf = FindPlugin(files[i], pluginFolder, interfaceName);
                plugins.AddRange(buf);
            }
            return plugins.ToArray();
        }

        /// <summary>
        /// 指定したフォルダ以下のdllからプラグイン情報を取得する。
        /// </summary>
        /// <param name="pluginFolder"></param>
        /// <returns></returns>
        public static PluginInfo[] FindPEPlugins(string pluginFolder)
        {
            // The interface's namespace-qualified name is the string that GetInterface matches
            // against.
            return FindPlugins(pluginFolder, typeof(IPEPlugin).FullName);
        }

        /// <summary>
        /// プラグインのインスタンスを生成する。
        /// </summary>
        /// <returns></returns>
        public IPEPlugin CreatePEInstance()
        {
            // Loading from the same path again gives back the assembly already loaded in that load
            // context. CreateInstance needs a public parameterless constructor. The cast throws if
            // the class does not implement IPEPlugin.
            Assembly assem = Assembly.LoadFrom(this.AssemblyPath);
            return (IPEPlugin)assem.CreateInstance(this.ClassName);
        }
    }
}
