using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using ellavio.Logic.Utility;
using ellavio.Model.Dynamic;

namespace ellavio.Logic.Dynamic
{
    /// <summary>
    /// 动态数据缓存
    /// </summary>
    class DynamicDataCache
    {
        /// <summary>
        /// 保存动态列表
        /// </summary>
        /// <param name="data"></param>
        public void SaveDynamicList(System.Collections.ObjectModel.ObservableCollection<DynamicMessage> data)
        {
            // Replaces the whole cached list. An empty collection stores "[]", which
            // GetDynamicList reads back as an empty list.
            JArray jarray = new JArray();
            for (int i = 0; i < data.Count; i++)
            {
                jarray.Add(ObjectToJson(data[i]));

            }
            CacheUtility.Add("DYNAMIC_LIST_CACAHE", jarray.ToString());



        }
        /// <summary>
        /// 获取动态列表
        /// </summary>
        /// <returns></returns>
        public List<DynamicMessage> GetDynamicList()
        {
            string d = (string)CacheUtility.Get("DYNAMIC_LIST_CACAHE");
            if (d != null && d.Length > 0)
            {
                return JArray.Parse(d).ToObject<List<DynamicMessage>>();
            }

            // Returns null, not an empty list, when nothing or an empty string is cached.
            return null;
        }

        /// <summary>
        /// 保存动态
        /// </summary>
        /// <param name="content"></param>
        /// <param name="link"></param>
        /// <param name="dic"></param>
        public void SavePubilsh(string content, string link, Dictionary<string, string> dic)
        {
            // Keys in dic must differ from "content", "link" and each other, because JObject.Add
            // throws on a duplicate property name.
            JObject jo = new JObject();
            jo.Add("content", content);
            jo.Add("link", link);
            foreach (KeyValuePair<string, string> kvp in dic)
            {
                jo.Add(kvp.Key, kvp.Value);
            }

            CacheUtility.Add("DYNAMIC_PUBLISH_CACAHE", jo.ToString());
 
        }

        public void ClearPublish()
        {
            // Stores an empty string instead of removing the key. GetPubilsh treats that as no
            // draft and returns an empty object.
            CacheUtility.Add("DYNAMIC_PUBLISH_CACAHE", "");
        }

        /// <summary>
        /// 获取动态缓存
        /// </summary>
        /// <returns></returns>
        public JObject GetPubilsh()
        {
            JObject jo = new JObject();
            string news = (string)CacheUtility.Get("DYNAMIC_PUBLISH_CACAHE");
            if (news != null && news.Length > 0)
            {
                return JObject.Parse(news);
               
            }
            return jo;
        }


     

        /// <summary>
        /// Stores every public property as its ToString() text, and null stays null. Only zanlist
        /// is kept as a nested array; any other object-valued property becomes its ToString() text.
        /// </summary>
        JObject ObjectToJson(object obj)
        {
            JObject jsonObj = new JObject();
            var properties = obj.GetType().GetProperties();
            foreach (var p in properties)
            {
                if (p.Name == "zanlist")
                {
                    jsonObj.Add(p.Name, ListToJArray(((DynamicMessage)obj).zanlist));
                }
                else
                {
                    jsonObj.Add(p.Name, p.GetValue(obj)?.ToString());
                }

            }
            return jsonObj;
        }



        JArray ListToJArray(List<ZanList> list)
        {
            JArray jarray = new JArray();
            for (int i=0;i< list.Count;i++)
            {
                jarray.Add(ObjectToJson(list[i]));
            }
            return jarray;

        }

    }
}
