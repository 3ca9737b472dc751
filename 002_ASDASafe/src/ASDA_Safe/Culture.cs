using System.Windows;

namespace ASDA_Safe
{
    /// <summary>
    /// Culture setting
    /// </summary>
    public enum Culture { EN, CHT, JA, CHS }
}
