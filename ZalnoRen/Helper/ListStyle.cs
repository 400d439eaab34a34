using System.ComponentModel;

namespace ZalnoRen.Helper
{
    /// <summary>
    /// Unknown is both the value named by the DefaultValue attribute and 0, the value of an unset
    /// field; the attribute itself assigns nothing.
    /// </summary>
    [DefaultValue(ListStyle.Unknown)]
    public enum ListStyle
    {
        Unknown = 0,
        Unix = 1,
        Windows = 2
    }
}
