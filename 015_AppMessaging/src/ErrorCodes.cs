/*
 * Names numeric error codes as constants, each holding the number written in its name.
 */
namespace App.Messaging {
    internal sealed class ErrorCodes {
        public const int ErrorCode143 = 143;
        public const int ErrorCode191 = 191;
        public const int ErrorCode192 = 192;
        public const int ErrorCode193 = 193;
        public const int ErrorCode194 = 194;
        public const int ErrorCode195 = 195;
        public const int ErrorCode196 = 196;
        public const int ErrorCode197 = 197;
        public const int ErrorCode198 = 198;
        /// <summary>
        /// AesDecryptStream throws 199 as a literal when key creation fails, the same value as
        /// ErrorCode199.
        /// </summary>
        public const int ErrorCode199 = 199;
        public const int ErrorCode201 = 201;
        public const int ErrorCode202 = 202;
        /// <summary>
        /// Each Alt constant has the same value as its twin without the suffix (also 10280, 10281
        /// and 10282 below), so both cannot be case labels in one switch, which C# rejects as
        /// duplicates.
        /// </summary>
        public const int ErrorCode202Alt = 202;
        public const int ErrorCode203 = 203;
        public const int ErrorCode204 = 204;
        public const int ErrorCode220 = 220;
        public const int ErrorCode221 = 221;
        public const int ErrorCode222 = 222;
        public const int ErrorCode223 = 223;
        public const int ErrorCode228 = 228;
        public const int ErrorCode432 = 432;
        public const int ErrorCode501 = 501;
        public const int ErrorCode614 = 614;
        public const int ErrorCode10000 = 10000;
        /// <summary>
        /// The declaration order is not numeric: 10283 and 10284 come before 10279.
        /// </summary>
        public const int ErrorCode10273 = 10273;
        public const int ErrorCode10274 = 10274;
        public const int ErrorCode10275 = 10275;
        public const int ErrorCode10276 = 10276;
        public const int ErrorCode10283 = 10283;
        public const int ErrorCode10284 = 10284;
        public const int ErrorCode10279 = 10279;
        public const int ErrorCode10280 = 10280;
        public const int ErrorCode10281 = 10281;
        public const int ErrorCode10280Alt = 10280;
        public const int ErrorCode10281Alt = 10281;
        public const int ErrorCode10282 = 10282;
        public const int ErrorCode10282Alt = 10282;
        public const int ErrorCode10285 = 10285;
        public const int ErrorCode10286 = 10286;
        public const int ErrorCode10287 = 10287;
        public const int ErrorCode10288 = 10288;
        public const int ErrorCode10289 = 10289;

        /// <summary>
        /// The class has only constants, so an instance carries no state.
        /// </summary>
        public ErrorCodes() {
        }
    }
}
