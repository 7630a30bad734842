/*
 * Copies settings from an IDataConnection onto a MIRORELItem as attributes, with every attribute
 * name and property name looked up through Resources.GetResourceString rather than written inline.
 * The one static method works top to bottom in a fixed order. It first sets the kind and delimiter
 * attributes and, for EvdeFenConnection only, a pool key. It then runs a long chain of guarded
 * copies, each writing one connection property under a different attribute key only when that
 * property is non-empty. It ends with an environment variable, prefixed property names, a
 * multi-line property split into name/value pairs, and a delimited list of provider names.
 */
namespace MelmeTro.core
{
    using EvdeFen.Sql;
    using DataAccess;
    using MelmeTro.core.j2cs;
    using System;

    public partial class ADOUtil
    {
        /// <summary>
        /// Will get the common properties from the connection string and assign 
        /// the value to the appropriate AttributeOption on inputItem.
        /// </summary>
        /// <param name="inputItem"> The input item on which to assign the properties. </param>
        /// <param name="connectionItem"> The connection whose properties are read. </param>
        public static void GetCommonConnectionStringProperties(MIRORELItem inputItem, EvdeFen.Sql.IDataConnection connectionItem)
        {
            // Always written first, and the value is a resource string rather than anything read
            // from the connection, so every item passed through here gets this attribute whatever
            // the connection holds.
            inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_CONNECTION_KIND"), Resources.GetResourceString("SQLService.CONNECTION_KIND_ADO"));

            // Unlike almost every later copy, this one has no emptiness guard: whatever
            // GetConnectionProperty returns for this key is passed straight to SetAttr, including
            // an empty or null result.
            inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_ACTION_DELIMITER"), connectionItem.GetConnectionProperty(Resources.GetResourceString("Service.CATEGORY_ID")));

            // A type test on the concrete class, so other IDataConnection implementations skip the
            // pool key and leave that attribute unset on the item.
            if (connectionItem is EvdeFenConnection)
            {
                // The cast cannot fail here because the is check above has already matched the
                // type.
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_CONNECTION_POOL_KEY"), ((EvdeFenConnection)connectionItem).GetUniquePoolKey());
            }

            // GetDbOption is called twice, once for the null test and once for the value. The
            // (int) cast unboxes, so a stored value of any other boxed type throws
            // InvalidCastException. A stored 30, for example, becomes the attribute text "30".
            if (connectionItem.GetDbOption(DbOptions.HttpInBufferSize) != null)
            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_CONNECTION_TIMEOUT"), ((int)connectionItem.GetDbOption(DbOptions.HttpInBufferSize)).ToString());
            }

