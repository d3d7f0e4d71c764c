/*
 * Two small data holders that satisfy PEPlugin interfaces. The connector's read-only interface
 * properties return public fields that the host fills in; only the host application path is read
 * live from Windows Forms. The run arguments take the bootup flag, module path and host once, in
 * the constructor, and expose them unchanged.
 */
using System;
using System.Windows.Forms;

using SlimDX.DirectInput;
using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.View;

namespace PMDEditor
{
    public class PESystemConnector : IPESystemConnector
    {
        // バージョン
        public Version PEPluginAssemblyVersion { get { return PluginVersion; } }
        /// <summary>
        /// Has no initializer, so PEPluginAssemblyVersion returns null until the host assigns this
        /// field, unlike the path fields, which start as empty strings.
        /// </summary>
        public Version PluginVersion;

        /// <summary>
        /// PEPluginアセンブリのパスを返します。
        /// </summary>
        public string PEPluginAssemblyPath { get { return AssemblyPath; } }
        public string AssemblyPath = "";

        /// <summary>
        /// PEPluginがデフォルトでアセンブリを参照する場所を返します。
        /// </summary>
        public string DefaultPluginFolderPath { get { return PluginFolder; } }
        public string PluginFolder = "";

        /// <summary>
        /// ホストアプリケーションの実体パスを返します。
        /// </summary>
        public string HostApplicationPath { get { return Application.ExecutablePath; } } 

        /// <summary>
        /// 自身が依存するアセンブリのパスを返します。
        /// </summary>
        public string SlimDXAssemblyPath { get { return SDXAssemblyPath; } }
        public string SDXAssemblyPath = "";
    }

    public class PERunArgs : IPERunArgs
    {
        public bool m_bootup;
        public string m_path = "";
        public IPEPluginHost m_host;

        /// <summary>
        /// Each argument is stored as given without checks, so a null path or host passes straight
        /// through to ModulePath and Host.
        /// </summary>
        public PERunArgs(bool bootup, string path, IPEPluginHost host)
        {
            m_bootup = bootup;
            m_path = path;
            m_host = host;
        }

        public bool IsBootup { get { return m_bootup; } }
        public string ModulePath { get { return m_path; } }
        public IPEPluginHost Host { get { return m_host; } }
    }
}
