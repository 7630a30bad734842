/*
 * Splits a path string into segments with F and hands them out one at a time: SetPath parses and
 * rewinds, then HasNext and NextSegment walk the list until it runs out. IsPathExpression
 * separately tests a string for path-expression markers such as a leading '$', a bracketed quoted
 * key or an inner dot.
 */
using System;

namespace App.Caching
{
	internal sealed class PathCursor
	{
        KeyList segments = null;
        int index = 0; // 当前结切点，从 0 开始

        // 该函数将传入的源进行分解处理
        public void SetPath(string path)
        {
            segments = F(path); // 读入传入的源
            index = 0;
        }

        // 这个函数获得下一个结点
        public string NextSegment()
        {
            // Before any SetPath call the segment list is null, so this returns null instead of
            // failing.
            return HasNext() ? (string)segments.c(index++) : null;
        }

        // 是否有下一个结点
        public bool HasNext()
        {
            return (segments != null && index < segments.R());
        }

        public static bool IsPathExpression(string path)
        {
            if (PathUtil.Yi(path))
            {
                return false;
            }

            if (path[0] == '$')
            {
                return true;
            }

            if (path[0] == '/')
            {
                return false;
            }

            if (path.IndexOf("['") >= 0 && path.IndexOf("']") > 0)
            {
                return true;
            }

            int dotIndex;

            dotIndex = path.IndexOf('.');

            // A dot counts only when it is not first and is followed by a character other than '.'
            // or '/', so "a.b" is true while ".a" and "a./x" are false.
            if (dotIndex > 0 && path.Length > dotIndex + 1 && path[dotIndex + 1] != '.' && path[dotIndex + 1] != '/')
            {
                return true;
            }

            return false;
        }

		/// <summary>
		/// Tracing "a..b": the dot at 1 cuts [0,1), the dot at 2 adds the literal "..", and the
		/// tail from index 3 is added after the loop.
		/// </summary>
		private static KeyList F(string path)
		{
			char chBefore = '0';
			KeyList al = new KeyList();
			int start = 0;
			int length = path.Length;

            for (int iIndex = 0; iIndex < length; iIndex++ )
			{
                char c = path[iIndex];
                switch (c)
                {
                    case '.':
                        // A dot inside an open bracket belongs to the key text.
                        if (start < iIndex && path[start] == '[')
                        {
                            break;
                        }

                        if (chBefore == '.')
                        {
                            al.Add("..");
                        }
                        else if ((iIndex - start) > 0)
                        {
                            al.Add(PathUtil.U(path, start, iIndex));
                        }

                        start = iIndex + 1;

                        break;
                    case '[':
                        if ((iIndex - start) > 0)
                        {
                            al.Add(PathUtil.U(path, start, iIndex));
                        }

                        // The start stays on the bracket itself, so the dot case can still see
                        // path[start] == '[' and the ']' case can offset from it.
                        start = iIndex;

                        break;
                    case ']':
                        // For "['x']" the close at 4 follows a quote, so the bounds become start +
                        // 2 = 2 and iIndex - 1 = 3, which skips both the bracket and the quotes.
                        if (chBefore == '\'')
                        {
                            al.Add(PathUtil.U(path, start + 2, iIndex - 1));
                        }
                        else
                        {
                            al.Add(PathUtil.U(path, start, iIndex + 1));
                        }

                        start = iIndex + 1;

                        break;
                    case '\\':
                        break;
                }

                chBefore = c; // 保存原来的位置
			}

            // Text after the last separator has no closing character, so it is added here.
            if (start < length)
            {
                al.Add(PathUtil.ii(path, start));
            }

            return al;
		}
	}
}
