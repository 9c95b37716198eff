namespace MoneyS3
{
    /// <summary>
    /// Builder for avoiding problems with escaping text
    /// Using: 
    /// 1. Add at the end "Select" command: textToUpdateQuery.AddParameterWithValue("[ParameterName1]","[ParameterValue1]");
    /// 2. Add at the end "Select" command: textToUpdateQuery.AddParameterWithValue("[ParameterName2]",
    ///  @"ParameterValue2
    /// line2
    /// line3");
    /// 3. Set "response.Content": response.Content = new StringContent(textToUpdateQuery.OutputString, Encoding.UTF8, "application/json");
    /// </summary>
    public class GraphQLHashParameterBuilder
    {
        private string inputString = string.Empty;
        /// <summary>
        /// Each '#' in an inserted value is replaced by this marker, so a later parameter name
        /// containing '#' cannot match text inside an earlier value. OutputString turns the markers
        /// back into '#'.
        /// </summary>
        private string hashReplaceString = @"~97a74bac-bc10-4c56-929e-972426c422829b13b561-3827-44a2-9aef-bbfd248c3274~";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="InputString"></param>
        public GraphQLHashParameterBuilder(string InputString)
        {
            // Line breaks are removed from the template, so only line breaks inside values reach
            // the output, as \n escapes.
            inputString = InputString.Replace(Environment.NewLine, string.Empty);
        }

        /// <summary>
        /// OutputString
        /// </summary>
        public string OutputString { get { return inputString.Replace(hashReplaceString, "#"); } }

        /// <summary>
        /// AddParameterWithValue
        /// </summary>
        /// <param name="ParameterName"></param>
        /// <param name="Value"></param>
        public void AddParameterWithValue(string ParameterName, string Value)
        {
            // Backslashes are doubled before quotes are escaped. Otherwise the backslash added for
            // a quote would be doubled too. For example, a"b becomes a\"b.
            var valueModified = Value
                .Replace("#", hashReplaceString)
                .Replace("\\", @"\\")
                .Replace("\"", @"\""")
                .Replace("\r\n", @"\n")
                .Replace("\n", @"\n")
                .Replace("\r", @"\r")
                .Replace("\t", @"\t");

            inputString = StringReplace(inputString, ParameterName, valueModified);
        }

        /// <summary>
        /// StringReplace
        /// </summary>
        /// <param name="original"></param>
        /// <param name="pattern"></param>
        /// <param name="replacement"></param>
        /// <returns></returns>
        private string StringReplace(string original, string pattern, string replacement)
        {
            int count = 0, position0 = 0, position1;
            // Every occurrence is replaced, ignoring case. The buffer allows for the largest
            // possible number of matches. For example, a 20-character original with a 4-character
            // pattern and a 10-character replacement allows 5 matches of 6 extra characters each,
            // giving 50.
            int inc = (original.Length / pattern.Length) * (replacement.Length - pattern.Length);
            char[] chars = new char[original.Length + Math.Max(0, inc)];
            string originalUpper = original.ToUpper();
            string patternUpper = pattern.ToUpper();
            while ((position1 = originalUpper.IndexOf(patternUpper, position0)) != -1)
            {
                for (int i = position0; i < position1; ++i) chars[count++] = original[i];
                for (int i = 0; i < replacement.Length; ++i) chars[count++] = replacement[i];
                position0 = position1 + pattern.Length;
            }
            // A start position still at 0 means no match was found, so the original string is
            // returned unchanged.
            if (position0 == 0) return original;
            for (int i = position0; i < original.Length; ++i) chars[count++] = original[i];
            return new string(chars, 0, count);
        }
    }
}
