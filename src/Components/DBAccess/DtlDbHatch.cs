namespace Autodesk.ADT.AecDtlDbLib.Components.DBAccess
{
    /// <summary>
    /// One row of the Hatches table; the scales default to 1 and the angle to 0.
    /// </summary>
    public class DtlDbHatch
    {
        public int id;
        public string hatch;
        public double i_scale = 1.0;
        public double m_scale = 1.0;
        public double angle = 0.0;
    }
}
