/*
 * Pairs a parameterless callback with a settable PEVmeTransformType value.
 */
namespace PEPlugin.Vme
{
    using System;

    public interface IPEVmeTransformType
    {
        Action TransformProc { get; set; }

        PEVmeTransformType TransformType { get; set; }
    }
}
