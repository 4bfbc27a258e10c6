namespace BrariVan.Core.SystemNotification {

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    using BrariVan.Core.BOM.Notification;
    using BrariVan.Utility.Common;

    /// <summary>
    /// The HTML decorator
    /// </summary>
    public class HtmlDecorator : MessageDecorator {

        const string DefaultHtmlHeader = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\"><HTML><HEAD><META http-equiv=Content-Type content=\"text/html; charset=iso-8859-1\"></HEAD><BODY><DIV><FONT face=Arial color=#000000 size=2>";
        const string DefaultHtmlFooter = "</FONT></DIV></BODY></HTML>";
        const string HtmlBreak = "<br>";

        const string HtmlDocTypeFragment = "<!DOCTYPE HTML";
        private const string AdjacentTextAsUrlTextPattern = @"(?<=\n).*(?={0})";

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlDecorator"/> class.
        /// </summary>
        /// <param name="messageBuilder">The original message builder.</param>
        public HtmlDecorator(MessageBuilder messageBuilder) : base(messageBuilder) { }

        /// <summary>
        /// Indicates whether a string is html.
        /// </summary>
        /// <param name="value">A value.</param>
        /// <returns>A value indicating whether the specified value is Html.</returns>
        public static bool IsHtml(string value) {
            // Null or empty input is never HTML.
            bool result = false;

            if(ValueUtility.IsNotEmptyOrNullString(value)) {
                // Leading whitespace is ignored, so a body that begins with blank lines before the
                // doctype still counts as HTML.
                result = value.TrimStart().StartsWith(HtmlDocTypeFragment, StringComparison.CurrentCultureIgnoreCase);
            }

            return result;
        }

        /// <summary>
        /// Wraps the given string value with HTML-specific tags, such as
        /// an opening [html] tag, body tags an inapropriate line breaks.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string WrapInHtml(string value) {

            // A null value stays null, and the result is then just the header and footer with an
            // empty body.
            string formattedValue = null;

            if(value != null) {

                // We use regular expressions to query the message contents and wrap paths with anchor tags
                // so they are rendered as links by the receiving email application.

                //note: order matters on these next 2 calls... if we move URLs first, then UNC Paths might break, and vice-versa
                formattedValue = ConvertURLsToAnchors(value);
                formattedValue = ConvertUNCPathsToAnchors(formattedValue);
            }

            StringBuilder strMessage = new StringBuilder(DefaultHtmlHeader);

            if(formattedValue != null) {
                strMessage.Append(formattedValue);
            }

            strMessage.Append(DefaultHtmlFooter);

            // Line breaks are replaced after the header and footer are added, so only
            // Environment.NewLine pairs become breaks; a lone "\n" is left as it is.
            strMessage.Replace(Environment.NewLine, HtmlBreak);

            return strMessage.ToString();
        }

        /// <summary>
        /// Builds the message.
        /// </summary>
        /// <returns>A Message object.</returns>
        public override Message BuildMessage() {

            Message message = base.BuildMessage();

            // A null body is left null rather than being turned into an empty HTML page.
            if(message.Body != null) {
                message.Body = WrapInHtml(message.Body);
            }

            return message;
        }

        //
        // Helper methods
        //
        delegate KeyValuePair<string, string> MatchEvaluatorDelegate(Match match, string text);

        /// <summary>A helper method for performing tests on email URL strings</summary>
        /// <param name="M">URL to test</param>
        /// <returns>The anchor tag and the pattern of the adjacent text to remove.</returns>
        private static KeyValuePair<string, string> UrlMatchEvaluator(Match M, string text) {
            string url = M.Value;

            // Return if its already an anchor tag
            //
            if(url.ToLower().Contains("href=") || url.ToLower().Contains("src=")) {
                // Text that is already an anchor or image attribute goes back unchanged with an
                // empty removal pattern, so nothing else is stripped.
                return new KeyValuePair<string, string>(url, String.Empty);
            }

            // If we start with and end with " or <,
            // remove those chars.
            //
            if(url.StartsWith("\"") && url.EndsWith("\"") ||
                url.StartsWith("<") && url.EndsWith(">")) {
                // Only a matching pair is removed, so "<x>" becomes "x" while "<x\"" is kept
                // whole.
                url = url.Substring(1, url.Length - 2);
            }

            // Escape spaces
            //
            url = url.Replace(" ", "%20");

            // Prepend the protocol if need be
            //
            if(url.IndexOf("://") < 0) {
                if(url.StartsWith("www.", StringComparison.OrdinalIgnoreCase)) {
                    url = "http://" + url;
                }
                else if(url.StartsWith("ftp.", StringComparison.OrdinalIgnoreCase)) {
                    url = "ftp://" + url;
                }
                else if(url.IndexOf("@") > -1 && !url.ToLower().Contains("mailto:")) {
                    url = "mailto:" + url;
                }
            }

            // When the line before the address holds text, that text becomes the link text and its
            // own line is later removed.
            string linkText = FindAdjacentUrlText(M, text, url);

            string replacement = String.Format("<a href=\"{0}\">{1}</a>", url, linkText);
            // The second value is a pattern matching the consumed caption line just before the
            // anchor; it is empty when no caption was found.
            return new KeyValuePair<string, string>(replacement, linkText != url ? string.Format(AdjacentTextAsUrlTextPattern, Regex.Escape("\n" + replacement)) : "");
        }

        /// <summary>A helper method for performing tests on file URL strings</summary>
        /// <param name="M">URL to test</param>
        /// <returns>The anchor tag and the pattern of the adjacent text to remove.</returns>
        private static KeyValuePair<string, string> UNCPathMatchEvaluator(Match M, string text) {
            string uncPath = M.Value;

            // If we start with and end with " or <,
            // remove those chars.
            //
            if(uncPath.StartsWith("\"") && uncPath.EndsWith("\"") ||
                uncPath.StartsWith("<") && uncPath.EndsWith(">")) {
                uncPath = uncPath.Substring(1, uncPath.Length - 2);
            }

            // Escape spaces
            //
            uncPath = uncPath.Replace(" ", "%20");

            string linkText = FindAdjacentUrlText(M, text, uncPath);

            string replacement = String.Format("<a href=\"file:///{0}\">{1}</a>", uncPath, linkText);
            return new KeyValuePair<string, string>(replacement, linkText != uncPath ? string.Format(AdjacentTextAsUrlTextPattern, Regex.Escape("\n" + replacement)) : "");
        }

        private static string FindAdjacentUrlText(Match M, string text, string defaultText) {
            // The pattern takes everything on the line just before the matched address, meaning
            // the whole previous line when the address starts a line.
            string adjacentTextPattern = string.Format(AdjacentTextAsUrlTextPattern, Regex.Escape("\n" + M.Value));
            Match urlTextMatch = Regex.Match(text, adjacentTextPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);

            if(!urlTextMatch.Success || string.IsNullOrWhiteSpace(urlTextMatch.Value)) {
                // With no preceding line, or a blank one, the address itself is the link text.
                return defaultText;
            }

            return urlTextMatch.Value.Replace("\n", "").Replace("\r", "");
        }

        /// <summary>Convert valid URL strings to anchor tags</summary>
        /// <param name="Text">Text to test</param>
        /// <returns>Formatted String</returns>
        private static string ConvertURLsToAnchors(string Text) {
            // The first branch catches quoted or bracketed file URLs, the second bare file URLs,
            // and the third e-mail, news, http(s), ftp and www addresses that contain a dot.
            return PerformMatchSearchAndReplace(Text, "((<|\")file://.+(>|\"))" + // Prepare for the worst case where the URL has already been anchored
                "|(\\b((\\S+)?)(file\\://\\S+\\b)" + // File URLs
                "|(\\b((\\S+)?)(@|mailto\\:|(news|(ht|f)tp(s?))\\://|www\\.|ftp\\.)\\S+\\.\\S+)\\b)", // E-mail addresses and web URLs
                new MatchEvaluatorDelegate(UrlMatchEvaluator));
        }

        /// <summary>Convert valid UNC strings to anchor tags</summary>
        /// <param name="Text">Text to test</param>
        /// <returns>Formatted String</returns>
        private static string ConvertUNCPathsToAnchors(string Text) {
            return PerformMatchSearchAndReplace(Text,
                 @"(((?<!file:///|file://)(?<!>))(\\\\[-\d\w\\]+\.?\S+\b))" +                  // Prepare for URLs stating with \\ (not file:/// or file://)
                 @"|((<|"")(\\\\[-\d\w\\\s]+?\.?\S+)(>|""))",                                                    // Prepare for the worst case where the UNC has already been anchored
                 new MatchEvaluatorDelegate(UNCPathMatchEvaluator));
        }

        /// <summary>
        /// Every match is replaced through the evaluator against the original text, then each
        /// non-empty removal pattern is applied to the result to delete the caption lines used as
        /// link text.
        /// </summary>
        private static string PerformMatchSearchAndReplace(string text, string pattern, MatchEvaluatorDelegate matchEvaluator) {
            List<KeyValuePair<string, string>> matches = new List<KeyValuePair<string, string>>();
            // The evaluator runs in match order, so the last item in matches is always the pair
            // for the current match.
            var result = Regex.Replace(text, pattern, m => {
                matches.Add(matchEvaluator(m, text));
                return matches.Last().Key;
            }, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
            // Remove the extra URLs that were included as alernatives for each replacement
            matches.Where(m => !string.IsNullOrEmpty(m.Value)).ToList().ForEach(m => result = Regex.Replace(result, m.Value, "", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace));
            return result;
        }


    }
}
