using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace BraroLin.Barcode {
    /// <summary>
    /// GS1 data: a list of elements, each an application identifier (AI) with its value. Read from
    /// the raw scan (FNC1 as GS, 0x1D) or from the human-readable form "(01)04601234567890(10)ABC".
    /// </summary>
    public class GS1 : IEnumerable<GS1.Element> {
        private const char GS = '\x1d';

        /// <summary>
        /// Symbology identifiers that may lead the raw data: GS1-128, GS1 DataMatrix, GS1 QR Code,
        /// GS1 DataBar.
        /// </summary>
        private static readonly string[] SymbologyIdentifiers = { "]C1", "]d2", "]Q3", "]e0" };

        private readonly List<Element> _elements = new List<Element>();

        public class Element {
            private readonly string _code;

            internal Element(AI ai, string code, string value) {
                AI = ai;
                _code = code;
                Value = value;
                if (ai.ExtraDigit == AI.ExtraDigitType.Point) {
                    DecimalPosition = code[code.Length - 1] - '0';
                }
            }

            public AI AI { get; private set; }
            public string Value { get; private set; }

            /// <summary>
            /// For AIs with a decimal point digit (310n...): the number of decimals in Value.
            /// </summary>
            public int DecimalPosition { get; private set; }

            public override string ToString() {
                return "(" + _code + ")" + Value;
            }
        }

        private GS1() {
        }

        /// <summary>
        /// The value of the first element with this AI, or null.
        /// </summary>
        public string this[AI ai] {
            get {
                foreach (Element element in _elements) {
                    if (element.AI == ai) {
                        return element.Value;
                    }
                }
                return null;
            }
        }

        public IEnumerator<Element> GetEnumerator() {
            return _elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// The human-readable form, which TryParse reads back.
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            foreach (Element element in _elements) {
                sb.Append(element.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// False for an unknown AI, a value of the wrong length and any text left over.
        /// </summary>
        public static bool TryParse(string text, out GS1 gs1) {
            gs1 = null;
            if (text == null) {
                return false;
            }
            foreach (string identifier in SymbologyIdentifiers) {
                if (text.StartsWith(identifier)) {
                    text = text.Substring(identifier.Length);
                    break;
                }
            }
            text = text.TrimStart(GS);
            if (text.Length == 0) {
                return false;
            }
            GS1 result = new GS1();
            bool parsed = text[0] == '(' ? result.ParseHri(text) : result.ParseRaw(text);
            if (parsed) {
                gs1 = result;
            }
            return parsed;
        }

        private bool ParseHri(string text) {
            int pos = 0;
            while (pos < text.Length) {
                int close = text.IndexOf(')', pos);
                if (text[pos] != '(' || close < 0) {
                    return false;
                }
                string code = text.Substring(pos + 1, close - pos - 1);
                AI ai = FindAI(code);
                int next = text.IndexOf('(', close);
                if (next < 0) {
                    next = text.Length;
                }
                string value = text.Substring(close + 1, next - close - 1);
                if (ai == null || value.Length < ai.MinDataLength || value.Length > ai.MaxDataLength) {
                    return false;
                }
                _elements.Add(new Element(ai, code, value));
                pos = next;
            }
            return true;
        }

        private bool ParseRaw(string text) {
            int pos = 0;
            while (pos < text.Length) {
                AI ai = null;
                for (int length = AI.MinAICodeLength; ai == null && length <= AI.MaxAICodeLength && pos + length <= text.Length; length++) {
                    AI.All.TryGetValue(text.Substring(pos, length), out ai);
                }
                if (ai == null || pos + ai.AICodeLength > text.Length) {
                    return false;
                }
                string code = text.Substring(pos, ai.AICodeLength);
                if (!char.IsDigit(code[code.Length - 1])) {
                    return false;
                }
                pos += code.Length;
                int end = text.IndexOf(GS, pos);
                if (end < 0) {
                    end = text.Length;
                }
                end = Math.Min(end, pos + ai.MaxDataLength);
                if (end - pos < ai.MinDataLength) {
                    return false;
                }
                _elements.Add(new Element(ai, code, text.Substring(pos, end - pos)));
                pos = end;
                if (pos < text.Length) {
                    if (text[pos] == GS) {
                        pos++;
                    }
                    else if (ai.SeparatorRequired) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The AI of a code as written in the human-readable form, where an AI with an extra digit
        /// is written with it ("3103").
        /// </summary>
        private static AI FindAI(string code) {
            AI ai;
            if (AI.All.TryGetValue(code, out ai) && ai.ExtraDigit == AI.ExtraDigitType.None) {
                return ai;
            }
            if (code.Length > 1 && char.IsDigit(code[code.Length - 1])
                && AI.All.TryGetValue(code.Substring(0, code.Length - 1), out ai) && ai.ExtraDigit != AI.ExtraDigitType.None) {
                return ai;
            }
            return null;
        }
    }
}
