/*
 * Generic wrapper that uses Newtonsoft.Json to turn a JSON array into a List<T> once, at
 * construction; GetJsonValue and Count read that list directly.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELROREL.DICOMSDK.ServiceBusMessage
{
    //json解包类 用法 通过反序列了包中的json数组解出所有的数据
    public class JsonDecoder<T>
    {
        private readonly List<T> _values;
        public JsonDecoder(string jsonString)
        {
            _values = JsonConvert.DeserializeObject<List<T>>(jsonString);
        }

        public List<T> GetValue()
        {
            return _values;
        }

        public T GetJsonValue(int key)
        {
            return _values[key];
        }
        public int Count { get { return _values.Count; } }
    }
}
