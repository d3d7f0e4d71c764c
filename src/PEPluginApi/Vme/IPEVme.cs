using System;
using System.Collections.Generic;

namespace PEPlugin.Vme
{
    /// <summary>
    /// What an element's Extern refers to: the VME that owns it.
    /// </summary>
    public interface IPEVmeObject
    {
    }

    /// <summary>
    /// A motion script (VME): bones, morphs, camera and light driven by frame events, run into a
    /// result.
    /// </summary>
    public interface IPEVme : IPEVmeObject
    {
    }

    /// <summary>
    /// The state an event gets when it runs.
    /// </summary>
    public interface IPEVmeEventState
    {
    }

    /// <summary>
    /// Events registered by frame and id, run frame by frame.
    /// </summary>
    public interface IPEVmeFrameEvent
    {
        int EventCount { get; }

        int LastFrame { get; }

        void ClearEvents();

        void SetEvent(int frame, PEVmeEvent ev, int id = 0);

        void SetEvent(int frame, Action ev, int id = 0);

        void SetEvent(int frameSt, int frameEd, PEVmeEvent ev, int id = 0);

        void SetEvent(int frameSt, int frameEd, Action ev, int id = 0);

        PEVmeEvent[] GetEvents(int frame, int id = 0);

        void RemoveEvent(PEVmeEvent ev);

        void RemoveEvent(int frame, int id = 0);

        void RunEvent(int frame, int id = 0);

        bool IsRunning { get; }
    }

    /// <summary>
    /// A named part of a VME.
    /// </summary>
    public interface IPEVmeElement
    {
        string Name { get; set; }

        bool Enable { get; }
    }

    /// <summary>
    /// A named part of a VME that has frame events.
    /// </summary>
    public interface IPEVmeEventElement : IPEVmeFrameEvent, IPEVmeElement
    {
    }
}
