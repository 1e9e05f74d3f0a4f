namespace ProjectAutomata
{
    /**
     * This is a wrapper class around a text a tooltip,
     * so that buttons can dynamically bind to it
     */
    public class UIContent
    {
        public string text; // The localized text on the button
        public SVGImporter.SVGAsset icon; // An icon to represent something
        public string tooltip; // The tooltip associated with a button or similar

        /// <summary>
        /// Only the text is required; icon and tooltip default to null for plain labels.
        /// </summary>
        public UIContent(string text, SVGImporter.SVGAsset icon = null, string tooltip = null)
        {
            this.text = text;
            this.icon = icon;
            this.tooltip = tooltip;
        }
    }
}
