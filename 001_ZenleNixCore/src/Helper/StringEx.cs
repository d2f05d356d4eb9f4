using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenleNix.Core.Helper
{
	/// <summary>
	/// String ops and helpers.
	/// </summary>
	public static class StringEx
	{
		private const char DefaultSingleWildcard = '?';
		private const char DefaultMultipleWildcard = '*' ;

		/// <summary>
		/// Return the receiver string, but with curly braces escaped for use in format strings.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static string SafeString(this string text)
		{
			// Doubling braces keeps "{0}" literal in string.Format; order does not matter since
			// each pass adds only its own brace.
			text = text.Replace("{", "{{");
			text = text.Replace("}", "}}");
			return text;
		}

		/// <summary>
		/// Truncate the given string to the last "iMaxLength" chars.
		/// </summary>
		/// <param name="sValue"></param>
		/// <param name="iMaxLength"></param>
		/// <returns></returns>
		public static string Right(this string sValue, int iMaxLength)
		{
			//Check if the value is valid
			if (string.IsNullOrEmpty(sValue))
			{
				//Set valid empty string as string could be null
				sValue = string.Empty;
			}
			else if (sValue.Length > iMaxLength)
			{
				//Make the string no longer than the max length
				sValue = sValue.Substring(sValue.Length - iMaxLength, iMaxLength);
			}

			//Return the string
			return sValue;
		}

		/// <summary>
		/// Displays the given string.Final display character count will be 'maxChars' + "...".
		/// </summary>
		/// <param name="value"></param>
		/// <param name="maxChars"></param>
		/// <returns></returns>
		public static string Truncate(this string value, int maxChars = 80)
		{
			// The result can be maxChars + 3 long, e.g. 80 chars plus "...".
			return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
		}

		/// <summary>
		/// Indicates wether the given string has wildcards included.
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		public static bool HasWildcards(string input, char singleWildcard = StringEx.DefaultSingleWildcard, char multipleWildcard = StringEx.DefaultMultipleWildcard)
		{
			return input.Contains(singleWildcard) || input.Contains(multipleWildcard);
		}

		/// <summary>
		/// Indicates whether the given input matches the given wildcard pattern.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="pattern"></param>
		/// <param name="singleWildcard"></param>
		/// <param name="multipleWildcard"></param>
		/// <returns></returns>
		public static bool IsMatch(string input, string pattern, char singleWildcard = StringEx.DefaultSingleWildcard, char multipleWildcard = StringEx.DefaultMultipleWildcard)
		{
			// One slot per (input index, pattern index) pair, so the stack can never hold more
			// entries than there are states.
			int[] inputStack = new int[(input.Length + 1) * (pattern.Length + 1)];
			int[] patternStack = new int[inputStack.Length];

			int stackTop = -1;
			// Marks states already pushed so each pair is explored at most once, keeping the
			// search polynomial.
			bool[,] done = new bool[input.Length + 1, pattern.Length + 1];

			int ii = 0;
			int jj = 0;

			// Match the literal prefix before the first '*'; a mismatch here with no '*' reached
			// means no state is pushed and the result is false.
			while ( ii < input.Length && jj < pattern.Length &&
				pattern[jj] != multipleWildcard &&
				(input[ii] == pattern[jj] || pattern[jj] == singleWildcard) )
			{
				ii++;
				jj++;
			}
			if ( jj == pattern.Length || pattern[jj] == multipleWildcard )
			{
				done[ii, jj] = true;
				inputStack[++stackTop] = ii;
				patternStack[stackTop] = jj;
			}

			bool match = false;
			while ( stackTop >= 0 && !match )
			{
				ii = inputStack[stackTop];
				jj = patternStack[stackTop--];

				if ( ii == input.Length && jj == pattern.Length )
					match = true;
				else
				{
					// A '*' at jj may swallow zero or more chars, so try every resume point from
					// ii to the end of input.
					for ( int start = ii; start <= input.Length; start++ )
					{
						int ti = start;  // Text index
						int pi = jj + 1; // Pattern index
						// A trailing '*' absorbs the rest of the input.
						if ( pi == pattern.Length )
							ti = input.Length;
						else
						{
							while ( ti < input.Length && pi < pattern.Length &&
								pattern[pi] != multipleWildcard &&
								(input[ti] == pattern[pi] || pattern[pi] == singleWildcard) )
							{
								ti++;
								pi++;
							}
						}

						// Only push states that are a full match or sit on the next '*'; a literal
						// mismatch is a dead end.
						if ( (pi == pattern.Length && ti == input.Length ||
							pi < pattern.Length && pattern[pi] == multipleWildcard) &&
							!done[ti, pi] )
						{
							done[ti, pi] = true;
							inputStack[++stackTop] = ti;
							patternStack[stackTop] = pi;
						}
					}
				}
			}
			return match;
		}



		/// <summary>
		/// Enumerate the given string in "maxChunkSize" increments.
		/// </summary>
		/// <param name="str"></param>
		/// <param name="maxChunkSize"></param>
		/// <returns></returns>
		public static IEnumerable<string> ChunksUpto ( this string str, int maxChunkSize)
		{
            for ( int i = 0; i < str.Length; i += maxChunkSize )
			{
				// The last chunk may be shorter, e.g. length 10 with size 4 gives 4, 4, 2; a size
				// of zero or less never advances.
				yield return str.Substring ( i, Math.Min ( maxChunkSize, str.Length - i ) );
			}
		}
	}
}
