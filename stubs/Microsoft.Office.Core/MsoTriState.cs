// Stand-in for Office's shared type library (Microsoft.Office.Core), with only what the
// PowerPoint plugin uses.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}
