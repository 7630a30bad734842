/*
 * Turns a parenthesised filter expression, held as bytes, into an Asn1Writer structure, with one
 * parser object per parenthesised group. GetFilter parses on first use and caches the result.
 * parseNestedFilter handles '&', '|' and '!' by asking searchNextSubExpr for each following group
 * and parsing each through a child parser; any other group goes to parseSimpleFilter.
 * parseSimpleFilter reads the attribute up to '=', chooses the filter kind from the operator and
 * from wildcards in the value, and decodes backslash escapes. Every failure reaching GetFilter
 * comes out as a CodedException with LDAP_FILTER_ERROR.
 */
namespace App.Messaging {
    /// <summary>
    /// Parses filter strings into the BER/ASN.1 form expected by the servers.
    /// The '&amp;', '|' and '!' combining filters are specified in prefix style (like an s-expression).
    /// This class is not thread safe.
    /// </summary>
    internal sealed class LdapFilterParser {
        /// <summary>
        /// The whole filter text, shared by this parser and all its child parsers; each child gets
        /// only its own start offset.
        /// </summary>
        private byte[] _expression;
        /// <summary>
        /// Read position; it starts at this parser's '(' and only moves forward.
        /// </summary>
        private int _current;
        /// <summary>
        /// Null until the first GetFilter call has parsed the filter.
        /// </summary>
        private Asn1Writer _rootFilter;

        internal LdapFilterParser(byte[] expr, int start)
        {
            _expression = expr;
            _current = start;
        }

        /// <summary>
        /// Parses the filter on first use and returns its encoded form.
        /// </summary>
        internal Asn1Writer GetFilter() {
            if (_rootFilter == null) {
                parseNestedFilter();
            }

            return _rootFilter;
        } // parseFilter

        // Search for the next subexpression. The expression must be contained in parenthesis. Nested parentheses
        // are handled. A '\' escapes the next character (including parentheses); the '\' is NOT removed.

        private const byte AND_CH = 38; // '&'
        private const byte OR_CH = 124; // '|'
        private const byte NOT_CH = 33; // '!'
        private const byte ASTERISK_CH = 42; // '*'
        private const byte TILDE_CH = 126; // '~'
        private const byte EQUAL_CH = 61; // '='
        private const byte GREATER_CH = 62; // '>'
        private const byte LESS_CH = 60; // '<'
        private const byte LPAREN_CH = 40; // '('
        private const byte RPAREN_CH = 41; // ')'
        private const byte ESCAPE_CH = 92; // '\\'
        private const byte COLON_CH = 58; // ':'

        private const int AND_FILTER = 160;
        private const int OR_FILTER = 161;
        private const int NOT_FILTER = 162;
        private const int EQUALITY_FILTER = 163;
        private const int SUBSTRING_FILTER = 164;
        private const int GREATER_OR_EQUAL_FILTER = 165;
        private const int LESS_OR_EQUAL_FILTER = 166;
        private const int PRESENT_FILTER = 135;
        private const int APPROX_FILTER = 168;
        private const int EXTENSIBLE_FILTER = 169;
        private const int SUBSTRING_INITIAL = 128;
        private const int SUBSTRING_ANY = 129;
        private const int SUBSTRING_FINAL = 130;

        private const int LDAP_FILTER_ERROR = 335;

