namespace DALREMEX.WebUtils
{
    public class ResponseHelper
    {
        /// <summary>
        /// The platform answers in JSONP form, callback({...}); this gives the JSON inside.
        /// Text that already starts with '{' is returned as it is.
        /// </summary>
        public static string FormatMessage(string message)
        {
            string text = message.Trim();
            int start = text.IndexOf('(');
            int end = text.LastIndexOf(')');
            if (text.StartsWith("{") || start < 0 || end < start)
            {
                return text;
            }
            return text.Substring(start + 1, end - start - 1);
        }
    }
}
