namespace PEPlugin.Form
{
    /// <summary>
    /// The host's forms.
    /// </summary>
    public interface IPEFormConnector
    {
    }
}
