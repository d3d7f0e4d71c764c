namespace PMDEditor
{
    public partial class HandleContext
    {
    }
}
