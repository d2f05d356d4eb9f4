/*
 * Defines a filter rule: a wildcard or regular-expression Pattern with an Action, linked to a
 * Category and Source and optionally limited to listed process Guids. Changing Pattern or IsRegEx
 * clears the cached Regex and re-runs CheckPattern, which keeps IsPatternValid current. Matching
 * goes from MatchPatternWithProcess through AppliesToProcess to MatchPattern, which builds the
 * compiled Regex lazily with UpdateRegEx on first use. The rule also exports itself as a line and
 * offers three comparisons of differing strictness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace ZenleNix.Core
{
    [Serializable()]
    public class Rule : Base<Rule>
    {

        //************************
        // PUBLIC PROPERTIES
        //************************

        private bool _PrecompileRegEx = false;
        /// <summary>
        /// Set only by the constructors; when false, MatchPattern returns false for every input, so
        /// a rule built with Rule(false) never matches.
        /// </summary>
        [XmlIgnore]
        private bool PrecompileRegEx
        {
            get
            {
                return _PrecompileRegEx;
            }
            set
            {
                _PrecompileRegEx = value;
            }
        }

        [XmlIgnore]
        public bool IsRuleValid
        {
            get
            {
                // A rule needs both a valid pattern and an Action other than None; the
                // parameterless constructor gives neither, as Pattern stays empty.
                return IsPatternValid && Action != RuleAction.None;
            }
        }

        /// <summary>
        /// CheckPattern keeps this current whenever Pattern or IsRegEx changes through their
        /// setters. It starts false, as the pattern starts empty.
        /// </summary>
        [XmlIgnore]
        public bool IsPatternValid = false;

        private string _Pattern = "";
        public string Pattern
        {
            get
            {
                return _Pattern;
            }
            set
            {
                // The equality check keeps the cached Regex when the same pattern is assigned
                // again. In Init, assigning "" over the initial "" therefore skips CheckPattern,
                // leaving IsPatternValid false.
                if (value != _Pattern)
                {
                    _Pattern = value;
                    PrecompiledRegEx = null;
                    CheckPattern();
                }
            }
        }


        private Guid _Category_Guid = Guid.Empty;
        public Guid Category_Guid
        {
            get
            {
                // The linked Category, when set, takes precedence over the stored Guid; the setter
                // only updates the stored value, which serves while Category is null, such as when
                // only the Guid was read back from XML, since Category is XmlIgnore.
                return this.Category != null ? this.Category.Guid : _Category_Guid;
            }
            set
            {
                if (value != _Category_Guid)
                    _Category_Guid = value;
            }
        }

        [XmlIgnore]
        public Category Category { get; set; }

        private Guid _Source_Guid = Guid.Empty;
        public Guid Source_Guid
        {
            get
            {
                // Works like Category_Guid: the Source object's Guid wins over the stored one.
                return this.Source != null ? this.Source.Guid : _Source_Guid;
            }
            set
            {
                if (value != _Source_Guid)
                    _Source_Guid = value;
            }
        }

        [XmlIgnore]
        public Source Source { get; set; }


        public RuleAction Action { get; set; } = RuleAction.None;


        /// <summary>
        /// Nullable; CheckPattern and UpdateRegEx both treat null as false, so a null IsRegEx means
        /// wildcard matching.
        /// </summary>
        private bool? _IsRegEx = false;
        public bool? IsRegEx
        {
            get
            {
                return _IsRegEx;
            }
            set
            {
                if (value != _IsRegEx)
                {
                    _IsRegEx = value;
                    PrecompiledRegEx = null;
                    CheckPattern();
                }
            }
        }

        public string Comment { get; set; }


        public bool? Enabled { get; set; }

        public List<Guid> Process_Guid_List = new List<Guid>();


        /// <summary>
        /// Cached compiled Regex built by UpdateRegEx; reset to null whenever Pattern or IsRegEx
        /// changes so the next match rebuilds it.
        /// </summary>
        private Regex PrecompiledRegEx = null;



        //************************
        // CONSTRUCTOR
        //************************

        public Rule()
        {
            Init(true, Guid.NewGuid(), "", RuleAction.None, "");
        }

        public Rule(bool precompileRegEx)
        {
            Init(precompileRegEx, Guid.NewGuid(), "", RuleAction.None, "");
        }

        public Rule(string pattern, Category category, Source source, RuleAction action, string comment = "")
        {
            // Category and Source are set after Init. Export_ConvertToLine and EqualAllValues need both
            // to be non-null.
            Init(true, Guid.NewGuid(), pattern, action, comment);
            Category = category;
            Source = source;
        }


        private void Init(bool precompileRegEx, Guid guid, string pattern, RuleAction action, string comment = "")
        {
            this.PrecompileRegEx = precompileRegEx;
            Guid = guid;
            Pattern = pattern;
            Action = action;
            Comment = comment;
            Enabled = true;
            // IsRegEx already starts false, so this assignment does not re-run CheckPattern; the
            // pattern is checked only by the Pattern assignment above.
            IsRegEx = false;

            Init();
        }


        private void CheckPattern()
        {
            try
            {
                // For a non-regex pattern, valid means non-empty and free of spaces:
                // "*.example.com" passes, "a b" fails. A regex pattern must parse.
                IsPatternValid = true;
                if (IsRegEx != null && (bool)IsRegEx)
                {
                    IsPatternValid = IsValidRegex(Pattern);
                }
                else
                {
                    IsPatternValid = !string.IsNullOrEmpty(Pattern);
                    IsPatternValid = IsPatternValid && !Pattern.Contains(' ');
                }
            }
            catch
            {
                // If the check throws, a wildcard pattern is taken as valid and a regex pattern as
                // invalid.
                IsPatternValid = IsRegEx != null && (bool)IsRegEx ? false : true;
            }
        }




        //************************
        // PUBLIC COPY METHOD(s)
        //************************

        public string Export_ConvertToLine()
        {
            string str = "";
            str += EscapedString(Action);
            str += EscapedString(Pattern);
            str += EscapedString(IsRegEx);
            str += EscapedString(Category.Guid);
            str += EscapedString(Source.Guid);
            str += EscapedString(Comment);
            str += EscapedString(Enabled);
            str += EscapedString(Date_Created, false);

            return str;
        }


        public static string Export_GetHeader()
        {
            string str = "";
            str += EscapedString("Action");
            str += EscapedString("Pattern");
            str += EscapedString("IsRegEx");
            str += EscapedString("Category");
            str += EscapedString("Source");
            str += EscapedString("Comment");
            str += EscapedString("Enabled");
            str += EscapedString("Timestamp", false);

            return str;
        }





        //************************
        // PUBLIC COMPARE METHOD(s)
        //************************

        public bool EqualCoreValues(Rule b)
        {
            if (b == null)
            {
                return false;
            }

            Rule a = this;

            // Compares only matching behaviour: Pattern, Action and IsRegEx, ignoring Guid, links,
            // Comment and Enabled. EqualsRule checks the same three fields.
            return a.Pattern == b.Pattern && a.Action == b.Action && a.IsRegEx == b.IsRegEx;
        }
        public bool EqualAllValues(Rule b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(this, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)this == null) || ((object)b == null))
            {
                return false;
            }

            Rule a = this;

            // Beyond the core fields this compares Guid, the linked Category and Source Guids,
            // Comment and Enabled; Category and Source are read directly, not through
            // Category_Guid or Source_Guid.
            return
                a.Guid == b.Guid
                && a.Pattern == b.Pattern
                && a.Category.Guid == b.Category.Guid
                && a.Source.Guid == b.Source.Guid
                && a.Action == b.Action
                && a.IsRegEx == b.IsRegEx
                && a.Comment == b.Comment
                && a.Enabled == b.Enabled;
        }

        public bool EqualsRule(Rule b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(this, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)this == null) || ((object)b == null))
            {
                return false;
            }

            Rule a = this;

            return
                  a.Pattern == b.Pattern
                && a.Action == b.Action
                && a.IsRegEx == b.IsRegEx;
        }


        //************************
        // PUBLIC MATCH-METHOD(s)
        //************************

        public bool MatchPatternWithProcess(Guid requestingProcessGuid, string host, string path)
        {
            // *** check whether this rule applies to the requesting process
            if (!AppliesToProcess(requestingProcessGuid))
                return false;

            // A disabled rule, or one not listed for the process, has already returned false
            // before any pattern work.
            return MatchPattern(host, path);
        }

        public bool MatchPattern(string host, string path = "")
        {
            try
            {
                if (!PrecompileRegEx)
                    return false;

                // The Regex is built on first use after a change; if UpdateRegEx leaves it null,
                // Match throws and the catch below returns false.
                if (PrecompiledRegEx == null)
                    UpdateRegEx();

                return PrecompiledRegEx.Match(host + path).Success;
            }
            catch
            {
                return false;
            }
        }

        public bool AppliesToProcess(Guid requestingProcessGuid)
        {
            // *** when not rule assiged, than rule applies to every request
            if (Process_Guid_List.Count > 0)
            {
                if (!Process_Guid_List.Contains(requestingProcessGuid))
                    return false;
            }

            // Enabled must be exactly true; null, as well as false, keeps the rule from applying.
            return Enabled == true;
        }


        //************************
        // PRIVATE FUNCTION(s)
        //************************

        private static bool IsValidRegex(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
                return false;

            try
            {
                // Matching against an empty string forces the pattern to be parsed; invalid syntax
                // raises ArgumentException.
                Regex.Match("", pattern);
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }





        private void UpdateRegEx()
        {
            try
            {
                if (PrecompileRegEx)
                {
                    // Singleline lets . and .* also match newline characters; Compiled trades
                    // construction time for faster repeated matching.
                    PrecompiledRegEx = new Regex((IsRegEx == true) ? Pattern : WildCardToRegular(Pattern), RegexOptions.Compiled | RegexOptions.Singleline);
                }
                else
                {
                    PrecompiledRegEx = null;
                }
            }
            catch
            {
                PrecompiledRegEx = null;
            }
        }

        private static string WildCardToRegular(string value)
        {
            return "^" + Regex.Escape(value).Replace("@\\.", "(?:(?:[^/.]+(?=\\.)\\.?)*|)").Replace("/@", @"/?.*").Replace("\\?", ".").Replace("\\*", ".*") + "$";
        }
    }
}
