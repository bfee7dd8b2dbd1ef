/*
 * Recursive-descent parser over JsonReader tokens that produces JsonData, JsonArray or scalar
 * values. Each Parse method starts with the current token on the value's first token and leaves it
 * on the value's last token. The constructor reads one token and parses a single value; any text
 * after that value is never read. Structural errors go through reader.ParseError, which throws.
 */
namespace BELROREL.DICOMSDK.ServiceBusMessage.Json
{
    //封装暂时不支持处理浮点数
    public class JsonDecoder
    {
        private JsonReader reader;
        private JsonToken token;
        public object value { get; private set; }
        public JsonDecoder(string jsonString)
        {
            reader = new JsonReader(jsonString);
            NextToken();
            value = ParseValue();
        }
        /// <summary>
        /// Advances the reader shared by all Parse methods and records the new current token.
        /// </summary>
        public JsonToken NextToken()
        {
            token = reader.GetNextToken();
            return token;
        }

        /// <summary>
        /// Tokens that cannot start a value give null instead of an error; a bare word such as abc
        /// as the whole input leaves value null.
        /// </summary>
        private object ParseValue()
        {
            switch (token.type)
            {
                case JsonTokenType.LEFT_BRACE:
                    return ParseObject();
                case JsonTokenType.LEFT_BRACKET:
                    return ParseArray();
                case JsonTokenType.TRUE:
                case JsonTokenType.FALSE:
                case JsonTokenType.NULL:
                case JsonTokenType.STRING:
                case JsonTokenType.NUMBER:
                    return token.value;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Entered on '['; an immediate ']' gives an empty array. For [1,2] the loop adds 1, steps
        /// over the comma, adds 2, then stops at ']'.
        /// </summary>
        private JsonArray ParseArray()
        {
            var jsonArray = new JsonArray();
            NextToken();
            if (token.type == JsonTokenType.RIGHT_BRACKET)
            {
                return jsonArray;
            }
            while (true)
            {
                jsonArray.Add(ParseValue());
                // This step is needed because the value's parser leaves the token on the value's
                // own last token.
                NextToken();
                if (token.type == JsonTokenType.RIGHT_BRACKET)
                {
                    break;
                }
                if (token.type == JsonTokenType.COMMA)
                {
                    NextToken();
                }
                else
                {
                    reader.ParseError("Should be ] or , but found " + token.value);
                    return null;
                }
            }
            return jsonArray;
        }



        /// <summary>
        /// Entered on '{'; keys must be STRING tokens. A repeated key overwrites the earlier one
        /// through the JsonData indexer, so the last value wins.
        /// </summary>
        private JsonData ParseObject()
        {
            var jsonObject = new JsonData();
            NextToken();
            if (token.type == JsonTokenType.RIGHT_BRACE)
            {
                return jsonObject;
            }
            while (true)
            {
                if (token.type == JsonTokenType.STRING)
                {
                    string key = token.value.ToString();
                    NextToken();
                    if (token.type != JsonTokenType.COLON)
                    {
                        reader.ParseError("Should be : , but found " + token.value);
                        return null;
                    }
                    NextToken();
                    // After the colon, the next token is the value's first token, which is what
                    // ParseValue expects.
                    jsonObject[key] = ParseValue();
                    NextToken();
                    if (token.type == JsonTokenType.RIGHT_BRACE)
                    {
                        break;
                    }
                    if (token.type == JsonTokenType.COMMA)
                    {
                        NextToken();
                    }
                    else
                    {
                        reader.ParseError("Should be } or , but found " + token.value);
                        return null;
                    }
                }
                else
                {
                    reader.ParseError("Should be string , but found " + token.value + " type:" + token.type);
                    return null;
                }
            }
            return jsonObject;
        }
    }
}
