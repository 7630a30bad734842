using App.Messaging;
using System;

namespace App.Messaging
{

	/// <summary>
	/// Japanese translations of common validation messages, looked up by their exact English text.
	/// </summary>
	internal sealed class ResourceMessages2 : IKeyComposer// Messages_ja_JP
	{
		private KeyValueMap<string, string> translations;
		protected internal ResourceMessages2()
		{
			translations = new KeyValueMap<string, string>();
			// Translations keep the same placeholder indices but may reorder them, as in {1}
			// before {0}. Keep every index when editing.
			translations.Put("The inputs could not be processed. An invalid attribute name '{0}' was used.", "入力値は処理できませんでした。無効な属性名'{0}'が使用されました。");
			// This key and the next, similar one differ only by a stray quote, so both wordings
			// map to the same translation.
			translations.Put("The operation {0} expects one of the following as a value for the attribute {1}'. The eligible values are: {2}.", "操作{0}は、属性{1}のために以下のいずれかを必要とします。有効値:{2}");
			translations.Put("The operation {0} expects a single value for the attribute {1}. More than one value was provided.", "操作{0}は、属性{1}のために1つのみの値を必要とします。1つ以上の値が指定されました。");
			translations.Put("The attribute {0} is required by {1}.", "{1}は、属性{0}を必要とします。");
			translations.Put("The operation {0} expects one of the following as a value for the attribute {1}. The eligible values are: {2}.", "操作{0}は、属性{1}のために以下のいずれかを必要とします。有効値:{2}");
			translations.Put("At least one attribute matching {0} is required to call the operation {1}.", "操作{1}を呼び出すには、{0}に一致する最低1つの属性が必要です。");
			translations.Put("Trying to access an array as a value. Please use name# to get the count, or name#1 to reference a value.", "値として配列にアクセスしようとしています。カウントを取得するにはname#を使用し、または値を参照するにはname#1を使用してください。");
			translations.Put("Trying to access the value of an attribute that does not exist.", "存在していない属性の値にアクセスしようとしています。");
		}

		public string Compose(string language, string message)
		{
			string result = message;
			// Translation happens only when language equals Localizer.AlternateLanguage exactly.
			// Any other language, or a message without an entry, is returned unchanged. A null
			// language throws here.
			if (language.Equals(Localizer.AlternateLanguage))
			{
				// The lookup uses the whole English sentence, so any change to a source message's
				// wording makes it fall back to English.
				var text = translations.Get(message);
				if (text != null)
				{
					result = text;
				}
			}
			return result;
		}

		public static string FormatMessage(string message, params object[] args)
		{
			return Localizer.Translate(Instance, message, args);
		}

		public static MirorelException CreateError(string code, string message, params object[] args)
		{
			return Localizer.CreateException(Instance, code, message, args);
		}


		/// <summary>
		/// Created when the type is first initialized and shared by the static helpers above.
		/// </summary>
		public static ResourceMessages2 Instance = new ResourceMessages2();
	} // Messages_ja_JP

	/// <summary>
	/// Both methods always return null, so callers must cope with there being no record context.
	/// </summary>
	internal static class ContextProvider
	{
		public static IRecordView GetDefaultContext()
		{
			return null;
		}

		public static IRecordView GetCurrentContext()
		{
			return null;
		}

	}
}
