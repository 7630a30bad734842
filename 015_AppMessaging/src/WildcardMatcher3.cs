/*
 * Matches text against a wildcard pattern: '*' spans any run, '?' one character and '[...]' a set
 * of characters or ranges, and a backslash makes the next character literal. MatchCharsFrom walks
 * both arrays from the given indices and recurses once per '*' to try each place where the rest of
 * the pattern could start. The other entry points call it, case-sensitive except IsMatchWithCase.
 */
using System;
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	sealed internal class WildcardMatcher3
	{
		public static bool IsMatch(String value, String pattern)
		{
			return WildcardMatcher3.MatchCharsAt(value.ToCharArray(), 0, pattern.ToCharArray(), 0);
		}
		
		public static bool IsMatchWithCase(String value, String pattern, bool ignoreCase)
		{
			return WildcardMatcher3.MatchCharsFrom(value.ToCharArray(), 0, pattern.ToCharArray(), 0, ignoreCase);
		}
		
		public static bool MatchChars(char[] value, char[] pattern)
		{
			return WildcardMatcher3.MatchCharsAt(value, 0, pattern, 0);
		}
		
		public static bool MatchCharsAt(char[] value, int valueIndex, char[] pattern, int patternIndex)
		{
			return WildcardMatcher3.MatchCharsFrom(value, valueIndex, pattern, patternIndex, false);
		}
		
		public static bool MatchCharsFrom(char[] value, int valueIndex, char[] pattern, int patternIndex, bool ignoreCase)
		{
			while(true) {
				if(pattern.Length==patternIndex) { // *if pattern is done*
					if(value.Length!=valueIndex) return false; // ***if value is done too***
					return true;
				}
				if(value.Length==valueIndex && pattern[patternIndex]!='*') return false; // *if value is done, but pattern isn't*; a trailing '*' may still match
				
				if(pattern[patternIndex]=='*') {
					patternIndex++;
					// A trailing '*' matches whatever is left. Otherwise each start is tried:
					// "abc" against "*c" tries "abc", "bc", then "c", which matches.
					if(pattern.Length==patternIndex) return true; // *if pattern is done*
					while(true) {
						if(WildcardMatcher3.MatchCharsFrom(value, valueIndex, pattern, patternIndex, ignoreCase)) return true;
						if(value.Length==valueIndex) return false; // ***if value is done***
						valueIndex++;
					}
				}
				else if(pattern[patternIndex]=='?') {
					patternIndex++;
					valueIndex++;
				}
				else if(pattern[patternIndex]=='[') {
					patternIndex++;
					while(true) {
						if(pattern[patternIndex]==']' || pattern.Length==patternIndex) return false;
						if(pattern[patternIndex]==value[valueIndex]) break;
						// A '-' forms a range unless ']' follows it, so in "[a-]" the dash is a
						// member; the bounds work in either order, so "[z-a]" matches 'm'.
						if(pattern[patternIndex+1]=='-' && (pattern.Length<=patternIndex+2 || pattern[patternIndex+2]!=']')) {
							if(pattern.Length<=patternIndex+2) return false;
							char rangeEnd = pattern[patternIndex+2];
							if(!((pattern[patternIndex]<=value[valueIndex] && rangeEnd>=value[valueIndex]) || (pattern[patternIndex]>=value[valueIndex] && rangeEnd<=value[valueIndex]))) {
								patternIndex += 2;
							}
							else break;
						}
						patternIndex++;
					}
					// A member matched, so skip ahead to the closing ']'.
					while(true) {
						if(pattern.Length==patternIndex) {
							patternIndex--;
							break;
						}
						patternIndex++;
						if(pattern[patternIndex]==']') break;
					}
					patternIndex++;
					valueIndex++;
				}
				else {
					if(pattern[patternIndex]=='\\') {
						patternIndex++;
						if(pattern.Length==patternIndex) return false;
					}
					char patternChar = pattern[patternIndex];
					char valueChar = value[valueIndex];
					// Case folding applies only to literal characters; set members are compared as
					// written.
					if(ignoreCase == true) {
						patternChar = char.ToUpper(patternChar);
						valueChar = char.ToUpper(valueChar);
					}
					if(patternChar!=valueChar) return false;
					patternIndex++;
					valueIndex++;
				}
			}
		}
		
	}
}
