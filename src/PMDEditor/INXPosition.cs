/*
 * Adds a readable and writable V3 position to the INXBase marker interface.
 */
using SlimDX;

using PEPlugin;
using PEPlugin.Form;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.SDX;
using PEPlugin.View;

namespace PMDEditor
{
    /// <summary>
    /// 位置情報の取得
    /// </summary>
    public interface INXPosition : INXBase
    {
        V3 NXPosition { get; set; }
    }
}
