/*
 * Keeps submitted strings in an ItemList and renders its entries as comma-separated text inside
 * square brackets.
 */
namespace Aggregates {
    using System.Text;

    internal sealed class SequenceFormatter {
        /// <summary>
        /// Returns an empty string, rather than failing, when i is negative, is not below
        /// items.e(), or points at a null entry.
        /// </summary>
        public string GetItemText(int i) {
            if (i >= 0 && i < items.e()) {
                if (items.i(i) == null) {
                    return "";
                }
                return items.i(i).ToString();
            }
            return "";
        }
        public int Submit(string value) {
            items.P(value);
            // Always returns 0.
            return 0;
        }
        public override string ToString() {
            StringBuilder builder;
            int i;
            builder = new StringBuilder("[");
            if (items.e() > 0) {
                // Appending the first entry before the loop puts commas only between entries.
                builder.Append(GetItemText(0));
                i = 1;
                while (i < items.e()) {
                    builder.Append(",");
                    builder.Append(GetItemText(i));
                    i++;
                }
            }
            builder.Append("]");
            return builder.ToString();
        }
        ItemList items = new ItemList();
    }
}
