/*
 * Builds and holds a custom numeric format string that shows a chosen number of decimal places.
 * Setting Order recomputes F from the current Fix flag, so Fix must be set before Order to take
 * effect; changing Fix alone leaves F as it was. The static constructor sets Fix to true and Order
 * to -1, which leaves F empty.
 */
namespace PMDEditor
{
    public static class OdFlt
    {
        public static int m_order;

        public static string m_filter;

        public static bool m_fix;

        public static string F
        {
            get => m_filter;
            set => m_filter = value;
        }

        public static int Order
        {
            get => m_order;
            set
            {
                m_order = value;
                F = GetOrderFilter(m_order, Fix);
            }
        }

        public static bool Fix
        {
            get => m_fix;
            set => m_fix = value;
        }

        /// <summary>
        /// Appends order zeros (fixed places) or order '#' signs (optional places) after "#0."; for
        /// example, order 2 gives "#0.00" or "#0.##". Order 0 gives "#0.", and a negative order
        /// gives an empty string.
        /// </summary>
        public static string GetOrderFilter(int order, bool fix = true)
        {
            if (order < 0)
            {
                return "";
            }

            string text = "#0.";
            if (fix)
            {
                for (int i = 0; i < order; i++)
                {
                    text += "0";
                }

                return text;
            }

            for (int j = 0; j < order; j++)
            {
                text += "#";
            }

            return text;
        }

        static OdFlt()
        {
            Fix = true;
            Order = -1;
        }
    }
}
