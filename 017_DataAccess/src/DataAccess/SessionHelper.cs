 /*
  * Decides whether a session is active by checking one option on the provider context, then
  * classifies integer codes partly by that answer.
  */
 using MelmeTro;
using MelmeTro.core;

namespace DataAccess {
	internal sealed class SessionHelper {
		static SessionHelper() {
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static bool IsSessionValid() {
			object context = NullFactory.CreateNullValue();
			// False unless the created context is an IProviderContext and its option matches the
			// expected value.
			return ((context is IProviderContext) && StringMatcher3.Matches<string, string>(((IProviderContext) context).GetConfig().GetOption((ConnectionOption.DecodeString(13, 1116044889, 8))), (ConnectionOption.DecodeString(2, 1116044876, 3)), 'ǡ', 'Ɓ'))
				? true
				: false;
		}

		internal static bool IsKnownCode(int type) {
			// Codes 1 and 12 depend on the session check in opposite ways; codes 6 and 11 and any
			// unlisted code give false.
			switch (type) {
				case 1:
					return !IsSessionValid();
				case 2:
				case 3:
				case 4:
				case 5:
				case 7:
				case 8:
				case 9:
				case 10:
					return true;
				case 12:
					return IsSessionValid();
				case 6:
				case 11:
					return false;
			}
			return false;
		}
	}
}
