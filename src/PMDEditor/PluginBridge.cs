/*
 * Bundles the four connector interfaces that plugins pass to each other. As a struct it is copied
 * on assignment, but each copied field still refers to the same connector object.
 */
using System.Windows.Forms;

using PEPlugin;
using PEPlugin.Form;
using PEPlugin.Pmx;
using PEPlugin.SDX;
using PEPlugin.View;
using SlimDX;

namespace PMDEditor
{
    /// <summary>
    /// プラグイン間連携で使用する構造体です
    /// </summary>
    public struct PluginBridge
    {
        public PEPlugin.Pmd.IPEPmdConnector PmdConnector;
        public PEPlugin.Pmx.IPXPmxConnector PmxConnector;
        public PEPlugin.Form.IPEFormConnector FormConnector;
        public PEPlugin.View.IPEViewConnector ViewConnector;
    }
}
