/*
 * Parses a template string into a list of literal text and FormatterNode objects, then produces
 * text from that list against a RequestContext. Parse is a character state machine driven by the
 * fields state, returnState, bracketDepth, parenDepth and buffer. It can be fed in several chunks,
 * and the constructor closes parsing with Finish unless partial is set. Item names, attribute
 * names and evaluator parameters are each parsed again as nested FormatString instances, so they
 * may hold formatters of their own. Evaluate, Render, LeadingText and Validate only read the parts
 * list that the parser built.
 */
using System;

namespace App.Messaging {
    /// <summary>
    /// Accepted forms are text with [attr], [item.attr], [attr|fmt|fmt(a,'b')] or [name(args)|fmt].
    /// In plain text a backslash escapes [, ] and itself, and gives newline, carriage return and
    /// tab for n, r and t.
    /// </summary>
    internal sealed class FormatString {
        /// <summary>
        /// Parser states. The switch in Parse tests most of them by their literal values, so these
        /// constants and the numbers there must stay in step.
        /// </summary>
        private const int StateAttribute = 3;
        private const int StateQuoteEnd = 4;
        private const int StateEscape = 2;
        private const int StateFormatter = 7;
        private const int StateItem = 8;
        private const int StateParams = 5;
        private const int StateDoubleQuote = 9;
        private const int StateSingleQuote = 6;
        private const int StateText = 1;
        private const int StateQuotedEscape = 10;
        /// <summary>
        /// Set when a '[' opens a formatter in text. While false, plainText holds the whole string
        /// and Evaluate and LeadingText return it without reading parts.
        /// </summary>
        private bool hasFormatters;
        /// <summary>
        /// All text passed to Parse so far, whatever the chunking; it is used in error messages and
        /// returned by ToString.
        /// </summary>
        private string source = "";
        /// <summary>
        /// Ordered mix of string literals and FormatterNode objects, in the order they appear in
        /// the template.
        /// </summary>
        private ObjectList3 parts = new ObjectList3();
        /// <summary>
        /// Count of unmatched '[' inside an item or attribute name. For [[x]] the inner pair raises
        /// and lowers it, so the name template becomes [x] and only the last ']' closes the node.
        /// </summary>
        private int bracketDepth;
        /// <summary>
        /// Count of unmatched '(' inside a parameter list, so the commas and ')' of a nested call
        /// such as f(g(1,2)) stay in the parameter text.
        /// </summary>
        private int parenDepth;
        /// <summary>
        /// Parameters gathered for the evaluator being read. A fresh list is started after each
        /// evaluator is built from it, so one evaluator's parameters never reach the next.
        /// </summary>
        private ObjectList3 parameters = new ObjectList3();
        /// <summary>
        /// Captured at '(' and used when ')' closes the list. It is set to FUNC for a call written
        /// directly after the name.
        /// </summary>
        private string evaluatorName = "";
        /// <summary>
        /// Parsing starts in StateText. returnState records where an escape goes back to: text, or
        /// one of the quote states.
        /// </summary>
        private int state = 1;
        private int returnState = 1;
        /// <summary>
        /// Collects the characters of the token being read. It is reset at every state change that
        /// consumes a token and released by Finish.
        /// </summary>
        private TextBuilder buffer;
        /// <summary>
        /// Whole text with escapes applied, set by Finish only when no formatter was found.
        /// </summary>
        private string plainText = "";
        /// <summary>
        /// Formatter being built between '[' and its closing ']'. A new one is created after each
        /// node is appended.
        /// </summary>
        private FormatterNode node;
        private ElementNode element;
        public FormatString(string text, ElementNode element) : this(text, element, false) {}
        /// <summary>
        /// With partial true, the parse is left open: state and buffer carry over to later Parse
        /// calls, and the end-of-input checks in Finish are not run here.
        /// </summary>
        public FormatString(string text, ElementNode element, bool partial) {
            parts = new ObjectList3();
            hasFormatters = false;
            this.element = element;
            plainText = "";
            buffer = new TextBuilder(text.Length + 32);
            Parse(text);
            if (!partial) {
                Finish();
            }
        }
        /// <summary>
        /// Consumes one chunk, continuing from the state left by the previous one, so a token may
        /// span chunks. Each character either changes state in the switch and skips the rest of the
        /// loop body, or falls through to the bottom, where it is appended to buffer. A character
        /// with no role in the current state, such as ']' in plain text or '|' inside parameters,
        /// is therefore kept literally.
        /// </summary>
        public void Parse(string text) {
            source += text;
            // An empty chunk changes nothing except being added to source.
            if (text.Length == 0) {
                return;
            }
            
            for (int i = 0; i < text.Length; i++) {
                char ch = text[i];
                switch (ch) {
                    case '[':
                        // The pending literal is stored first so that parts keeps text and
                        // formatters in template order. An empty literal adds no part.
                        if (state == 1) {
                            hasFormatters = true;
                            
                            if (buffer.Length > 0) {
                                parts.Append(buffer.ToString());
                            }
                            node = new FormatterNode();
                            buffer.SetLength(0);
                            state = 8;
                            continue;
                        } else if (state == 2 && returnState == 1) {
                            buffer.Append('[');
                            state = returnState;
                            continue;
                        } else if (state == 3 || state == 8) {
                            buffer.Append('[');
                            bracketDepth++;
                            continue;
                        } else if (state == 7) {
                            throw new ScriptException("mirorel:format", "Malformed formatter, formatter name must be specified. Evaluating " + source, element);
                        }
                        break;
                    case ']':
                        // Closes the node after its evaluator list. A last evaluator written
                        // without parentheses is added here. After ')' the buffer is empty, so
                        // nothing extra is added.
                        if (state == 7) {
                            string formatterName = buffer.ToString().Trim();
                            if (formatterName.Length > 0) {
                                node.evaluators.Append(new ValueFormatter(formatterName, parameters, text, element));
                            }
                            parts.Append(node);
                            node = new FormatterNode();
                            parameters = new ObjectList3();
                            buffer.SetLength(0);
                            state = 1;
                            continue;
                        } else if (state == 3 || state == 8) {
                            if (bracketDepth == 0) {
                                // An empty name throws, as in [] or [user.].
                                if (buffer.Length == 0) {
                                    throw new ScriptException("mirorel:format", "Invalid formatter, attribute name must be specified.", element);
                                }
                                node.nameTemplate = new FormatString(buffer.ToString().Trim(), element, false);
                                node.evaluators.Append(new ValueFormatter(element, text));
                                parts.Append(node);
                                node = new FormatterNode();
                                buffer.SetLength(0);
                                state = 1;
                            } else {
                                bracketDepth--;
                                buffer.Append(']');
                            }
                            continue;
                        } else if (state == 2 && returnState == 1) {
                            buffer.Append(']');
                            state = returnState;
                            continue;
                        }
                        break;
                    case '\\':
                        // A backslash starts an escape only in text and inside quoted parameters.
                        // Elsewhere it falls through and is kept as an ordinary character.
                        if (state == 1) {
                            returnState = state;
                            state = 2;
                            continue;
                        } else if (state == StateSingleQuote || state == 9) {
                            returnState = state;
                            state = StateQuotedEscape;
                            continue;
                        } else if (state == 2) {
                            state = returnState;
                            buffer.Append('\\');
                            continue;
                        }
                        break;
                    case '|':
                        // At depth 0, '|' ends the name the same way ']' does and adds the default
                        // evaluator, but then moves on to read evaluator names. Inside a nested
                        // [..] the '|' is kept in the name.
                        if (state == 3 || state == StateItem) {
                            if (bracketDepth == 0) {
                                if (buffer.Length == 0) {
                                    throw new ScriptException("mirorel:format", "Invalid formatter, attribute name must be specified.", element);
                                }
                                string attrName = buffer.ToString().Trim();
                                node.nameTemplate = new FormatString(attrName, element, false);
                                node.evaluators.Append(new ValueFormatter(element, text));
                                buffer.SetLength(0);
                                state = StateFormatter;
                                continue;
                            }
                        } else if (state == StateFormatter) {
                            string evaluatorText = buffer.ToString().Trim();
                            if (evaluatorText.Length > 0) {
                                node.evaluators.Append(new ValueFormatter(evaluatorText, parameters, text, element));
                            }
                            parameters = new ObjectList3();
                            buffer.SetLength(0);
                            state = 7;
                            continue;
                        }
                        break;
                    case '(':
                        // '(' after an evaluator name starts its parameter list. The name is held
                        // in evaluatorName until ')'.
                        if (state == 7) {
                            evaluatorName = buffer.ToString().Trim();
                            buffer.SetLength(0);
                            state = StateParams;
                            continue;
                        } else if (state == 3 || state == StateItem) {
                            if (bracketDepth == 0) {
                                if (buffer.Length == 0) {
                                    throw new ScriptException("mirorel:format", "Invalid formatter, class and function name must be specified.", element);
                                }
                                string functionName = buffer.ToString().Trim();
                                node.mode = 1;
                                node.nameTemplate = new FormatString(functionName, element, false);
                                buffer.SetLength(0);
                                evaluatorName = "FUNC";
                                state = StateParams;
                                continue;
                            }
                        } else if (state == StateParams) {
                            buffer.Append('(');
                            parenDepth++;
                            continue;
                        }
                        break;
                    case '.':
                        // Only the first '.' at depth 0 splits item from attribute. In the
                        // attribute state later dots stay in the name, so [a.b.c] gives item a and
                        // name b.c.
                        if (state == 8 && bracketDepth == 0) {
                            if (buffer.Length == 0) {
                                throw new ScriptException("mirorel:format", "Invalid formatter, the item name is empty.", element);
                            }
                            if (node.itemTemplate != null) {
                                throw new ScriptException("mirorel:format", "Invalid formatter", element);
                            }
                            node.itemTemplate = new FormatString(buffer.ToString().Trim(), element, false);
                            buffer.SetLength(0);
                            state = StateAttribute;
                            continue;
                        }
                        break;
                    case ',':
                        // At depth 0 a comma ends an unquoted parameter, which is trimmed and
                        // parsed as its own template. An empty parameter still counts, so f(,x)
                        // has two parameters.
                        if (state == StateParams) {
                            if (parenDepth == 0) {
                                parameters.Append(new FormatString(buffer.ToString().Trim(), element, false));
                                buffer.SetLength(0);
                                state = StateParams;
                            } else {
                                buffer.Append(',');
                            }
                            continue;
                        } else if (state == StateQuoteEnd) {
                            if (buffer.ToString().Trim().Length > 0) {
                                throw new ScriptException("mirorel:format", "Parameter to an evaluator if quoted, should not have any other characters following it. Evaluating " + source, element);
                            }
                            buffer.SetLength(0);
                            state = StateParams;
                            continue;
                        }
                        break;
                    case ')':
                        // At depth 0, ')' closes the list and appends the evaluator, then the
                        // parser returns to reading evaluator names. A trailing empty parameter is
                        // dropped, so f() has none and f(a,) has one.
                        if (state == StateParams) {
                            if (parenDepth == 0) {
                                string lastParam = buffer.ToString().Trim();
                                if (lastParam.Trim().Length > 0) {
                                    parameters.Append(new FormatString(lastParam, element, false));
                                }
                                node.evaluators.Append(new ValueFormatter(evaluatorName, parameters, text, element));
                                evaluatorName = "";
                                parameters = new ObjectList3();
                                buffer.SetLength(0);
                                state = StateFormatter;
                            } else {
                                parenDepth--;
                                buffer.Append(')');
                            }
                            continue;
                        } else if (state == StateQuoteEnd) {
                            node.evaluators.Append(new ValueFormatter(evaluatorName, parameters, text, element));
                            evaluatorName = "";
                            parameters = new ObjectList3();
                            if (buffer.ToString().Trim().Length > 0) {
                                throw new ScriptException("mirorel:format", "Parameter to an evaluator if quoted, should not have any other characters following it. Evaluating " + source, element);
                            }
                            buffer.SetLength(0);
                            state = StateFormatter;
                            continue;
                        }
                        break;
                    case '\'':
                        // An opening quote at depth 0 discards any unquoted text already buffered
                        // for this parameter, so f(x'a') passes only a.
                        if (state == StateParams) {
                            if (parenDepth == 0) {
                                buffer.SetLength(0);
                                state = StateSingleQuote;
                            } else {
                                buffer.Append('\'');
                            }
                            continue;
                        } else if (state == StateQuotedEscape) {
                            buffer.Append('\'');
                            state = returnState;
                            continue;
                        } else if (state == StateSingleQuote) {
                            parameters.Append(new FormatString(buffer.ToString(), element, false));
                            buffer.SetLength(0);
                            state = StateQuoteEnd;
                            continue;
                        }
                        break;
                    case '"':
                        if (state == StateParams) {
                            if (parenDepth == 0) {
                                buffer.SetLength(0);
                                state = 9;
                            } else {
                                buffer.Append('"');
                            }
                            continue;
                        } else if (state == StateQuotedEscape) {
                            buffer.Append('"');
                            state = returnState;
                            continue;
                        } else if (state == 9) {
                            parameters.Append(new FormatString(buffer.ToString(), element, false));
                            buffer.SetLength(0);
                            state = StateQuoteEnd;
                            continue;
                        }
                        break;
                    // These three letters are only special right after a backslash in text.
                    case 'n':
                        if (state == 2) {
                            buffer.Append('\n');
                            state = returnState;
                            continue;
                        }
                        break;
                    case 'r':
                        if (state == 2) {
                            buffer.Append('\r');
                            state = returnState;
                            continue;
                        }
                        break;
                    case 't':
                        if (state == 2) {
                            buffer.Append('\t');
                            state = returnState;
                            continue;
                        }
                        break;
                }
                // Any other character after a backslash keeps both characters, so \x stays as the
                // two characters \x. In quoted parameters this leaves escapes for the nested parse
                // to handle.
                if (state == 2 || state == StateQuotedEscape) {
                    buffer.Append("\\" + ch);
                    state = returnState;
                } else {
                    buffer.Append(ch);
                }
            }
        }
        /// <summary>
        /// Concatenates from the first formatter onward: literal text before it is left out, and a
        /// template without formatters renders as empty. For example, Hi [name]! with name Bob
        /// gives Bob!.
        /// </summary>
        public string Render(RequestContext context) {
            if (!hasFormatters) {
                return "";
            }
            string result = "";
            bool started = false;
            
            
            for (int o = 0; o < parts.Size(); o++) {
                object part = parts.Get(o);
                if (part is string) {
                    if (started) {
                        result = string.Concat(result, part);
                    }
                    
                } else {
                    result += ((FormatterNode)part).Resolve(context, element);
                    started = true;
                }
                
            }
            return result;
        }
        /// <summary>
        /// Returns the literal text before the first formatter, or the whole text when there is
        /// none. It needs no context, which is why FormatterNode.Validate uses it for names it does
        /// not evaluate.
        /// </summary>
        public string LeadingText() {
            if (!hasFormatters) {
                return plainText;
            }
            string result = "";
            for (int i = 0; i < parts.Size(); i++) {
                object part = parts.Get(i);
                if (!(part is string)) {
                    break;
                }
                result = string.Concat(result, part);
            }
            return result;
        }
        /// <summary>
        /// A context is needed only once formatters exist; a formatter-free template returns
        /// plainText even with a null context. When the template is a single formatter, its value
        /// is returned as is and may be null. With other parts present, a null value is skipped.
        /// </summary>
        public string Evaluate(RequestContext context) {
            string result = "";
            if (context == null && hasFormatters) {
                throw new ScriptException("mirorel:format", "Strings with formatters can only be evaluated at runtime.", element);
            }
            if (!hasFormatters) {
                return plainText;
            }
            for (int l = 0; l < parts.Size(); l++) {
                object part = parts.Get(l);
                if (part is string) {
                    result = string.Concat(result, part);
                } else {
                    string value = ((FormatterNode)part).Resolve(context, element);
                    if (parts.Size() == 1) {
                        result = value;
                    } else if (value != null) {
                        result += value;
                    }
                }
                
            }
            return result;
        }
        /// <summary>
        /// Checks each FormatterNode in order. A formatter-free template needs no context and
        /// passes at once.
        /// </summary>
        public void Validate(RequestContext context) {
            if (context == null && hasFormatters) {
                throw new ScriptException("mirorel:format", "Strings with formatters can only be validated at runtime.", element);
            }
            if (!hasFormatters) {
                return;
            }
            
            for (int i = 0; i < parts.Size(); i++) {
                object part = parts.Get(i);
                if (part is FormatterNode) {
                    ((FormatterNode)part).Validate(context);
                }
            }
        }
        /// <summary>
        /// A backslash left at the very end is kept literally. Any state other than text means an
        /// unclosed '[', '(' or quote, and throws. The buffer is released afterwards, so Parse must
        /// not be called after this.
        /// </summary>
        private void Finish() {
            if (state == 2) {
                buffer.Append('\\');
                state = returnState;
            }
            if (state != 1) {
                throw new ScriptException("mirorel:format", "Malformed formatter. Evaluating " + source, element);
            }
            
            if (!hasFormatters) {
                plainText = buffer.ToString();
            }
            if (buffer.Length > 0) {
                parts.Append(buffer.ToString());
            }
            buffer = null;
        }
        public bool HasFormatters() {
            return hasFormatters;
        }
        public override string ToString() {
            return source;
        }
    }
}
