/*
 * Implements date functions that each take an argument array through Evaluate and return a value
 * or null. The FROMPARTS functions convert each argument in turn and build a DateTimeValue.
 * DATE_FORMAT renders a DateTimeValue, or a string it parses, by scanning a format string of
 * percent directives. DAY, DAYOFWEEK and DAYOFYEAR each return one part of a converted date. Every
 * Evaluate first passes the whole array to E before reading any element, and most then return null
 * early when the y check holds for an argument.
 */
using System;

namespace Aggregation
{
    class DateFromPartsFunction : NumericConversion
    {
        public DateFromPartsFunction() : base("DATEFROMPARTS", 5, 3, 3)
        {
        }

        public override object Evaluate(object[] pc)
        {
            E(pc);
            int t, u, v;
            // Null is returned if y holds for any of the first three arguments, and none of them
            // is converted until all three have passed that check.
            if (y(pc[0]) || y(pc[1]) || y(pc[2]))
                return null;
            t = G.h(pc[0], 0);
            u = G.h(pc[1], 0);
            v = G.h(pc[2], 0);
            return new DateTimeValue(t, u, v);
        }
    }
    class DateTime2FromPartsFunction : NumericConversion
    {
        public DateTime2FromPartsFunction() : base("DATETIME2FROMPARTS", 6, 8, 8)
        {
        }

        public override object Evaluate(object[] pc)
        {
            E(pc);
            int t, u, v, w, x, y, z, a1;
            Exception a0;
            // Each argument is converted in its own try block, so a failure is rethrown with a
            // message that names the part that was invalid. The checks run in order, so when
            // several arguments are bad the first one is reported.
            try { t = G.h(pc[0], 0); }
            catch (Exception e0) { a0 = e0; throw ErrorHelper.Q("Function", ErrorHelper.X("Year is not a valid value.", new object[0]), new object[0]); }
            try { u = G.h(pc[1], 0); }
            catch (Exception e1) { a0 = e1; throw ErrorHelper.Q("Function", ErrorHelper.X("Month is not a valid value.", new object[0]), new object[0]); }
            try { v = G.h(pc[2], 0); }
            catch (Exception e2) { a0 = e2; throw ErrorHelper.Q("Function", ErrorHelper.X("Day is not a valid value.", new object[0]), new object[0]); }
            try { w = G.h(pc[3], 0); }
            catch (Exception e3) { a0 = e3; throw ErrorHelper.Q("Function", ErrorHelper.X("Hour is not a valid value.", new object[0]), new object[0]); }
            try { x = G.h(pc[4], 0); }
            catch (Exception e4) { a0 = e4; throw ErrorHelper.Q("Function", ErrorHelper.X("Minutes is not a valid value.", new object[0]), new object[0]); }
            try { y = G.h(pc[5], 0); }
            catch (Exception e5) { a0 = e5; throw ErrorHelper.Q("Function", ErrorHelper.X("Seconds is not a valid value.", new object[0]), new object[0]); }
            try { z = G.h(pc[6], 0); }
            catch (Exception e6) { a0 = e6; throw ErrorHelper.Q("Function", ErrorHelper.X("Fraction is not valid.", new object[0]), new object[0]); }
            try { a1 = G.h(pc[7], 0); }
            catch (Exception e7) { a0 = e7; throw ErrorHelper.Q("Function", ErrorHelper.X("Precision parameter is not valid.", new object[0]), new object[0]); }
            // Only the first six converted parts go to the constructor; the fraction and precision
            // are handled separately below.
            DateTimeValue dateObject = new DateTimeValue(t, u, v, w, x, y);
            string zt = z + "";
            // This loop left-pads the fraction's digits with zeros up to the precision. For
            // example, fraction 5 with precision 3 becomes "005". Fraction 1234 with precision 2
            // stays "1234", because the loop only ever lengthens the string.
            while (a1 > zt.Length)
            {
                zt = "0" + zt;
            }
            // A precision of zero or less discards the fraction digits entirely.
            if (a1 <= 0)
            {
                zt = "";
            }
            else
            {
                zt = StringHelper.L(zt, 0, a1);
            }
            // Appending "000" ensures the string passed to L has at least three characters, even
            // when the precision emptied it.
            zt = StringHelper.L(zt + "000", 0, 3);
            long nt = 0L;
            // A conversion failure here is swallowed and nt stays 0L, so a bad fraction string
            // never aborts the function.
            try 
            { 
                nt = G.h(zt, 0);
            }
            catch (Exception e8)
            { 
                a0 = e8;

            }
            // The fraction is applied only after dateObject has been built from the date and time
            // parts.
            dateObject.M(nt);
            return dateObject;
        }
    }
    class DateTimeFromPartsFunction : NumericConversion
    {
        public DateTimeFromPartsFunction() : base("DATETIMEFROMPARTS", 6, 7, 7)
        {
        }