        /// <summary>
        /// Skips blanks (space and bytes 9 to 13), then returns a parser for the next parenthesised
        /// group, or null when the next byte is not '(', as at the enclosing group's ')'. _current
        /// is left just past the group's closing ')'. For '(a=1)(b=2))' from index 0, the first
        /// call returns a parser at 0 and moves to 5, the second returns one at 5 and moves to 10,
        /// and the third sees ')' and returns null.
        /// </summary>
        private LdapFilterParser searchNextSubExpr() {
            // Skip whitespaces.
            while (_expression[_current] == ' ' || (_expression[_current] >= '\t' && _expression[_current] <= '\r')) {
                _current++;
            }

            // Extract sub expression.
            int nestedParenCnt = 0; // Count the parentheses.
            int start = _current;
            if (_expression[_current] != LPAREN_CH) {
                return null;
            }

            while (_current < _expression.Length) {
                byte c = _expression[_current++];
                switch (c) {
                    case LPAREN_CH: {
                        nestedParenCnt++;
                        break;
                    }
                    case RPAREN_CH: {
                        nestedParenCnt--;
                        break;
                    }
                    case ESCAPE_CH: {
                        // Skipping the escaped byte keeps an escaped parenthesis from changing the
                        // count.
                        _current++;
                        break;
                    }
                }
                // The first byte read is always '(', so the count is at least 1 after it, and zero
                // marks the matching ')'.
                if (nestedParenCnt == 0) // Found parentheses pair that ends the subexpression.
                {
                    return new LdapFilterParser(_expression, start);
                }
            }

            // Reached when the text ends before the parentheses balance.
            throw new CodedException(LDAP_FILTER_ERROR, "Error in filter.");
        } // searchNextSubExpr

        /// <summary>
        /// Parses the filter at the current position. A combining filter gets each of its
        /// bounded subexpressions parsed in turn; any other filter is parsed as a simple filter.
        /// </summary>
        private void parseNestedFilter() {
            /* filter = LPAREN filtercomp RPAREN */

            try {
                // Consumes this group's '('; the closing ')' of a combining filter is never
                // consumed, since searchNextSubExpr stops in front of it.
                if (_expression[(_current++)] != LPAREN_CH) {
                    throw new CodedException(LDAP_FILTER_ERROR, "Error in filter.");
                }

                _rootFilter = new Asn1Writer();

                // In practice, a simple filter is the most common occurrence, so
                // a filter that does not begin with '|', '&', or '!' is parsed
                // directly as a simple filter. Otherwise the nested filters are
                // extracted and parsed recursively.
                switch (_expression[_current]) {
                    case AND_CH: // Logical AND
                        _current++;

                        // Each child parses its own group when GetFilter is called, and the
                        // results go to oa in order; for '(&(a=1)(b=2))' two children are parsed
                        // before aF is called with AND_FILTER.
                        for (var bs = searchNextSubExpr(); bs != null; bs = searchNextSubExpr()) {
                            _rootFilter.oa(bs.GetFilter());
                        }
                        _rootFilter.aF(AND_FILTER);
                        break;

                    case OR_CH: // Logical OR
                        _current++;

                        for (var bs = searchNextSubExpr(); bs != null; bs = searchNextSubExpr()) {
                            _rootFilter.oa(bs.GetFilter());
                        }

                        _rootFilter.aF(OR_FILTER);
                        break;

                    case NOT_CH: // Negation
                        _current++;

                        // Uses the same loop as '&' and '|', so every group that follows is taken.
                        for (var bs = searchNextSubExpr(); bs != null; bs = searchNextSubExpr()) {
                            _rootFilter.oa(bs.GetFilter());
                        }
                        _rootFilter.aF(NOT_FILTER);
                        break;

                    default: // Simple filter
                        // No operator byte is consumed here, so parseSimpleFilter starts at the
                        // first attribute byte.
                        _rootFilter.oa(parseSimpleFilter());
                        break;
                }
            } catch (System.Exception e) {
                // Any failure, including a CodedException from a child parser, is rethrown as
                // LDAP_FILTER_ERROR, each level building its message from
                // CodedException.GetMessage of the inner one.
                string errorMsg = "Error in filter: " + CodedException.GetMessage(e);
                throw new CodedException(LDAP_FILTER_ERROR, errorMsg);
            }
        } // parseNestedFilter

