/*
 * Exception that carries several failures at once. The constructor passes the caller's body text
 * to the base exception, together with a message that joins each listed exception's error text,
 * one per line.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace App.Messaging
{
	sealed class CompositeSqlException : MirorelException
	{
		/// <summary>
		/// エラーメッセージに格納されるメッセージをまとめます
		/// </summary>
		/// <param name="exceptionList">複数のエラーメッセージを格納したリスト</param>
		/// <returns>つなげたメッセージ文字列</returns>
		static string makeErrorMessageString(IList<Exception> exceptionList)
		{
			TextBuilder msgBuilder = new TextBuilder();
			foreach (Exception e in exceptionList)
			{
				// The separator is added only once some text exists, so the message never starts
				// with a line break.
				if (msgBuilder.Length > 0)
					msgBuilder.Append(StringUtil.NewLine);

				msgBuilder.Append(StringUtil.GetErrorText(e));
			}
			return msgBuilder.ToString();
		}

		public CompositeSqlException(string body, IList<Exception> exceptionList)
			: base(body, makeErrorMessageString(exceptionList))
		{
		}
	}
}