        public override object Evaluate(object[] pc)
        {
            E(pc);
            int t, u, v, w, x, y, z;
            Exception a0;
            // Arguments are converted in order, so the error names the first invalid one. For
            // example, a bad month together with a bad hour reports the month.
            try { t = G.h(pc[0], 0); }
            catch (Exception e0) { a0 = e0; throw ErrorHelper.Q("Function", ErrorHelper.X("Year is not a valid value.", new object[0]), new object[0]); }
            try { u = G.h(pc[1], 0); }
            catch (Exception e1) { a0 = e1; throw ErrorHelper.Q("Function", ErrorHelper.X("Month is not a valid value.", new object[0]), new object[0]); }
            try { v = G.h(pc[2], 0); }
            catch (Exception e2) { a0 = e2; throw ErrorHelper.Q("Function", ErrorHelper.X("Day is not a valid value.", new object[0]), new object[0]); }
            try { w = G.h(pc[3], 0); }
            catch (Exception e3) { a0 = e3; throw ErrorHelper.Q("Function", ErrorHelper.X("Hour is not a valid value.", new object[0]), new object[0]); }
            try { x = G.h(pc[4], 0); }
            catch (Exception e4) { a0 = e4; throw ErrorHelper.Q("Function", ErrorHelper.X("Minutes is not a valid value.", new object[0]), new object[0]); }
            try { y = G.h(pc[5], 0); }
            catch (Exception e5) { a0 = e5; throw ErrorHelper.Q("Function", ErrorHelper.X("Seconds is not a valid value.", new object[0]), new object[0]); }
            try { z = G.h(pc[6], 0); }
            catch (Exception e6) { a0 = e6; throw ErrorHelper.Q("Function", ErrorHelper.X("Milliseconds are not a valid value.", new object[0]), new object[0]); }
            // Unlike DATETIME2FROMPARTS, the seventh argument goes straight to the constructor
            // with no precision handling.
            return new DateTimeValue(t, u, v, w, x, y, z);
        }
    }
    class DateFormatFunction : NumericConversion
    {
        public DateFormatFunction() : base("DATE_FORMAT", 16, 2, 2)
        {
        }

