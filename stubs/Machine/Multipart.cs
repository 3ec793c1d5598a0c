// Part of the welding-system stand-in: reads multipart/form-data uploads.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Machine
{
    public class MultipartField
    {
        public string FileName { get; set; }
        public byte[] Data { get; set; }
        public string Text => Encoding.UTF8.GetString(Data);
    }

    public static class Multipart
    {
        /// <summary>
        /// The fields of a multipart body by name.
        /// </summary>
        public static Dictionary<string, MultipartField> Parse(byte[] body, string contentType)
        {
            var fields = new Dictionary<string, MultipartField>();
            string boundary = Regex.Match(contentType ?? string.Empty, "boundary=\"?([^\";]+)\"?").Groups[1].Value;
            if (boundary.Length == 0)
            {
                return fields;
            }
            // Latin-1 maps each byte to one character, so binary parts come back unchanged.
            string text = Encoding.Latin1.GetString(body);
            // Every occurrence of "--" plus the boundary starts a part, even in mid-line, while
            // RFC 2046 counts a delimiter only at the start of a line. A repeated name keeps its
            // last part.
            foreach (string part in text.Split("--" + boundary).Skip(1))
            {
                int headerEnd = part.IndexOf("\r\n\r\n");
                if (headerEnd < 0)
                {
                    continue;
                }
                string headers = part.Substring(0, headerEnd);
                string name = Regex.Match(headers, "name=\"?([^\";\r\n]+)\"?").Groups[1].Value;
                string content = part.Substring(headerEnd + 4);
                if (content.EndsWith("\r\n"))
                {
                    content = content.Substring(0, content.Length - 2);
                }
                fields[name] = new MultipartField
                {
                    FileName = Regex.Match(headers, "filename=\"?([^\";\r\n]+)\"?").Groups[1].Value,
                    Data = Encoding.Latin1.GetBytes(content)
                };
            }
            return fields;
        }
    }
}
