/*
 * Holds only named integer constants in two groups, each equal to the number in its name; it has
 * no behavior, and nothing here ties a meaning to any value.
 */
namespace App.Messaging
{
	internal sealed class StatusCodes
	{
		internal const int ReplyCode143 = 143;
		internal const int ReplyCode191 = 191;
		internal const int ReplyCode192 = 192;
		internal const int ReplyCode193 = 193;
		internal const int ReplyCode194 = 194;
		internal const int ReplyCode195 = 195;
		internal const int ReplyCode196 = 196;
		internal const int ReplyCode197 = 197;
		internal const int ReplyCode198 = 198;
		internal const int ReplyCode199 = 199;
		internal const int ReplyCode220 = 220;
		internal const int ReplyCode221 = 221;
		internal const int ReplyCode222 = 222;
		internal const int ReplyCode223 = 223;
		internal const int ReplyCode228 = 228;
		internal const int ReplyCode432 = 432;
		internal const int ReplyCode501 = 501;
		internal const int ReplyCode201 = 201;
		internal const int ReplyCode202 = 202;
		internal const int ReplyCode203 = 203;
		internal const int ReplyCode204 = 204;

		/// <summary>
		/// The Status group runs from 0 to 8 and overlaps none of the ReplyCode values above, so a
		/// value alone shows which group it belongs to.
		/// </summary>
		internal const int Status0 = 0;
		internal const int Status1 = 1;
		internal const int Status2 = 2;
		internal const int Status3 = 3;
		internal const int Status4 = 4;
		internal const int Status5 = 5;
		internal const int Status6 = 6;
		internal const int Status7 = 7;
		internal const int Status8 = 8;
	}
}
