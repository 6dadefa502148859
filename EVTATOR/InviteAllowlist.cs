/*
 * Turns a size-capped UTF-8 JSON document into an immutable set of invite tokens tagged with a
 * generation number, and decides whether such a set may replace the one in use.
 * InviteAllowlistParser.TryParse checks the limits and decodes the bytes strictly. It then walks
 * the text with a small private JsonReader that accepts only an object with exactly the fields
 * schemaVersion, generation and tokens. Failures come back as an InviteAllowlistParseError value
 * rather than an exception. InviteAllowlistPolicy adds the rule that a new generation must be
 * strictly greater than the current one, checked both when a candidate is prepared and when it is
 * applied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace EVTATOR
{
    /// <summary>
    /// Size and entry caps for one parse. The constructor rejects a byte cap below 1 and a negative
    /// entry cap, but default(InviteAllowlistParseLimits) bypasses it and carries zeros, which
    /// TryParse reports as InvalidLimits.
    /// </summary>
    public readonly struct InviteAllowlistParseLimits
    {
        /// <summary>
        /// 1,048,576 bytes, that is 1 MiB of encoded input.
        /// </summary>
        public const int DefaultMaximumBytes = 1048576;
        public const int DefaultMaximumEntries = 4096;

        public InviteAllowlistParseLimits(int maximumBytes, int maximumEntries)
        {
            if (maximumBytes <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maximumBytes));
            }

            // Zero entries is allowed; with that cap only an empty tokens array parses.
            if (maximumEntries < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maximumEntries));
            }

            MaximumBytes = maximumBytes;
            MaximumEntries = maximumEntries;
        }

        public int MaximumBytes { get; }
        public int MaximumEntries { get; }
        public static InviteAllowlistParseLimits Default => new InviteAllowlistParseLimits(
            DefaultMaximumBytes,
            DefaultMaximumEntries);
    }

    public static class InviteAllowlistParser
    {
        /// <summary>
        /// Throws on malformed byte sequences instead of substituting U+FFFD, so bad input becomes
        /// InvalidUtf8 rather than a silently altered token. GetString does not strip a byte order
        /// mark; a leading U+FEFF is not skipped as whitespace and fails the opening-brace check.
        /// </summary>
        private static readonly UTF8Encoding StrictUtf8 = new UTF8Encoding(
            encoderShouldEmitUTF8Identifier: false,
            throwOnInvalidBytes: true);

        /// <summary>
        /// Returns true with a snapshot and error None, or false with a null snapshot and the first
        /// error found. Checks run in a fixed order: empty input, limits, size, UTF-8, then syntax
        /// and field rules while reading, then missing fields, schema version and generation. A
        /// document that is both malformed and missing a field therefore reports MalformedJson.
        /// </summary>
        public static bool TryParse(
            byte[] json,
            InviteAllowlistParseLimits limits,
            out InviteAllowlistSnapshot snapshot,
            out InviteAllowlistParseError error)
        {
            snapshot = null;
            if (json == null || json.Length == 0)
            {
                return Fail(InviteAllowlistParseError.EmptyInput, out error);
            }

            // Catches the zero-filled default struct, whose constructor checks never ran.
            if (limits.MaximumBytes <= 0 || limits.MaximumEntries < 0)
            {
                return Fail(InviteAllowlistParseError.InvalidLimits, out error);
            }

            // The cap applies to raw bytes before decoding; with MaximumBytes 100, a 101-byte file
            // fails here even if it would decode to fewer characters.
            if (json.Length > limits.MaximumBytes)
            {
                return Fail(InviteAllowlistParseError.FileTooLarge, out error);
            }

            string text;
            try
            {
                text = StrictUtf8.GetString(json);
            }
            catch (DecoderFallbackException)
            {
                return Fail(InviteAllowlistParseError.InvalidUtf8, out error);
            }

            JsonReader reader = new JsonReader(text);
            if (!reader.TryConsume('{'))
            {
                return Fail(InviteAllowlistParseError.MalformedJson, out error);
            }

            bool hasSchemaVersion = false;
            bool hasGeneration = false;
            bool hasTokens = false;
            long schemaVersion = 0;
            long generation = 0;
            string[] tokens = null;
            // Field names are compared ordinally, so "Tokens" is a different, and therefore
            // unknown, field from "tokens".
            HashSet<string> seenFields = new HashSet<string>(StringComparer.Ordinal);

            // An empty object is well-formed JSON but lacks every required field.
            if (reader.TryConsume('}'))
            {
                return Fail(InviteAllowlistParseError.MissingField, out error);
            }

            while (true)
            {
                string field;
                if (!reader.TryReadString(out field) || !reader.TryConsume(':'))
                {
                    return Fail(InviteAllowlistParseError.MalformedJson, out error);
                }

                // Checked before the switch, so a repeated field fails even if its second value is
                // valid, and no earlier value is ever overwritten.
                if (!seenFields.Add(field))
                {
                    return Fail(InviteAllowlistParseError.DuplicateField, out error);
                }

                switch (field)
                {
                    case "schemaVersion":
                        // Only JSON integers are accepted. For "2.0" the reader reads 2 and stops
                        // at the dot, so the following brace-or-comma check reports MalformedJson.
                        if (!reader.TryReadInt64(out schemaVersion))
                        {
                            return Fail(InviteAllowlistParseError.MalformedJson, out error);
                        }

                        hasSchemaVersion = true;
                        break;
                    case "generation":
                        if (!reader.TryReadInt64(out generation))
                        {
                            return Fail(InviteAllowlistParseError.MalformedJson, out error);
                        }

                        hasGeneration = true;
                        break;
                    case "tokens":
                        // TryReadTokens sets the error itself, so its result is returned without
                        // calling Fail.
                        if (!TryReadTokens(reader, limits.MaximumEntries, out tokens, out error))
                        {
                            return false;
                        }

                        hasTokens = true;
                        break;
                    // Any name outside the three known fields rejects the whole document.
                    default:
                        return Fail(InviteAllowlistParseError.UnknownField, out error);
                }

                if (reader.TryConsume('}'))
                {
                    break;
                }

                if (!reader.TryConsume(','))
                {
                    return Fail(InviteAllowlistParseError.MalformedJson, out error);
                }
            }

            // Rejects content after the closing brace, such as a second object; trailing
            // whitespace is skipped and accepted.
            if (!reader.IsAtEnd)
            {
                return Fail(InviteAllowlistParseError.MalformedJson, out error);
            }

            if (!hasSchemaVersion || !hasGeneration || !hasTokens)
            {
                return Fail(InviteAllowlistParseError.MissingField, out error);
            }

            // Only schema version 2 is accepted; 1 or 3 give UnsupportedSchemaVersion.
            if (schemaVersion != 2L)
            {
                return Fail(InviteAllowlistParseError.UnsupportedSchemaVersion, out error);
            }

            // Zero and negative generations are rejected, so every snapshot's generation is at
            // least 1.
            if (generation <= 0L)
            {
                return Fail(InviteAllowlistParseError.InvalidGeneration, out error);
            }

            snapshot = new InviteAllowlistSnapshot(generation, tokens);
            error = InviteAllowlistParseError.None;
            return true;
        }

        /// <summary>
        /// Reads a JSON array of token strings in document order. It enforces the entry cap, the
        /// format rule of PublicServerAccessToken.IsValid, and ordinal uniqueness; the first
        /// violation ends the read.
        /// </summary>
        private static bool TryReadTokens(
            JsonReader reader,
            int maximumEntries,
            out string[] tokens,
            out InviteAllowlistParseError error)
        {
            tokens = null;
            if (!reader.TryConsume('['))
            {
                return Fail(InviteAllowlistParseError.MalformedJson, out error);
            }

            // Initial capacity is at most 16, so a large entry cap does not preallocate a large
            // list.
            List<string> parsed = new List<string>(Math.Min(maximumEntries, 16));
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            // An empty array is accepted even when maximumEntries is 0.
            if (reader.TryConsume(']'))
            {
                tokens = parsed.ToArray();
                error = InviteAllowlistParseError.None;
                return true;
            }

            while (true)
            {
                // Checked before each element is read. With a cap of 2, the third string fails
                // with TooManyEntries whatever its content.
                if (parsed.Count >= maximumEntries)
                {
                    return Fail(InviteAllowlistParseError.TooManyEntries, out error);
                }

                string token;
                if (!reader.TryReadString(out token))
                {
                    return Fail(InviteAllowlistParseError.MalformedJson, out error);
                }

                // Format is checked before uniqueness, so a repeated invalid token reports
                // InvalidToken.
                if (!PublicServerAccessToken.IsValid(token))
                {
                    return Fail(InviteAllowlistParseError.InvalidToken, out error);
                }

                if (!seen.Add(token))
                {
                    return Fail(InviteAllowlistParseError.DuplicateToken, out error);
                }

                parsed.Add(token);
                if (reader.TryConsume(']'))
                {
                    break;
                }

                if (!reader.TryConsume(','))
                {
                    return Fail(InviteAllowlistParseError.MalformedJson, out error);
                }
            }

            tokens = parsed.ToArray();
            error = InviteAllowlistParseError.None;
            return true;
        }

        /// <summary>
        /// Sets the out error and returns false, so each failure path is a single return statement.
        /// </summary>
        private static bool Fail(InviteAllowlistParseError failure, out InviteAllowlistParseError error)
        {
            error = failure;
            return false;
        }

        /// <summary>
        /// Forward-only cursor over the decoded text; each read first skips JSON whitespace. A
        /// failed TryConsume moves past whitespace only, so another character can be tried next, as
        /// the closing-brace-then-comma checks do. A failed TryReadString leaves the position
        /// wherever it stopped, and callers then abandon the parse.
        /// </summary>
        private sealed class JsonReader
        {
            private readonly string _text;
            private int _position;

            public JsonReader(string text)
            {
                _text = text;
            }

            /// <summary>
            /// Moves past trailing whitespace before comparing the position with the text length.
            /// </summary>
            public bool IsAtEnd
            {
                get
                {
                    SkipWhitespace();
                    return _position == _text.Length;
                }
            }

            public bool TryConsume(char expected)
            {
                SkipWhitespace();
                if (_position >= _text.Length || _text[_position] != expected)
                {
                    return false;
                }

                ++_position;
                return true;
            }

            /// <summary>
            /// Reads an optional minus and a JSON integer without fraction or exponent. A leading
            /// zero must stand alone: "0" and "-0" (value 0) pass, while "01" and a lone "-" fail.
            /// "+1" also fails, because only '-' is taken as a sign. On failure the position
            /// returns to the first non-whitespace character.
            /// </summary>
            public bool TryReadInt64(out long value)
            {
                value = 0L;
                SkipWhitespace();
                int start = _position;
                if (_position < _text.Length && _text[_position] == '-')
                {
                    ++_position;
                }

                if (_position >= _text.Length ||
                    _text[_position] < '0' ||
                    _text[_position] > '9')
                {
                    _position = start;
                    return false;
                }

                if (_text[_position] == '0')
                {
                    ++_position;
                    if (_position < _text.Length &&
                        _text[_position] >= '0' &&
                        _text[_position] <= '9')
                    {
                        _position = start;
                        return false;
                    }
                }
                else
                {
                    while (_position < _text.Length &&
                        _text[_position] >= '0' &&
                        _text[_position] <= '9')
                    {
                        ++_position;
                    }
                }

                // The digit scan has no length cap, so range is enforced here.
                // "9223372036854775807" parses, but "9223372036854775808" overflows, long.TryParse
                // returns false and the reader rewinds.
                if (long.TryParse(
                        _text.Substring(start, _position - start),
                        NumberStyles.AllowLeadingSign,
                        CultureInfo.InvariantCulture,
                        out value))
                {
                    return true;
                }

                _position = start;
                return false;
            }

            /// <summary>
            /// Reads a quoted JSON string and decodes its escapes, returning the content without
            /// the quotes. Raw characters below U+0020 are rejected, as JSON requires. An unknown
            /// escape such as \x, or a string with no closing quote, also fails.
            /// </summary>
            public bool TryReadString(out string value)
            {
                value = null;
                SkipWhitespace();
                if (_position >= _text.Length || _text[_position] != '"')
                {
                    return false;
                }

                ++_position;
                StringBuilder builder = new StringBuilder();
                while (_position < _text.Length)
                {
                    char character = _text[_position++];
                    if (character == '"')
                    {
                        value = builder.ToString();
                        return true;
                    }

                    if (character < ' ')
                    {
                        return false;
                    }

                    if (character != '\\')
                    {
                        builder.Append(character);
                        continue;
                    }

                    if (_position >= _text.Length)
                    {
                        return false;
                    }

                    char escaped = _text[_position++];
                    switch (escaped)
                    {
                        case '"':
                            builder.Append('"');
                            break;
                        case '\\':
                            builder.Append('\\');
                            break;
                        case '/':
                            builder.Append('/');
                            break;
                        case 'b':
                            builder.Append('\b');
                            break;
                        case 'f':
                            builder.Append('\f');
                            break;
                        case 'n':
                            builder.Append('\n');
                            break;
                        case 'r':
                            builder.Append('\r');
                            break;
                        case 't':
                            builder.Append('\t');
                            break;
                        case 'u':
                            char unicode;
                            if (!TryReadUnicodeEscape(out unicode))
                            {
                                return false;
                            }

                            builder.Append(unicode);
                            break;
                        default:
                            return false;
                    }
                }

                // The text ended before a closing quote.
                return false;
            }

            /// <summary>
            /// Consumes exactly four hex digits and forms one UTF-16 code unit; 0041 gives 0x41,
            /// 'A'. Each escape yields one code unit, so a character outside the Basic Multilingual
            /// Plane takes two consecutive escapes.
            /// </summary>
            private bool TryReadUnicodeEscape(out char value)
            {
                value = '\0';
                if (_position + 4 > _text.Length)
                {
                    return false;
                }

                int parsed = 0;
                for (int digit = 0; digit < 4; ++digit)
                {
                    int value4 = HexValue(_text[_position++]);
                    if (value4 < 0)
                    {
                        return false;
                    }

                    // Accumulates the most significant digit first. For A, b, 1, 0 the value runs
                    // 10, 171, 2737, 43792 (0xAB10).
                    parsed = (parsed << 4) + value4;
                }

                value = (char)parsed;
                return true;
            }

            /// <summary>
            /// Skips only space, tab, CR and LF, the four JSON whitespace characters. Any other
            /// Unicode space stops the skip and then fails as an unexpected character.
            /// </summary>
            private void SkipWhitespace()
            {
                while (_position < _text.Length)
                {
                    char character = _text[_position];
                    if (character != ' ' && character != '\t' && character != '\r' && character != '\n')
                    {
                        break;
                    }

                    ++_position;
                }
            }

            /// <summary>
            /// Returns 0 to 15 for a hex digit in either case, or -1 for anything else.
            /// </summary>
            private static int HexValue(char character)
            {
                if (character >= '0' && character <= '9')
                {
                    return character - '0';
                }

                if (character >= 'A' && character <= 'F')
                {
                    return character - 'A' + 10;
                }

                if (character >= 'a' && character <= 'f')
                {
                    return character - 'a' + 10;
                }

                return -1;
            }
        }
    }

    /// <summary>
    /// Gatekeeper for replacing the active allowlist. A candidate is accepted only if it parses and
    /// its generation is strictly greater than the current snapshot's; a null current allows any
    /// valid generation.
    /// </summary>
    public static class InviteAllowlistPolicy
    {
        public static bool TryPrepareCandidate(
            InviteAllowlistSnapshot current,
            byte[] json,
            InviteAllowlistParseLimits limits,
            out InviteAllowlistSnapshot candidate,
            out InviteAllowlistParseError error)
        {
            if (!InviteAllowlistParser.TryParse(json, limits, out candidate, out error))
            {
                return false;
            }

            // Equal generations are rejected too, so sending the same file again yields
            // GenerationNotIncreased.
            if (current != null && candidate.Generation <= current.Generation)
            {
                candidate = null;
                error = InviteAllowlistParseError.GenerationNotIncreased;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the candidate as the new current snapshot. The generation check is repeated
        /// against the current value passed here, which may be newer than the one given to
        /// TryPrepareCandidate. Unlike the try method, a failure here throws.
        /// </summary>
        public static InviteAllowlistSnapshot ApplyPrepared(
            InviteAllowlistSnapshot current,
            InviteAllowlistSnapshot candidate)
        {
            if (candidate == null)
            {
                throw new ArgumentNullException(nameof(candidate));
            }

            if (current != null && candidate.Generation <= current.Generation)
            {
                throw new InvalidOperationException(
                    "Prepared allowlist generation must increase.");
            }

            return candidate;
        }
    }

    /// <summary>
    /// Immutable result of a successful parse. The constructor is internal, so code outside the
    /// assembly gets instances only from the parser. SchemaVersion is fixed at 2, the only version
    /// TryParse accepts.
    /// </summary>
    public sealed class InviteAllowlistSnapshot
    {
        private readonly HashSet<string> _tokens;

        internal InviteAllowlistSnapshot(long generation, string[] tokens)
        {
            SchemaVersion = 2;
            Generation = generation;
            // Copies the tokens into an ordinal set, so later changes to the passed array do not
            // affect lookups, and matching is case-sensitive.
            _tokens = new HashSet<string>(tokens, StringComparer.Ordinal);
        }

        public int SchemaVersion { get; }
        public long Generation { get; }
        public int Count => _tokens.Count;

        public bool Contains(string token)
        {
            // A null token returns false instead of reaching the set.
            return token != null && _tokens.Contains(token);
        }
    }
}
