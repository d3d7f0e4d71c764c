namespace PMDEditor
{
}
