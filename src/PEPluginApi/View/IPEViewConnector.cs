using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.Vmd;
using PEPlugin.Vme;

namespace PEPlugin.View
{
    /// <summary>
    /// The host's 3D view.
    /// </summary>
    public interface IPEViewConnector
    {
        IPEPMDViewConnector PMDView { get; }
    }

    /// <summary>
    /// The motion player of the host's 3D view, through which a VME is previewed: boot it with a
    /// model (and a motion, or null), give it the events of a frame range, play.
    /// </summary>
    public interface IPEPMDViewConnector
    {
        void BootupVmdView(IPEPmd pmd, IPEVmd vmd);

        void BootupVmdView(IPXPmx pmx, IPEVmd vmd);

        void SetVmeEvent(IPEVme vme, int begin, int end);

        void SetVmeEvent(IPEVmeResult result, int begin, int end);

        bool ShowBoneVmdView { set; }

        void PlayVmdView();
    }
}
