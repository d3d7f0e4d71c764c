namespace PEPlugin
{
    /// <summary>
    /// A two-component vector, implemented by PEPlugin.SDX.V2.
    /// </summary>
    public interface IPEVector2
    {
        float X { get; set; }

        float Y { get; set; }
    }

    /// <summary>
    /// A three-component vector, implemented by PEPlugin.SDX.V3. The plugin objects hand out their
    /// own vector objects, so setting X, Y or Z changes the object's value.
    /// </summary>
    public interface IPEVector3
    {
        float X { get; set; }

        float Y { get; set; }

        float Z { get; set; }

        float R { get; set; }

        float G { get; set; }

        float B { get; set; }
    }

    /// <summary>
    /// A four-component vector, implemented by PEPlugin.SDX.V4.
    /// </summary>
    public interface IPEVector4
    {
        float R { get; set; }

        float G { get; set; }

        float B { get; set; }

        float A { get; set; }
    }

    /// <summary>
    /// A rotation quaternion, implemented by PEPlugin.SDX.Q.
    /// </summary>
    public interface IPEQuaternion
    {
        float X { get; }

        float Y { get; }

        float Z { get; }

        float W { get; }
    }
}