        public override object Evaluate(object[] pc)
        {
            E(pc);
            if (y(pc[0]))
                return null;
            string p = G.c(pc[1], null);
            // Null is returned whenever Lm holds for the format string, before the date argument
            // is examined.
            if (FormatValidator.Lm(p))
                return null;
            object obj = pc[0];
            DateTimeValue kb = null;
            // Only strings and DateTimeValue instances are accepted as the date. If V throws on a
            // string, the exception is swallowed and kb stays null; any other type also leaves kb
            // null. All of these cases yield null rather than an error.
            if (obj is string)
            {
                try
                {
                    kb = DateTimeValue.V((string)obj);
                }
                catch (Exception) { }
            }
            else
            {
                if (obj is DateTimeValue)
                {
                    kb = (DateTimeValue)obj;
                }
            }
            if (kb == null)
                return null;
            OutputBuffer sm = new OutputBuffer();
            // isDir records that the previous character was an unconsumed '%', so the current
            // character is read as a directive.
            bool isDir = false;
            for (int ii = 0; ii < p.Length; ii++)
            {
                char cc = p[ii];
                if (isDir)
                {
                    // The flag is cleared before the switch, so each '%' affects exactly one
                    // following character.
                    isDir = false;
                    switch (cc)
                    {
                        case 'a':
                            sm.kY(kb.Ve("ddd"));
                            break;
                        case 'b':
                            sm.kY(kb.Ve("MMM"));
                            break;
                        case 'c':
                            sm.kY(kb.h());
                            break;
                        case 'D':
                            // %D and %M abort the whole evaluation with an error instead of
                            // producing partial output.
                            throw ErrorHelper.Q("Function", ErrorHelper.X("The format '{0}' in DATE_FORMAT function is not yet supported.", new object[] { "%D" }), new object[0]);
                        case 'd':
                            sm.kY(kb.Ve("dd"));
                            break;
                        case 'e':
                            sm.kY(kb.A());
                            break;
                        case 'E':
                            // Directives with no mapping, such as %E, emit only the letter and
                            // drop the '%', so "%E" renders as "E".
                            sm.kY(cc);
                            break;
                        case 'f':
                            sm.kY(kb.RM().ToString("ffffff"));
                            break;
                        case 'F':
                            sm.kY(cc);
                            break;
                        case 'G':
                            sm.kY(cc);
                            break;
                        case 'H':
                            sm.kY(kb.Ve("HH"));
                            break;
                        case 'h':
                            sm.kY(kb.Ve("hh"));
                            break;
                        case 'I':
                            sm.kY(kb.Ve("hh"));
                            break;
                        case 'i':
                            sm.kY(kb.Ve("mm"));
                            break;
                        case 'j':
                            // The c() value is zero-padded to three digits, so 5 gives "005".
                            sm.kY(string.Format("{0:000}", kb.c()));
                            break;
                        case 'J':
                            sm.kY(cc);
                            break;
                        case 'K':
                            sm.kY(cc);
                            break;
                        case 'k':
                            sm.kY(kb.Rg());
                            break;
                        case 'L':
                            sm.kY(cc);
                            break;
                        case 'l':
                            sm.kY(kb.RM().ToString("%h"));
                            break;
                        case 'M':
                            throw ErrorHelper.Q("Function", ErrorHelper.X("The format '{0}' in DATE_FORMAT function is not yet supported.", new object[] { "%M" }), new object[0]);
                        case 'm':
                            sm.kY(kb.Ve("MM"));
                            break;
                        case 'N':
                            sm.kY(cc);
                            break;
                        case 'O':
                            sm.kY(cc);
                            break;
                        case 'P':
                            sm.kY(cc);
                            break;
                        case 'p':
                            // Rg() of 12 or more gives PM; lower values give AM.
                            if (kb.Rg() >= 12)
                            {
                                sm.kY("PM");
                            }
                            else
                            {
                                sm.kY("AM");
                            }
                            break;
                        case 'Q':
                            sm.kY(cc);
                            break;
                        case 'R':
                            sm.kY(cc);
                            break;
                        case 'r':
                            // %r appends the Ve("") rendering followed by a space and AM or PM. %T
                            // emits the same rendering without the suffix.
                            sm.kY(kb.Ve(""));
                            if (kb.Rg() >= 12)
                            {
                                sm.kY(" PM");
                            }
                            else
                            {
                                sm.kY(" AM");
                            }
                            break;
                        case 'S':
                            sm.kY(kb.Ve("ss"));
                            break;
                        case 's':
                            sm.kY(kb.Ve("ss"));
                            break;
                        case 'T':
                            sm.kY(kb.Ve(""));
                            break;
                        case 'U':
                            // %U subtracts one from u() and pads to two digits, so a u() of 1
                            // prints "00".
                            sm.kY(string.Format("{0:00}", kb.u() - 1));
                            break;
                        case 'u':
                            // Week numbers for %u, %v and %x come from the current culture's
                            // calendar with weeks starting on Monday under FirstFullWeek. Under
                            // that rule, days before the year's first full Monday-started week
                            // count as the previous year's last week, for example 52 or 53. %u
                            // subtracts one from that number.
                            sm.kY(string.Format("{0:00}", System.Globalization.DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(kb.RM(), System.Globalization.CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday) - 1));
                            break;
                        case 'V':
                            sm.kY(string.Format("{0:00}", kb.u()));
                            break;
                        case 'v':
                            sm.kY(string.Format("{0:00}", System.Globalization.DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(kb.RM(), System.Globalization.CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday)));
                            break;
                        case 'W':
                            sm.kY(kb.Ve("dddd"));
                            break;
                        case 'w':
                            sm.kY(kb.p());
                            break;
                        case 'X':
                            // %X uses u() and %x uses the calendar week, both padded to four
                            // digits, so 7 becomes "0007".
                            sm.kY(string.Format("{0:0000}", kb.u()));
                            break;
                        case 'x':
                            sm.kY(string.Format("{0:0000}", System.Globalization.DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(kb.RM(), System.Globalization.CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday)));
                            break;
                        case 'Y':
                            sm.kY(kb.Ve("yyyy"));
                            break;
                        case 'y':
                            sm.kY(kb.Ve("yy"));
                            break;
                        case 'Z':
                            sm.kY(cc);
                            break;
                        case '[':
                            sm.kY(cc);
                            break;
                        case '\\':
                            sm.kY(cc);
                            break;
                        case ']':
                            sm.kY(cc);
                            break;
                        case '^':
                            sm.kY(cc);
                            break;
                        case '_':
                            sm.kY(cc);
                            break;
                        case '`':
                            sm.kY(cc);
                            break;
                        case 'g':
                            sm.kY(cc);
                            break;
                        case 'n':
                            sm.kY(cc);
                            break;
                        case 'o':
                            sm.kY(cc);
                            break;
                        // A doubled percent sign produces a single literal '%'.
                        case '%':
                            sm.kY("%");
                            break;
                        case 'q':
                            sm.kY(cc);
                            break;
                        case 't':
                            sm.kY(cc);
                            break;
                        default:
                            sm.kY(cc);
                            break;
                    }
                }
                else if (cc == '%')
                {
                    isDir = true;
                }
                else
                {
                    // Characters outside directives are copied unchanged, so literal separators
                    // such as '-' or ':' pass straight through.
                    sm.kY(cc);
                }
            }
            // The accumulated buffer becomes the result; an empty format string yields an empty
            // string.
            return sm.ToString();
        }
    }
    class DayFunction : NumericConversion
    {
        public DayFunction() : base("DAY", 11, 1, 1)
        {
        }