        /// <summary>
        /// Splits the text before ':=' into attribute and matching-rule parts and writes the rule,
        /// the attribute, the value and the dn flag through TruncateToElement and B before aF with
        /// EXTENSIBLE_FILTER; an empty rule or attribute is left out. 'cn:dn:rule' gives attribute
        /// cn, rule 'rule' and flag true, 'cn:rule' gives cn and rule with flag false, and 'cn'
        /// gives only the attribute.
        /// </summary>
        private void appendExtensibleFilter(Asn1Writer exFilter, string filterAttr, string filterValue) {
            //Application 9
            int cStart = filterAttr.IndexOf(":dn");
            string ruleValue = "", attrDescValue = "";

            bool dnAttr = cStart >= 0;
            if (dnAttr) {
                // CN:dn
                attrDescValue = StringUtil2.Substring(filterAttr, 0, cStart);
                // Skips the four bytes of ':dn:' to reach the rule.
                ruleValue = StringUtil2.Substring(filterAttr, cStart + 4);
            } else {
                // CN:dn:
                cStart = filterAttr.IndexOf(":");
                if (cStart > -1) {
                    attrDescValue = StringUtil2.Substring(filterAttr, 0, cStart);
                    ruleValue = StringUtil2.Substring(filterAttr, cStart + 1);
                } else {
                    attrDescValue = filterAttr;
                }
            }
            if (ruleValue.Length > 0) {
                // The rule, the attribute and the value are each written under their own tag, in
                // that order.
                exFilter.TruncateToElement(StringUtil2.GetLatin1Bytes(ruleValue), 129);
            }
            if (attrDescValue.Length > 0) {
                exFilter.TruncateToElement(StringUtil2.GetLatin1Bytes(attrDescValue), 130);
            }
            exFilter.TruncateToElement(StringUtil2.GetLatin1Bytes(filterValue), 131);
            exFilter.B(dnAttr, 132);
            exFilter.aF(EXTENSIBLE_FILTER);
        }


