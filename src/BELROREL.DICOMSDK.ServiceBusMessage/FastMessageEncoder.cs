/*
 * Builds the text of a flat JSON object by hand. Each Set overload formats one "key" : value
 * fragment, starts it with CRLF and two spaces, and appends it to m_arMessage in call order.
 * ToString joins the fragments with commas and wraps them in braces. Keys are written without
 * escaping, and repeated keys are not merged, so setting a key twice emits both entries. String
 * values have only backslash, slash and double quote escaped.
 */
using System.Collections.Generic;
using System.Text;

namespace BELROREL.DICOMSDK.ServiceBusMessage
{
    public class FastMessageEncoder
    {
        /// <summary>
        /// One preformatted fragment per Set call, kept in insertion order; Count reports how many
        /// there are.
        /// </summary>
        protected List<string> m_arMessage;
        public FastMessageEncoder()
        {
            m_arMessage = new List<string>();
        }
        /// <summary>
        /// 索引器的方式Set
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public object this[string Key]
        {
            // Dispatches on the exact runtime type. Any other type, such as double or DateTime, is
            // ignored without error, and a null value throws NullReferenceException from GetType.
            set
            {
                //数值类型
                var type = value.GetType();
                if (type == typeof(int))
                {
                    this.Set(Key, (int)value);
                    return;
                }
                if (type == typeof(uint))
                {
                    // Unchecked cast: a uint of 3000000000 is stored as -1294967296.
                    this.Set(Key, (int)(uint)value);
                    return;
                }
                if (type == typeof(ushort))
                {
                    // The ushort widens implicitly, so it goes to Set(string, int).
                    this.Set(Key, (ushort)value);
                    return;
                }
                if (type == typeof(long))
                {
                    // Keeps only the low 32 bits: 4294967297 is written as 1.
                    this.Set(Key, (int)(long)value);
                    return;
                }
                if (type == typeof(ulong))
                {
                    // Same 32-bit truncation as the long case.
                    this.Set(Key, (int)(ulong)value);
                    return;
                }
                if (type == typeof(bool))
                {
                    this.Set(Key, (bool)value);
                    return;
                }
                if (type == typeof(string))
                {
                    this.Set(Key, value.ToString());
                    return;
                }
                if (type == typeof(string[]))
                {
                    this.Set(Key, (string[])value);
                    return;
                }
                return;
            }
        }

        /// <summary>
        /// 返回当前存在的属性数量
        /// </summary>
        public int Count { get { return m_arMessage.Count; } }
        /// <summary>
        /// 获取Key的字符串
        /// </summary>
        /// <param name="strValue"></param>
        /// <param name="key"></param>
        public void Set(string key, string strValue)
        {
            // Backslashes are doubled first, so the backslashes added by the next two replacements
            // are not doubled again; for example a"b becomes a\"b. A null string gives an empty
            // builder, which writes "".
            StringBuilder str_value = new StringBuilder(strValue);
            str_value.Replace("\\", "\\\\");
            str_value.Replace("/", "\\/");
            str_value.Replace("\"", "\\\"");
            StringBuilder message = new StringBuilder();
            //        给Message添加\r\n和两个空格
            message.Append('\r').Append('\n').Append(' ').Append(' ');
            message.Append('\"').Append(key).Append('\"');
            message.Append(' ').Append(':').Append(' ');
            message.Append('\"').Append(str_value).Append('\"');
            m_arMessage.Add(message.ToString());
        }
        /// <summary>
        /// 获取Key 的字符串数组
        /// </summary>
        /// <param name="strValues"></param>
        /// <param name="key"></param>
        public void Set(string key, string[] strValues)
        {
            // Writes one array fragment. For key k and values a, b the result is CRLF, two spaces,
            // "k" :  [  "a"  , CRLF "b"  ]. An empty array leaves only spaces between the
            // brackets.
            StringBuilder str_value_array = new StringBuilder();
            foreach (string strV in strValues)
            {
                StringBuilder str_value = new StringBuilder(strV);
                //"\\"
                str_value.Replace("\\", "\\\\");
                //"/"
                str_value.Replace("/", "\\/");
                //"\""
                str_value.Replace("\"", "\\\"");
                if (str_value_array.Length > 0)
                {
                    str_value_array.Append(' ').Append(',').Append(' ').Append('\r').Append('\n');
                }
                str_value_array.Append(' ').Append('\"').Append(str_value).Append('\"').Append(' ');
            }
            StringBuilder message = new StringBuilder();
            //        给Message添加\r\n和两个空格
            message.Append('\r').Append('\n').Append(' ').Append(' ');
            message.Append('\"').Append(key).Append('\"');
            message.Append(' ').Append(':').Append(' ');
            //添加[  数组]
            message.Append(' ').Append('[').Append(' ').Append(str_value_array).Append(' ').Append(']').Append(' ');
            // 加入列表
            m_arMessage.Add(message.ToString());
        }
        public void Set(string key, int Value)
        {
            StringBuilder message = new StringBuilder();
            //        给Message添加\r\n和两个空格
            message.Append('\r').Append('\n').Append(' ').Append(' ');
            message.Append('\"').Append(key).Append('\"');
            message.Append(' ').Append(':').Append(' ');
            message.Append(Value);
            m_arMessage.Add(message.ToString());
        }
        public void Set(string key, bool value)
        {
            var message = new StringBuilder();
            //        给Message添加\r\n和两个空格
            message.Append('\r').Append('\n').Append(' ').Append(' ');
            // bool.ToString gives True or False; lowering it yields the JSON literals true and
            // false.
            message.Append('\"').Append(key).Append('\"').Append(' ').Append(':').Append(' ').Append(value.ToString().ToLower());
            m_arMessage.Add(message.ToString());
        }
        /// <summary>
        /// 构建ToString 每个Key-Value键值对
        /// </summary>
        /// <returns></returns>
        public string ToStringOfElement()
        {
            StringBuilder message = new StringBuilder();
            for (int i = 0; i < m_arMessage.Count; i++)
            {
                string keyvalue = m_arMessage[i];
                if (i > 0)
                {
                    message.Append(',');
                }
                message.Append(keyvalue);
            }
            return message.ToString();
        }
        /// <summary>
        /// 打印json的ostreamString 字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (m_arMessage.Count <= 0) return "";
            StringBuilder message = new StringBuilder();
            message.Append('\r').Append('\n').Append('{').Append('\r').Append('\n');
            message.Append(ToStringOfElement());
            message.Append('\r').Append('\n').Append('}').Append('\r').Append('\n');
            return message.ToString();
        }
    };
}
