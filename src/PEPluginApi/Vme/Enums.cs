namespace PEPlugin.Vme
{
    /// <summary>
    /// How an event operator's value acts on the state. The event operators default to SET, the
    /// value classes switch on Overwrite, Sum and Multiple; the names that set the value
    /// (SET, Overwrite, EqualTo, Direct) share one value, as do the PEVme*OperatorOpType enums
    /// (Fix 0, Add 1, Multiply 2), so an operation keeps its meaning when cast to one of them.
    /// </summary>
    public enum OpType
    {
        SET = 0,
        Overwrite = 0,
        EqualTo = 0,
        Direct = 0,
        Sum = 1,
        Multiple = 2,
    }

    public enum PEVmeSingleValueOperatorOpType
    {
        Fix = 0,
    }

    public enum PEVmeQuaternionValueOperatorOpType
    {
        Fix = 0,
        Add = 1,
        Multiply = 2,
    }

    public enum PEVmePositionOperatorOpType
    {
        Fix = 0,
        Add = 1,
        Multiply = 2,
    }

    public enum PEVmeDirectionOperatorOpType
    {
        Fix = 0,
        Add = 1,
        Multiply = 2,
    }

    public enum PEVmeScalingOperatorOpType
    {
        Fix = 0,
        Add = 1,
        Multiply = 2,
    }

    /// <summary>
    /// How a path runs through its points.
    /// </summary>
    public enum PEVmePathType
    {
        Spline,
        Linear,
    }
}
