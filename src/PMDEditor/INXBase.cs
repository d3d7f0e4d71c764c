namespace PMDEditor
{
    /// <summary>
    /// The common base of the NX interfaces (INXName, INXPosition): it marks an element whose name
    /// or position can be read and set through them.
    /// </summary>
    public interface INXBase
    {
    }
}