            // This guard differs from the rest: it reads the item's existing attribute under the
            // REQ_USERNAME key. A value already present on the item suppresses the copy, even when
            // the connection has one. The copy also needs the connection's REQ_USERNAME property
            // to be non-empty.
            if (Utilities.IsNullOrEmpty(inputItem.GetAttr(Resources.GetResourceString("SQLService.REQ_USERNAME"))) && !Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.REQ_USERNAME"))))

            {
                // The write goes under a different key from the one tested on the item above, so
                // repeated calls keep passing the first half of the guard unless something else
                // sets the REQ_USERNAME attribute.
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_INCLUDE_RETURN_RECORDS"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.REQ_USERNAME")));
            }

            // This begins the common pattern used through most of the method. The connection
            // property is read once for the emptiness test and again for the value, and the
            // attribute is written only when the property is non-empty.
            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("System.SUID"))))
            
            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_INCLUDE_COLUMNS"), connectionItem.GetConnectionProperty(Resources.GetResourceString("System.SUID")));
            }

            // The extra parentheses around the negated call are only grouping; the test is the
            // same non-empty check as its neighbours.
            if (!(Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.REQ_PASSWORD")))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_EXCLUDE_COLUMNS"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.REQ_PASSWORD")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.REQ_SECURITY_TOKEN"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_ALTERNATE_TABLE_NAME"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.REQ_SECURITY_TOKEN")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_IS_TEST_SERVICE"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.Endpoint.OptCleansed"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_IS_TEST_SERVICE")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.REQ_USER_AGENT"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.Operation.DISCONNECT"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.REQ_USER_AGENT")));
            }

            // The property is read once into a local because it is used three times below: for the
            // emptiness test, the comparison and the stored value.
            string optionValue = connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.Operation.REFRESHOAUTH"));
            // The emptiness test runs on the raw value, but the comparison with the default uses
            // the trimmed value. If the default resolved to "X", then "  X " is skipped, while " Y
            // " passes and is stored as "Y".
            if (!Utilities.IsNullOrEmpty(optionValue) && optionValue.Trim() != Resources.GetResourceString("SQLService.Operation.REFRESHOAUTH_DEFAULT"))

            {
                // The trimmed form is stored, so surrounding whitespace never reaches the item for
                // this key.
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ACTION_OPTION.DELETE_INCLUDE"), optionValue.Trim());
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("OPTION_SMTP_HEADERS"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ACTION_OPTION.DELETE_INCLUDE_FILTER_END"), connectionItem.GetConnectionProperty(Resources.GetResourceString("OPTION_SMTP_HEADERS")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.HAS_HEADERS"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.PAR_CREDENTIALS"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.HAS_HEADERS")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("DataworldSmtpService.FROM"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.Endpoint.OptCrossAppend"), connectionItem.GetConnectionProperty(Resources.GetResourceString("DataworldSmtpService.FROM")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("DataworldSmtpService.FROM_NAME"))))

            {
                // One of only a few copies that trims the value before storing it; most other
                // copies keep the property text exactly as returned.
                inputItem.SetAttr(Resources.GetResourceString("DataworldSmtpService.CMD_WHERE"), connectionItem.GetConnectionProperty(Resources.GetResourceString("DataworldSmtpService.FROM_NAME")).Trim());
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("OPTION_SMTP_TO"))))

            {
                // Also trimmed. A property of "  a ", for example, is stored as "a", while the
                // untrimmed original decides whether the copy happens at all.
                inputItem.SetAttr(Resources.GetResourceString("DataworldSmtpService.CMD_WHERE_CONDITION"), connectionItem.GetConnectionProperty(Resources.GetResourceString("OPTION_SMTP_TO")).Trim());
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("OPTION_SMTP_CC"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ACTION_OPTION.EXCLUDE_COLUMN"), connectionItem.GetConnectionProperty(Resources.GetResourceString("OPTION_SMTP_CC")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("OPTION_SMTP_BCC"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ACTION_OPTION.WHERE"), connectionItem.GetConnectionProperty(Resources.GetResourceString("OPTION_SMTP_BCC")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_START_SQL"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.Endpoint.OptLogBody"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_START_SQL")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.COPY_SOURCE_COLUMN"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.Endpoint.OptLogErrorPath"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.COPY_SOURCE_COLUMN")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_NUM_ROWS"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.Endpoint.OptSimulated"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_NUM_ROWS")));
            }

            if (!(Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_START_DATE")))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ER_STATUS_RESP_MISSING_OR_INVALID_ARGUMENT"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_START_DATE")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.RETURN_TOTAL_FORMAT"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ERROR_PATTERN"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.RETURN_TOTAL_FORMAT")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_EXCEPTION_USE_PRIV_KEYS"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_LAST_RUN"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_EXCEPTION_USE_PRIV_KEYS")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.GENERATE_KEY"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_GENERATE_KEY"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.GENERATE_KEY")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.COPY_SOURCE_DB"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_EXCEPTION_USE_PUB_KEYS"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.COPY_SOURCE_DB")));
            }

            // The property key is the resource string looked up under "TRUE", used like any other
            // key here.
            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("TRUE"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.Endpoint.OptToCreate"), connectionItem.GetConnectionProperty(Resources.GetResourceString("TRUE")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.USE_STORED_PROCEDURE_IF_AVAILABLE"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ERROR_NOT_EXIST"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.USE_STORED_PROCEDURE_IF_AVAILABLE")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.COPY_SOURCE_TABLE"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.Endpoint.OptLogUsername"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.COPY_SOURCE_TABLE")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_NUM_THREADS"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.Endpoint.OptLastRun"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_NUM_THREADS")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.RETURN_TOTAL_CASE"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ERROR_CODE_FIX_ERROR_MISSING_FIELDS"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.RETURN_TOTAL_CASE")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_OVERWRITE_OPTION"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_LOGIN_OPTION"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_OVERWRITE_OPTION")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_MANUAL"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.Endpoint.OptUsername"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_MANUAL")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_EXCEPTION_ACTION"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_HEADERS_MISSING_ACTION"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_EXCEPTION_ACTION")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_EXCEPTION_CUSTOM_ACTION"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_NUM_ERRORS"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_EXCEPTION_CUSTOM_ACTION")));
            }

            // This value comes from the process environment, not from the connection. The
            // variable's name is itself a resource string.
            string envValue = Environment.GetEnvironmentVariable(Resources.GetResourceString("SQLService.RESP_CODE"));
            // Both conditions must hold. An unset variable, an empty one, or one rejected by
            // Utilities.IsExists leaves the attribute unset.
            if (!Utilities.IsNullOrEmpty(envValue) && Utilities.IsExists(envValue))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ACTION_OPTION.UPDATE"), envValue);
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_TYPE"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_PUB_KEYS"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTION_OPTION.EXEC_TYPE")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.REQ_IDENTITY"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.Endpoint.OptERC20"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.REQ_IDENTITY")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.KEYWORD"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.Endpoint.OptFault"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.KEYWORD")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.EXEC_HTTP_REFERER"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_BASE_MEMORY_DIRECTORY"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.EXEC_HTTP_REFERER")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_REPLICATION_TZ"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_SLOW_METADATA"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_REPLICATION_TZ")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_CASE_SENSITIVE"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.ONTIME_ENDPOINT.FORMAT"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_CASE_SENSITIVE")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_NAME_FORMAT"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_LANGUAGECODE"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_NAME_FORMAT")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_IS_PRIMARY_KEY"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_BUCKET"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_IS_PRIMARY_KEY")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.DELETE_INCLUDE.DB"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_DOMAIN"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.DELETE_INCLUDE.DB")));
            }

            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTIONS.APPEND"))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_MIMESSL"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.ACTIONS.APPEND")));
            }

            if (!(Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_USE_STANDARD_MODE")))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_EXCLUDE_NON_CONCURRENTLY"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_USE_STANDARD_MODE")));
            }

            if (!(Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_PRIMARY_KEY_NAME")))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_PORT2"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_PRIMARY_KEY_NAME")));
            }

            if (!(Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_TIMEZONE")))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_BOOKMARK_PATH"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_TIMEZONE")));
            }

            if (!(Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_LINKED_TYPE")))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_CONNECTOR"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_LINKED_TYPE")));
            }

            // Cookie handling goes through a separate step rather than a single SetAttr, so one
            // property may produce any number of attributes on the item.
            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_CONNECTION_COOKIES"))))

            {
                // GetCookies receives the raw property text and the item itself, and writes
                // whatever it derives from that text directly onto the item.
                GetCookies(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_CONNECTION_COOKIES")), inputItem);
            }

            if (!(Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_LINKED_ADDR")))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_ALIAS"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_LINKED_ADDR")));
            }

            if (!(Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_PRIMARY_KEY_INDEX")))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_REALM"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_PRIMARY_KEY_INDEX")));
            }

            if (!(Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_FT_ENCODING")))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_CONSUMER_KEY"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_FT_ENCODING")));
            }

            // Every property name on the connection is enumerated here, not just a fixed list. Any
            // name with the prefix below is therefore picked up, without needing its own branch in
            // this method.
            var names = connectionItem.ListConnectionPropertyNames();

            foreach (string name in names)
            {
                // IndexOf returning 0 means the name starts with the prefix. A name that only
                // contains the prefix later on is ignored. The single-string IndexOf overload
                // compares using the current culture.
                if (name.IndexOf(Resources.GetResourceString("SQLService.OPT_HEADERS_PREFIX")) == 0)
                {
                    // Strips the prefix to leave the remaining name. If the prefix were "H.", the
                    // name "H.Accept" would give "Accept"; a name equal to the prefix gives an
                    // empty string.
                    string newName = name.Substring(Resources.GetResourceString("SQLService.OPT_HEADERS_PREFIX").Length);
                    string value = connectionItem.GetConnectionProperty(name);
                    // Pairs with an empty remaining name or an empty value are dropped. Each kept
                    // pair is written under the same attribute key as name + delimiter + value, so
                    // one item can receive several writes to that key.
                    if (!Utilities.IsNullOrEmpty(newName) && !Utilities.IsNullOrEmpty(value))
                        inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_HTTP_VERBOSE"),
                                          newName + Resources.GetResourceString("SQLService.HEADER_VALUE_DELIM") + value);
                }
            }

            if (!(Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_FT_DELIMITER")))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_COM_OPTIONS"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_FT_DELIMITER")));
            }

            if (!(Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_FT_HEADERROW")))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_REQ_ID"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_FT_HEADERROW")));
            }

            // This property is parsed as multi-line text, each line expected to hold a name, a
            // colon and a value.
            if (!Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_WEB_PROXY"))))
            {
                // All occurrences of one resource string are removed from the whole text before it
                // is split on '\n' alone. With CRLF line endings, each line but the last keeps a
                // trailing '\r'.
                string[] fieldsToIgnore = Utilities.SplitString(Utilities.ReplaceString(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_WEB_PROXY")), Resources.GetResourceString("SQLService.X_BODY_EQUAL_DELIMITER"), Resources.GetResourceString("SQLService.EMPTY_STRING")), '\n');
                int equalIdx;
                int i;
                for (i = 0; i < fieldsToIgnore.Length; i++)
                {
                    // Occurrences of a second resource string are removed from each line before
                    // the colon is located, so those characters never shift the colon's position.
                    fieldsToIgnore[i] = fieldsToIgnore[i].Replace(Resources.GetResourceString("SQLService.OPT_HTTP_LEFTBRACE"), Resources.GetResourceString("SQLService.EMPTY_STRING"));
                    // Only the first colon counts, so a value that itself contains colons is kept
                    // whole after it.
                    equalIdx = fieldsToIgnore[i].IndexOf(':');
                    // Lines are skipped when there is no colon (-1), when the colon is the first
                    // character (empty name), or when it is the last character (empty value).
                    // "Host:" and ":abc" are both dropped; "Host:abc" is kept.
                    if (equalIdx <= 0 || fieldsToIgnore[i].Length <= equalIdx + 1)
                        continue;
                    // The text before the colon is written first, and the value follows under a
                    // second key, so each kept line produces two SetAttr calls in name-then-value
                    // order.
                    inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_HTTP_IGNOREVALUES_COLLECTION_FORMAT"), fieldsToIgnore[i].Substring(0, equalIdx));
                    // Indexing one past the colon is in range because the guard above has already
                    // ensured the line continues after it. Exactly one space after the colon is
                    // skipped: "Host: abc" gives "abc", but "Host:  abc" gives " abc".
                    if (fieldsToIgnore[i][equalIdx + 1] == ' ')
                        equalIdx++;
                    // The value runs from just after the colon (or the one skipped space) to the
                    // end of the line, including any trailing '\r'.
                    inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_HTTP_IGNOREVALUES_VALUE_FORMAT"), fieldsToIgnore[i].Substring(equalIdx + 1));
                }
            }

            if (!(Utilities.IsNullOrEmpty(connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_FT_CACHEPATH")))))

            {
                inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_MI_OPTIONS"), connectionItem.GetConnectionProperty(Resources.GetResourceString("SQLService.OPT_FT_CACHEPATH")));
            }

            // Builds a single delimited string from the provider names, and it is written to the
            // item whatever the contents.
            ByteBuffer joinedNames = new ByteBuffer();
            // Each element is appended in array order. If the array is empty the loop does
            // nothing, but the attribute below is still set.
            string[] providerNames = ProviderConstants.CreateEmptyNames();
            for (int index = 0; index < providerNames.Length; index++)
            {
                // The delimiter is added only once the buffer already has content, not by index.
                // So ["a","","b"] gives "a", then delimiter, then empty, then delimiter, then "b",
                // keeping two delimiters in a row. Leading empty names add nothing: ["","b"] gives
                // just "b".
                if (joinedNames.Length > 0)
                    joinedNames.Append(Resources.GetResourceString("SQLService.NAME_LIST_DELIM"));
                joinedNames.Append(providerNames[index]);
            }
            // Always written, last of all, so every item leaves this method with the
            // provider-names attribute set, even when the joined list is empty.
            inputItem.SetAttr(Resources.GetResourceString("SQLService.OPT_PROVIDER_NAMES"), joinedNames.ToString());
        }
    }
}
