/*
 * The containers the Json.JsonDecoder parser builds: JsonArray holds values by position and
 * JsonData holds them by key. Each overrides only its own indexer from JsonValue, so using the
 * other kind of indexer throws InvalidOperationException.
 */
using System.Collections.Generic;

namespace BELROREL.DICOMSDK.ServiceBusMessage.Json
{
    //对于Json编码有以下简单的规则 
    //Object: {"key":"values",{"key":"value},{"key":{arr:[1,1]}}}
    public class JsonArray : JsonValue, IEnumerable<object>
    {
        /// <summary>
        /// Elements are the parsed values themselves: strings, ints, bools, null, or nested
        /// JsonData and JsonArray.
        /// </summary>
        private List<object> mData;

        public JsonArray()
        {
            mData = new List<object>();
        }

        public override object this[int index]
        {
            get { return mData[index]; }
            set { mData[index] = value; }
        }
        public void Add(object value) { mData.Add(value); }
        public void Insert(int index, object item) { mData.Insert(index, item); }
        public bool Remove(object item) { return mData.Remove(item); }
        public IEnumerator<object> GetEnumerator()
        {
            return mData.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class JsonData : JsonValue
    {
        private Dictionary<string, object> mData;
        /// <summary>
        /// Parses the whole string and returns the root value, which may be JsonData, JsonArray or
        /// a scalar. Parse errors escape as the Exception thrown by ParseError.
        /// </summary>
        public static object decode(string s)
        {
            var decoder = new JsonDecoder(s);
            return decoder.value;
        }
        public JsonData()
        {
            mData = new Dictionary<string, object>();
        }
        /// <summary>
        /// A missing key reads as "" rather than null, so an absent key looks the same as an empty
        /// string value. Setting a key that exists overwrites it.
        /// </summary>
        public override object this[string key]
        {
            get
            {
                if (mData.ContainsKey(key))
                {
                    return mData[key];
                }
                return "";
            }
            set
            {
                mData[key] = value;
            }
        }
    }
}
