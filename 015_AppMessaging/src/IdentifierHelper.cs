/*
 * Builds short generated identifiers and completes mail addresses with a domain. GenerateHashedId
 * mixes the clock, the source's hash code and a fresh object's hash code into text, which
 * StringUtilities encodes twice. GenerateId fixes the length argument at 6.
 */
namespace App.Messaging {
    using System;

    internal
    sealed
    class IdentifierHelper {

        public static string GenerateId(PlatformInfo source) {
            return GenerateHashedId(source, 6);
        }

        public static string GenerateHashedId(PlatformInfo source, int length) {
            long seed = Clock.CurrentTimeMillis() + source.GetHashCode() + new object().GetHashCode();
            byte[] hash = StringUtilities.ToBytes(source.GetHashCode() + "" + seed);
            return StringUtilities.ToText(StringUtilities.EncodeBytes(8, StringUtilities.EncodeBytes(length, hash)));
        }

        /// <summary>
        /// When domain contains "&lt;", only the text after it up to "&gt;" (or to the end) is
        /// kept. An address without "@" then gets the domain's part from "@" on appended, or "@"
        /// plus the whole domain, unless the address already contains that text.
        /// </summary>
        public static string NormalizeAddress(string address, string domain) {
            if (domain.IndexOf("<") >= 0) {
                int start = domain.IndexOf("<") + 1;
                if (start > 0) {
                    int end = domain.IndexOf(">", start);
                    if (end > start) {
                        domain = StringHelper.Substring(domain, start, end);
                    }
                    else {
                        domain = StringHelper.Substring(domain, start);
                    }
                }
            }

            if (address.IndexOf("@") < 0) {
                int at = domain.IndexOf("@");
                if (at >= 0) {
                    domain = StringHelper.Substring(domain, at);
                }
                else {
                    domain = "@" + domain;
                }

                if (address.IndexOf(domain) < 0) {
                    address += domain;
                }
            }

            return address;
        }
    }
}