        // parses the filter string into the encoded form expected by the server
        private Asn1Writer parseSimpleFilter() {
            // start is the first attribute byte, just after '('.
            int start = _current;
            int exFilterType = 0;

            Asn1Writer filterToRet = new Asn1Writer(); // Simple filter.
            Asn1Writer substrings = null;

            try {
                // Search for the '=' terminator.
                // Done here, since it might be corrupting to parse the string first
                // i.e. filter may contain a character reserved for another filter type
                while (_expression[_current] != EQUAL_CH) {
                    _current++;
                }

                // The byte before '=' chooses the kind: '~=', '>=' and '<=' give approximate,
                // greater-or-equal and less-or-equal, ':=' an extensible match, and anything else
                // leaves the type 0 until the value is read.
                var b = _expression[_current - 1];

                switch (b) {
                    case TILDE_CH: exFilterType = APPROX_FILTER; break;
                    case GREATER_CH: exFilterType = GREATER_OR_EQUAL_FILTER; break;
                    case LESS_CH: exFilterType = LESS_OR_EQUAL_FILTER; break;
                    case COLON_CH: {
                        // Extensible match
                        var filterAttr = StringUtil2.ToLatin1String(_expression, start, ((_current - 1) - start));
                        // The value is the raw text after '=' up to the first ')', so backslash
                        // escapes are not decoded for extensible matches.
                        var filterValue = StringUtil2.ToLatin1String(_expression, _current + 1, (_expression.Length - (_current + 1)));
                        if (filterValue.IndexOf(")") > 0) {
                            filterValue = StringUtil2.Substring(filterValue, 0, filterValue.IndexOf(")"));
                        }
                        appendExtensibleFilter(filterToRet, filterAttr, filterValue);
                        var extensible = new Asn1Writer();
                        extensible.oa(filterToRet);
                        return extensible;
                    }
                }

                // For the two-byte operators the operator byte is dropped from the attribute: in
                // '(cn>=5)' start is 1 and '=' is at 4, so tmpEnd is 3 and the attribute is 'cn'.
                int tmpEnd = exFilterType == 0 ? _current : _current - 1;

                // Convert the lhs into a byte string. 
                var filterItem = new byte[tmpEnd - start];
                ArrayUtil.Copy(_expression, start, filterItem, 0, (tmpEnd - start));
                filterToRet.ax(filterItem);

                // Moves past '=' to the first value byte.
                _current++;

                var value = new MemoryOutputStream();

                // exFilterType moves from 0 or an operator type to PRESENT_FILTER or
                // SUBSTRING_FILTER as '*' and other bytes arrive, while value collects the bytes
                // since the last '*'. For '(cn=ab*cd*ef)' the first '*' stores ab as the initial
                // piece, the second stores cd as an any piece and ')' stores ef as the final
                // piece.
                while (true) {
                    byte c = _expression[(_current++)];
                    if (c == ASTERISK_CH) {
                        switch (exFilterType) {
                            // A leading '*' counts as a presence test until a later byte turns it
                            // into a substring match.
                            case 0: exFilterType = PRESENT_FILTER; break;
                            case PRESENT_FILTER: exFilterType = SUBSTRING_FILTER; break;
                            case EQUALITY_FILTER: exFilterType = SUBSTRING_FILTER; substrings = new Asn1Writer(); substrings.TruncateToElement(value.ToArray(), SUBSTRING_INITIAL); break;
                            case SUBSTRING_FILTER: {
                                var b_2 = value.ToArray();
                                if (b_2.Length != 0) {
                                    substrings.TruncateToElement(b_2, SUBSTRING_ANY);
                                }
                                break;
                            }
                            // A '*' after '~=', '>=' or '<=' is an error.
                            default: {
                                throw new CodedException(LDAP_FILTER_ERROR, "Error in filter.");
                            }
                        }
                        value = new MemoryOutputStream();
                        continue;
                    } else if (c == RPAREN_CH) {
                        switch (exFilterType) {
                            case PRESENT_FILTER: {
                                // A presence filter keeps only the attribute, so the writer that
                                // already holds it is replaced.
                                filterToRet = new Asn1Writer(); // Present filter
                                filterToRet.TruncateToElement(filterItem, exFilterType);
                                return filterToRet;
                            }
                            case SUBSTRING_FILTER: {
                                var b_2 = value.ToArray();
                                if (b_2.Length != 0) {
                                    substrings.TruncateToElement(b_2, SUBSTRING_FINAL);
                                }
                                substrings.Sk();
                                filterToRet.oa(substrings);
                                break;
                            }
                            case EQUALITY_FILTER:
                            case GREATER_OR_EQUAL_FILTER:
                            case LESS_OR_EQUAL_FILTER:
                            case APPROX_FILTER: {
                                filterToRet.ax(value.ToArray());
                                break;
                            }
                        } // switch

                        filterToRet.aF(exFilterType);
                        return filterToRet;
                    }

                    // An ordinary byte turns type 0 into equality and a leading '*' into a
                    // substring match with no initial piece, as in '(cn=*x)'.
                    switch (exFilterType) {
                        case 0: exFilterType = EQUALITY_FILTER; break;
                        case PRESENT_FILTER: exFilterType = SUBSTRING_FILTER; substrings = new Asn1Writer(); break;
                    }

                    // The type change above has already happened, so an escaped byte always counts
                    // as value text; '\*' puts a literal '*' into the value instead of acting as a
                    // wildcard.
                    if (c == ESCAPE_CH) {
                        // Escape
                        if ((_expression[_current] >= 48 && _expression[_current] <= 57) || (_expression[_current] >= 65 && _expression[_current] <= 70) || (_expression[_current] >= 97 && _expression[_current] <= 102)) {
                            // Only the byte right after '\' is tested for a hex digit (0-9, A-F,
                            // a-f); when it is one, ParseHexChar reads from there and two bytes
                            // are consumed.
                            c = Base64Codec.ParseHexChar(_expression, _current);
                            _current += 2;
                        } else {
                            c = _expression[(_current++)];
                        }
                    }

                    value.WriteLowByte(c);
                }
            } catch (System.Exception e) {
                // Reading past the end of the text also lands here and is reported as
                // LDAP_FILTER_ERROR.
                string errorMsg = "Error in filter: " + CodedException.GetMessage(e);
                throw new CodedException(LDAP_FILTER_ERROR, errorMsg);
            }
        } // parseSimpleFilter
    }
}
