namespace App.Messaging
{
    /// <summary>
    /// Base of the SQL functions that scripts call as value formatters: the formatted value is
    /// the function's first argument and the formatter's parameters follow it, so
    /// "[price | round(2)]" evaluates ROUND(price, 2).
    /// </summary>
    internal abstract class SqlFunction
    {
        public abstract string Evaluate(string[] args);

        public string GetValue(string[] values, string[] args)
        {
            if (values == null || values.Length == 0)
            {
                return Evaluate(args);
            }
            string[] all = new string[args.Length + 1];
            all[0] = values[0];
            args.CopyTo(all, 1);
            return Evaluate(all);
        }
    }
}
