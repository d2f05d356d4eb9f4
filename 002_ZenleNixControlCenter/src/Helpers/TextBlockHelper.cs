/*
 * Turns a markup string set on a TextBlock into nested WPF inlines. Setting the attached
 * FormattedText value clears the TextBlock and adds the result of Traverse. Traverse splits the
 * text into top-level sections with SplitIntoSections, recurses into each tag's inner text and
 * wraps it in Bold, Italic, Underline or a highlighted Span. GetTokenInfo finds the first tag and
 * its matching closing tag, counting nested tags of the same name, and both other methods rely on
 * the start and end indexes it returns.
 */
using System;

using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

namespace ZenleNix.ControlCenter.Helpers
{
    /// <summary>Attached property that renders simple markup (b, i, u, br, hl) into TextBlock inlines.</summary>
    public static class TextBlockHelper
    {
        /// <summary>
        /// Defaults to an empty string, and every change goes through FormattedTextChanged.
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(TextBlockHelper),
                new UIPropertyMetadata("", FormattedTextChanged));

        public static string GetFormattedText(DependencyObject obj)
        {
            return (string)obj.GetValue(FormattedTextProperty);
        }
        public static void SetFormattedText(DependencyObject obj, string value)
        {
            obj.SetValue(FormattedTextProperty, value);
        }
        /// <summary>
        /// A section that is one complete tag becomes the matching inline. Plain text, or a tag
        /// with an unknown name, becomes a Run showing the section as written, tags included.
        /// Several sections become a Span holding one inline per section, so empty input yields an
        /// empty Span.
        /// </summary>
        private static Inline Traverse(string value)
        {
            string[] s = SplitIntoSections(value);
            if (s.Length.Equals(1))
            {
                string token;
                int startIndex, endIndex;
                string innerText;
                if (GetTokenInfo(s[0], out token, out startIndex, out endIndex))
                {                    
                    // The inner text drops the opening tag and the closing tag, which is one
                    // character longer. For "<b>hi</b>" the length is 9 and the token length is 3,
                    // so Substring(3, 9 - 1 - 6) gives "hi". A self-closing tag spans exactly the
                    // token, so it has no inner text.
                    innerText = (token.Length.Equals(endIndex - startIndex)) ? null : s[0].Substring(
                        token.Length, s[0].Length - 1 - (token.Length * 2));
                    switch (token)
                    {
                        case "<b>":
                            return new Bold(Traverse(innerText));
                        case "<i>":
                            return new Italic(Traverse(innerText));
                        case "<u>":
                            return new Underline(Traverse(innerText));
                        case "<br/>":
                            return new LineBreak();
                        case "<hl>":
                            return new Span(Traverse(innerText))
                            {
                                Background = new SolidColorBrush(Color.FromRgb(255, 242, 140))  
                            };
                        default:
                            return new Run(s[0]);
                    }
                }
                else
                {
                    return new Run(s[0]);
                }
            }
            else
            {
                Span span = new Span();
                foreach (string tmp in s)
                    span.Inlines.Add(Traverse(tmp));
                return span;
            }
        }
        /// <summary>
        /// Returns the index of the first "&lt;" and the index just past the matching closing tag,
        /// or just past the tag itself when it ends in "/&gt;". Nested tags of the same name are
        /// counted, so for "&lt;b&gt;a&lt;b&gt;c&lt;/b&gt;&lt;/b&gt;" the end falls after the last
        /// "&lt;/b&gt;". It returns false when there is no "&lt;" or "&gt;", when no matching
        /// closing tag is found, or when a "&gt;" before the first "&lt;" makes Substring throw.
        /// </summary>
        private static bool GetTokenInfo(string value, out string token, out int startIndex, out int endIndex)
        {
            token = null;
            startIndex = endIndex = -1;
            try
            {
                startIndex = value.IndexOf("<");
                int end = value.IndexOf(">");
                if (startIndex < 0)
                    return false;
                if (end < 0)
                    return false;
                token = value.Substring(startIndex, end - startIndex + 1);
                if (token.EndsWith("/>"))
                {//empty tag
                    endIndex = startIndex + token.Length;
                }
                else
                {
                    //find closing tag
                    string closingTag = token.Insert(1, "/");
                    // count tracks how many tags of this name are open; the first pass finds the
                    // opening tag at startIndex. The loop ends once count returns to zero, leaving
                    // intStartIndex just past the closing tag that balanced it.
                    int count = 0;
                    int nextStartTokenIndex = -1;
                    int nextEndTokenIndex = -1;
                    int intStartIndex = 0;
                    do
                    {
                        nextStartTokenIndex = value.IndexOf(token, intStartIndex);
                        nextEndTokenIndex = value.IndexOf(closingTag, intStartIndex);
                        if (nextStartTokenIndex >= 0 && nextStartTokenIndex < nextEndTokenIndex)
                        {
                            //Found another matching start tag , not the closing tag
                            count++;
                            intStartIndex = nextStartTokenIndex + token.Length;
                        }
                        else if (nextEndTokenIndex >= 0 && count > 0)
                        {
                            //found a closing tag
                            count--;
                            intStartIndex = nextEndTokenIndex + closingTag.Length;
                        }
                        else
                        {//did not find matching closing tag or index out of bounds
                            return false;
                        }
                    } while (count > 0);
                    endIndex = intStartIndex;
                }
                return endIndex > startIndex;
            }
            catch
            {
                //index out of bounds
                return false;
            }
        }
        /// <summary>
        /// Each loop cuts off any text before the first tag as its own section, then takes the
        /// whole tag with its matching closing tag, and continues on the rest. Once no complete tag
        /// is found, the remainder becomes one last section. For "a&lt;b&gt;x&lt;/b&gt;c" this
        /// gives "a", "&lt;b&gt;x&lt;/b&gt;" and "c". Null or empty input gives an empty array.
        /// </summary>
        private static string[] SplitIntoSections(string value)
        {
            System.Collections.Generic.List<string> ls = new System.Collections.Generic.List<string>();
            while (!String.IsNullOrEmpty(value))
            {
                //Every loop finds a <token> and adds it and everything to the left
                //to array.

                string token;
                int startIndex, endIndex;
                if (GetTokenInfo(value, out token, out startIndex, out endIndex))
                {//found a token
                    if (startIndex > 0)                    
                        ls.Add(value.Substring(0, startIndex));//add everything left "<" in " " to be displayable with run
                     ls.Add(value.Substring(startIndex, endIndex - startIndex));//add the whole tag or matching tags
                    //trim off everything to the left
                     value = value.Substring(endIndex);      
                }
                else
                {//no more tokens found add to run as is
                    ls.Add(value);
                    value = null;
                }
            }
            return ls.ToArray();
        }

        /// <summary>
        /// Only TextBlock targets are updated. Any exception from parsing is swallowed after Clear
        /// has run, which leaves the TextBlock empty.
        /// </summary>
        private static void FormattedTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                string newText = e.NewValue as string;
                TextBlock textBlock = sender as TextBlock;
                if (textBlock != null)
                {
                    textBlock.Inlines.Clear();
                    textBlock.Inlines.Add(Traverse(newText));
                }
            }
            catch
            {
            }
        }
    }

}
