/*
 * Flattens a JSON object into configuration keys. Parse loads the whole document, then
 * VisitJObject, VisitArray and VisitToken walk it recursively. Meanwhile EnterContext and
 * ExitContext keep a stack of names, and the joined stack is the key for each primitive value. For
 * {"A":{"B":[1,2]}} the result is A:B:0 = 1 and A:B:1 = 2. The stack, the current path and the
 * result dictionary are instance state shared by these methods, so one instance serves one Parse
 * at a time.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace QuasaRio.Aliyun.Configuration
{
    public class JsonConfigurationParser
    {
        /// <summary>
        /// Keys compare case-insensitively, so "Key" and "key" in the same file count as a
        /// duplicate. Parse returns this field itself, so a later Parse on the same instance clears
        /// a dictionary it handed out earlier.
        /// </summary>
        private readonly IDictionary<string, string> _data = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Stack<string> _context = new Stack<string>();

        private string _currentPath = string.Empty;

        private JsonTextReader _reader;

        /// <summary>
        /// 加载配置
        /// </summary>
        /// <param name="input"></param>
        /// <param name="initialContext"></param>
        /// <returns></returns>
        /// <exception cref="FormatException"></exception>
        public IDictionary<string, string> Parse(Stream input, string initialContext)
        {
            try
            {
                _data.Clear();
                _reader = new JsonTextReader(new StreamReader(input));
                // Date-like strings stay strings, so a primitive's ToString gives back the text as
                // written in the file rather than a reformatted date.
                _reader.DateParseHandling = DateParseHandling.None;

                var jsonConfig = JObject.Load(_reader);

                // With an initialContext such as "Root", every key gets that prefix, for example
                // Root:A.
                if (!string.IsNullOrEmpty(initialContext))
                {
                    EnterContext(initialContext);
                }
                VisitJObject(jsonConfig);
                if (!string.IsNullOrEmpty(initialContext))
                {
                    ExitContext();
                }
                return _data;
            }
            catch (JsonReaderException e)
            {
                string errorContext = string.Empty;
                // Only a seekable stream can be rewound to show the failing lines; otherwise the
                // message carries just the line number. Disposing the StreamReader below also
                // closes the input.
                if (input.CanSeek)
                {
                    input.Seek(0, SeekOrigin.Begin);
                    using (var streamReader = new StreamReader(input))
                    {
                        IEnumerable<string> fileContent = ReadLines(streamReader);
                        errorContext = RetrieveErrorContext(e, fileContent);
                    }
                }
                throw new FormatException($"Could not parse the JSON file. Error on line number '{e.LineNumber}': '{errorContext}'.", e);
            }
        }

        private void VisitJObject(JObject jObject)
        {
            foreach (JProperty property in jObject.Properties())
            {
                EnterContext(property.Name);
                VisitProperty(property);
                ExitContext();
            }
        }

        private void VisitProperty(JProperty property)
        {
            VisitToken(property.Value);
        }

        private void VisitToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    VisitJObject(token.Value<JObject>());
                    break;

                case JTokenType.Array:
                    VisitArray(token.Value<JArray>());
                    break;

                case JTokenType.Integer:
                case JTokenType.Float:
                case JTokenType.String:
                case JTokenType.Boolean:
                case JTokenType.Bytes:
                case JTokenType.Raw:
                case JTokenType.Null:
                    VisitPrimitive(token);
                    break;

                default:
                    // Token types outside the list above end parsing here with a FormatException.
                    throw new FormatException($"Unsupported JSON token '{_reader.TokenType}' was found. Path '{_reader.Path}', line {_reader.LineNumber} position {_reader.LinePosition}.");
            }
        }

        private void VisitArray(JArray array)
        {
            for (int index = 0; index < array.Count; index++)
            {
                EnterContext(index.ToString());
                VisitToken(array[index]);
                ExitContext();
            }
        }

        private void VisitPrimitive(JToken data)
        {
            // Empty objects and empty arrays never reach this method, so they produce no key at
            // all.
            string key = _currentPath;
            if (_data.ContainsKey(key))
            {
                throw new FormatException($"A duplicate key '{key}' was found.");
            }
            _data[key] = data.ToString();
        }

        private void EnterContext(string context)
        {
            _context.Push(context);
            // The stack enumerates newest first, so it is reversed to join names from the
            // outermost in: pushing A and then B gives A:B.
            _currentPath = ConfigurationPath.Combine(_context.Reverse());
        }

        private void ExitContext()
        {
            _context.Pop();
            _currentPath = ConfigurationPath.Combine(_context.Reverse());
        }

        private static IEnumerable<string> ReadLines(StreamReader streamReader)
        {
            string line;
            do
            {
                line = streamReader.ReadLine();
                // After the last line, one null is also yielded before the loop ends.
                yield return line!;
            } while (line != null);
        }

        private static string RetrieveErrorContext(JsonReaderException e, IEnumerable<string> fileContent)
        {
            string errorContext;
            if (e.LineNumber >= 2)
            {
                var errorContextLines = fileContent.Skip(e.LineNumber - 2).Take(2).ToList();
                errorContext = errorContextLines[0].Trim() + Environment.NewLine + errorContextLines[1].Trim();
            }
            else
            {
                errorContext = fileContent.Skip(e.LineNumber - 1).FirstOrDefault() ?? string.Empty;
            }
            return errorContext;
        }
    }
}
