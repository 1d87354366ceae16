/*
 * Keeps objects in a static dictionary for the lifetime of the process, keyed by string. Add
 * overwrites any existing value, Get returns null for a missing key, and Remove ignores missing
 * keys. SelectImagePageName is stored in the same dictionary under a fixed key and reads as an
 * empty string until a string is set.
 */
using System;
using System.Collections.Generic;

namespace ellavio.Logic.Utility
{
    public class MemoryCacheUtility
    {
        //内存缓存容器
        private static Dictionary<string, object> cache = new Dictionary<string, object> { };

        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <param name="key">缓存KEY</param>
        /// <param name="obj">缓存object</param>
        public static void Add(string key, object obj)
        {
            cache[key] = obj;
        }

        /// <summary>
        /// 获取指定缓存
        /// </summary>
        public static object Get(String key)
        {
            object obj = null;
            cache.TryGetValue(key, out obj);
            return obj;
        }

        /// <summary>
        /// 删除缓存
        /// </summary>
        /// <param name="key">要删除的缓存</param>
        public static void Remove(string key)
        {
            cache.Remove(key);
        }

        private static string _SelectImagePageName = "_SelectImagePageName";
        public static string SelectImagePageName {
            get
            {
                var t = Get(_SelectImagePageName);
                if (t != null && t is string) 
                    return (string)t;
                return string.Empty;
            }
            set {
                Add(_SelectImagePageName,value);
            }
        }
    }
}
