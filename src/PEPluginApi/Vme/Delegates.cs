using SlimDX;

namespace PEPlugin.Vme
{
    /// <summary>An event run at a frame, given the element's state.</summary>
    public delegate void PEVmeEvent(IPEVmeEventState state);

    /// <summary>The value an event sets, computed from the state when the event runs.</summary>
    public delegate Vector3 StateVectorProc(IPEVmeEventState state);

    public delegate Matrix StateMatrixProc(IPEVmeEventState state);

    public delegate Quaternion StateQuaternionProc(IPEVmeEventState state);

    public delegate float StateValueProc(IPEVmeEventState state);
}
