namespace PELLERIX.Common.Const
{
    /// <summary>
    /// Home of the constants shared by the PELLERIX programs; the programs in this checkout
    /// import the namespace but use none of them yet.
    /// </summary>
    public static class Constants
    {
    }
}
