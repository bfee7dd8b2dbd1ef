/*
 * Character-level scanner. JsonReader keeps the current character twice: as the int from
 * StringReader (ch, -1 at end of input) and as a one-character string (chStr). GetNextToken skips
 * whitespace and turns the next run of characters into a JsonToken. The constructor reads the
 * first character ahead, so each method inspects the current character before consuming it.
 * JsonToken and JsonTokenType define the token shape that JsonDecoder switches on.
 */
using System;
using System.IO;

namespace BELROREL.DICOMSDK.ServiceBusMessage.Json
{
    //JsonReader封装json字符串的迭代Toke，使用NextChar()获取Json串的下一个字符除去空白字符  思路为：
    //1.构造JsonReader(jsonString)，获取Json串的下一个字符，判断 如果{则添加新的JsonData，
    //2.遇到{ 新建JsonData 子，如果遇到[ 新建数组, 如果遇到key 添加到JsonData值，添加到数值或末尾


    public class JsonReader
    {
        //json String
        private string jsonString;
        /// <summary>
        /// Counts characters consumed, so it is one past the current character's index; ParseError
        /// reports it.
        /// </summary>
        private int loc;
        private int ch;
        private string chStr;
        /// <summary>
        /// Used to give chStr the value "" once the end is passed, while ch becomes -1.
        /// </summary>
        private int maxLen;
        private StringReader reader;

        public JsonReader(string s)
        {
            jsonString = s;
            maxLen = jsonString.Length;
            reader = new StringReader(s);
            loc = 0;
            NextChar();
        }
        /// <summary>
        /// At end of input ch is -1, which falls to ReadLiteral and yields UNKNOW with an empty
        /// word.
        /// </summary>
        public JsonToken GetNextToken()
        {
            JsonToken token = new JsonToken();
            SkipWhite();
            switch (ch)
            {
                case '{':
                    token.type = JsonTokenType.LEFT_BRACE;
                    token.value = "{";
                    NextChar();
                    break;
                case '}':
                    token.type = JsonTokenType.RIGHT_BRACE;
                    token.value = "}";
                    NextChar();
                    break;
                case '[':
                    token.type = JsonTokenType.LEFT_BRACKET;
                    token.value = "[";
                    NextChar();
                    break;
                case ']':
                    token.type = JsonTokenType.RIGHT_BRACKET;
                    token.value = "]";
                    NextChar();
                    break;
                case ':':
                    token.type = JsonTokenType.COLON;
                    token.value = ":";
                    NextChar();
                    break;
                case ',':
                    token.type = JsonTokenType.COMMA;
                    token.value = ",";
                    NextChar();
                    break;
                case '\"':
                    token = ReadString();
                    break;
                default:
                    // A digit or minus starts a number; anything else is read as a lowercase word.
                    if (IsDigit(ch) || ch == '-')
                        token = ReadNumber();
                    else
                        token = ReadLiteral();
                    break;
            }
            return token;
        }
        //获取jsonToken
        public JsonToken ReadString()
        {
            JsonToken token = new JsonToken();
            token.type = JsonTokenType.STRING;
            string jsonStr = "";
            NextChar(); //Skip is \"
            while (ch != '\"' && ch != -1) //not is \"
            {
                if (ch == '\\')
                {
                    NextChar();
                    switch (ch)
                    {
                        case 'b': chStr = "\b"; break;
                        case 'f': chStr = "\f"; break;
                        case 'n': chStr = "\n"; break;
                        case 'r': chStr = "\r"; break;
                        case 't': chStr = "\t"; break;
                        case 'u':
                            string hex = "";
                            for (int i = 0; i < 4; i++)
                            {
                                NextChar();
                                hex += chStr;
                            }
                            chStr = ((char)Convert.ToInt32(hex, 16)).ToString();
                            break;
                    }
                }
                jsonStr += chStr;
                NextChar();
            }
            NextChar(); // Skip \'"'
            //记录token串
            token.value = jsonStr;
            return token;
        }
        /// <summary>
        /// Collects only the letters a to z. A character outside that range is not consumed, so the
        /// result is UNKNOW with an empty word, and the next call sees the same character again.
        /// </summary>
        public JsonToken ReadLiteral()
        {
            string word = "";
            while (ch >= 'a' && ch <= 'z')
            {
                word += chStr;
                NextChar();
            }
            switch (word)
            {
                case "true":
                    return new JsonToken(JsonTokenType.TRUE, true);
                case "false":
                    return new JsonToken(JsonTokenType.FALSE, false);
                case "null":
                    return new JsonToken(JsonTokenType.NULL, null);
            }
            return new JsonToken(JsonTokenType.UNKNOW, word);
        }
        /// <summary>
        /// Reads an optional minus, then digits only; with "1.5" it reads 1 and leaves '.' for the
        /// next token. If int.Parse fails, for example on a lone "-" or a value above 2147483647,
        /// the method returns null instead of a token.
        /// </summary>
        public JsonToken ReadNumber()
        {
            JsonToken token = new JsonToken();
            token.type = JsonTokenType.NUMBER;
            string number = "";
            if (ch == '-')
            {
                number += chStr;
                NextChar();
            }
            while (IsDigit(ch))
            {
                number += chStr;
                NextChar();
            }
            //解析成number
            try
            {
                token.value = int.Parse(number);
                return token;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool IsDigit(int value)
        {
            return value >= '0' && value <= '9';
        }
        /// <summary>
        /// Throws a plain Exception whose message includes the consumed-character count and the
        /// whole input string.
        /// </summary>
        public void ParseError(string msg)
        {
            throw new Exception(msg + " loc:" + loc + " json:" + jsonString);
        }
        /// <summary>
        /// ch and chStr advance together, so every reader method can test ch and append chStr.
        /// </summary>
        private int NextChar()
        {
            ch = reader.Read();
            chStr = (loc < maxLen) ? jsonString.Substring(loc++, 1) : "";
            return ch;
        }
        private void SkipWhite()
        {
            while (IsWhiteSpace(ch))
                NextChar();
        }
        private bool IsWhiteSpace(int ch)
        {
            return ch == 1 || ch == '\t' || ch == '\n' || ch == '\r' || ch == ' ';
        }
    }

    /// <summary>
    /// value holds the punctuation text for symbols, the decoded string for STRING, an int for
    /// NUMBER, a bool for TRUE or FALSE, null for NULL, and the raw word for UNKNOW.
    /// </summary>
    public class JsonToken
    {
        public JsonTokenType type;
        public object value;
        public JsonToken() { }
        public JsonToken(JsonTokenType type, object value)
        {
            this.type = type;
            this.value = value;
        }
    }
    public enum JsonTokenType
    {
        /// <summary>
        /// Returned for unrecognised words and at end of input.
        /// </summary>
        UNKNOW,
        COMMA,
        LEFT_BRACE,
        RIGHT_BRACE,
        LEFT_BRACKET,
        RIGHT_BRACKET,
        COLON,
        TRUE,
        FALSE,
        NULL,
        STRING,
        NUMBER,
    }
}
