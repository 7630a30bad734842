/*
 * Rebuilds a string by walking a regex match collection over a source buffer and replacing each
 * match with a substitution pattern. ResetState loads the first match, TryMatchNext advances
 * through the rest, and the shared ScanState tracks the next match index and the current match's
 * bounds. WriteTo appends each gap of unmatched text, then the substituted match, then whatever
 * follows the last match. If the collection is null or empty, the whole buffer is passed through.
 */
using System;
using System.ServiceProcess;
using System.Management;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Principal;

using System.Text.RegularExpressions;


namespace DataAccess
{
    sealed class MatchFormatter
    {
        MelmeTro.Formatters.googlemeter.ScanState state;

        MatchCollection matches;
        Match currentMatch;
        /// <summary>
        /// End of the previous match, or 0 before the first match, so the first gap starts at the
        /// buffer's beginning.
        /// </summary>
        int lastEnd;
        /// <summary>
        /// Set by ResetState to whether at least one match exists.
        /// </summary>
        bool hasMatch;

        string buffer;
        
        public MatchFormatter(string buffer, MatchCollection matches)
        {
            state = new MelmeTro.Formatters.googlemeter.ScanState();

            this.matches = null;

            this.state.MatchIndex = 0;
            currentMatch = null;
            this.state.MatchStart = 0;
            this.state.MatchEnd = 0;

            lastEnd = 0;
            hasMatch = false;

            this.buffer = buffer;
            this.matches = matches;

            // Loads the first match, so the current match and segment are usable right after
            // construction.
            this.ResetState();
        }

        public bool IsComplete()
        {
            return hasMatch;
        }

        public bool TryMatchNext()
        {
            bool found = false;

            if (this.matches != null)
                if (state.MatchIndex < this.matches.Count)
                {
                    this.currentMatch = this.matches[this.state.MatchIndex++];
                    // The previous match's end is saved before MatchEnd is overwritten, so GetSegment can
                    // take the gap between the two matches.
                    this.lastEnd = this.state.MatchEnd;
                    this.state.MatchStart = this.currentMatch.Index;
                    this.state.MatchEnd = this.state.MatchStart + this.currentMatch.Length;

                    found = true;
                }
                else
                    this.currentMatch = null;

            return found;
        }

        public string GetGroupValue(int group)
        {
            // Valid only after TryMatchNext has returned true, since currentMatch is null
            // otherwise.
            return this.currentMatch.Groups[group].Value;
        }
        
        public void ResetState()
        {
            this.state.MatchIndex = 0;
            this.currentMatch = null;
            this.state.MatchStart = 0;
            this.state.MatchEnd = 0;

            this.lastEnd = 0;

            hasMatch = TryMatchNext();
        }

        public string GetSegment()
        {
            // For buffer "a1b2c" with matches at 1 and 3, this yields "a" and then "b" (lastEnd 2,
            // MatchStart 3).
            return this.buffer.Substring(this.lastEnd, this.state.MatchStart - this.lastEnd);
        }
        
        public string GetRemainder()
        {
            // When TryMatchNext returns false it leaves MatchEnd unchanged, so this is the text after the
            // last match.
            return this.buffer.Substring(this.state.MatchEnd);            
        }

        public void AppendMatch(MelmeTro.core.j2cs.ByteBuffer SqlData, string eq)
        {
            // Match.Result expands substitutions such as $1 in eq against this match.
            SqlData.Append(this.currentMatch.Result(eq));
        }

        public void WriteTo(MelmeTro.core.j2cs.ByteBuffer SqlData, string eq)
        {
            this.ResetState();

            // The first match is already loaded by ResetState, so the loop body runs before any
            // advance.
            if (this.hasMatch)
            do
            {
                SqlData.Append(this.GetSegment());
                this.AppendMatch(SqlData, eq);
            }
            while (this.TryMatchNext());

            SqlData.Append(GetRemainder());

            // Resetting afterwards lets the same instance format again.
            this.ResetState();
        }


 

        public string FormatText(string eq)
        {
            MelmeTro.core.j2cs.ByteBuffer SqlData = new MelmeTro.core.j2cs.ByteBuffer();

            this.WriteTo(SqlData, eq);

            return SqlData.ToString();
        }
        

    }
}
