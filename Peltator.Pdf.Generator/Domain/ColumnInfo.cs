namespace Peltator.Pdf.Generator.Domain
{
    /// <summary>
    /// Beschreibt einzelne Tabellen-Spalteninformationen
    /// </summary>
    public class ColumnInfo
    {
        #region Public Properties

        /// <summary>
        /// Die anzuzeigende Spaltenüberschrift
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Spaltenindex
        /// </summary>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// Datenformat
        /// </summary>
        public string ValueFormat { get; set; }

        /// <summary>
        /// Horizontale Ausrichtung
        /// </summary>
        public HorizontalAlignment HorizAlign { get; set; }

        /// <summary>
        /// Proportionale Verteilung der Tabellenspalten
        /// </summary>
        public double ProportionalDistribution { get; set; }

        #endregion
    }
}