        public override object Evaluate(object[] pc)
        {
            E(pc);
            if (y(pc[0]))
                return null;
            // The result is A() of the converted date, the same call that %e uses in DATE_FORMAT.
            DateTimeValue ht = G.Q(pc[0], new DateTimeValue());
            return ht.A();
        }
    }
    class DayOfWeekFunction : NumericConversion
    {
        public DayOfWeekFunction() : base("DAYOFWEEK", 11, 1, 1)
        {
        }

        public override object Evaluate(object[] pc)
        {
            E(pc);
            if (y(pc[0]))
                return null;
            DateTimeValue ht = G.Q(pc[0], new DateTimeValue());
            // Adds one to p(), which %w in DATE_FORMAT prints unadjusted, so a p() of 0 returns 1.
            return ht.p() + 1;
        }
    }
    class DayOfYearFunction : NumericConversion
    {
        public DayOfYearFunction() : base("DAYOFYEAR", 11, 1, 1)
        {
        }

        public override object Evaluate(object[] pc)
        {
            E(pc);
            if (y(pc[0]))
                return null;
            DateTimeValue ht = G.Q(pc[0], new DateTimeValue());
            // Returns c() unpadded; %j in DATE_FORMAT shows the same value padded to three digits.
            return ht.c();
        }
    }
}
