/*
 * Persists objects as files named key plus ".data" in the cache directory. Writes serialize with
 * the shared BinaryFormatter and reads deserialize with it. Add and Get prepend the current user
 * id to two specific keys, so those values are kept per user. AddAsync and Remove use the key as
 * given. Get returns null when no file exists for the key.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ellavio.DS;
using System.Threading.Tasks;

namespace ellavio.Logic.Utility
{
    /// <summary>
    /// 数据缓存，基于文件系统
    /// </summary>
    public class CacheUtility
    {

        /// <summary>
        /// Resolved once when the class is first used. Every file path is built as this directory,
        /// a slash, the key and ".data".
        /// </summary>
        public static string path = DS.DSHelper.FileHelper.GetCacheDirectory();

        public static BinaryFormatter formatter = new BinaryFormatter();
        /// <summary>
        /// 存储缓存
        /// </summary>
        public static void Add(string key, object obj)
        {
            // For these two keys, a user id of 42 turns "ISVOICEKEY" into the file
            // "42ISVOICEKEY.data". Get applies the same rule, so both must change together. The id
            // comes from UserInfo, which reads its own cache entry under a different key.
            if (key.Equals("ISSHOCKKEY") || key.Equals("ISVOICEKEY"))
            {
                key = UserInfo.GetUserId() + key;
            }
            byte[] bt = ObjectToBytes(obj);
            using (FileStream fs = new FileStream(path + "/" + key + ".data", FileMode.OpenOrCreate, FileAccess.Write))
            {
                fs.Write(bt, 0, bt.Length);
            }
        }

        /// <summary>
        /// 异步存储
        /// </summary>
        public async static Task AddAsync(string key, object obj)
        {
            byte[] bt = ObjectToBytes(obj);
            string filepath = path + "/" + key + ".data";
            using (FileStream fs = new FileStream(filepath, FileMode.OpenOrCreate, FileAccess.Write))
            {
                await fs.WriteAsync(bt, 0, bt.Length);
            }
        }

        /// <summary>
        /// 获取缓存
        /// </summary>
        public static object Get(string key)
        {
            if (key.Equals("ISSHOCKKEY") || key.Equals("ISVOICEKEY"))
            {
                key = UserInfo.GetUserId() + key;
            }

            string fileName = path + "/" + key + ".data";
            if (File.Exists(fileName))
            {
                byte[] bt = File.ReadAllBytes(fileName);
                // Returns whatever object graph was serialized; callers cast it to the type they
                // expect, as UserInfo and ChatCache do.
                return formatter.Deserialize(new MemoryStream(bt));
            }

            return null;
        }

        /// <summary>
        /// 删除缓存
        /// </summary>
        public static void Remove(string key)
        {
            string fileName = path + "/" + key + ".data";
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// 将对象序列化为二进制类型
        /// </summary>  
        /// <param name="obj">对象</param>  
        /// <returns>二进制</returns>   
        public static byte[] ObjectToBytes(object obj)
        {
            // Serializes the whole object graph into memory before Add opens any file, so a
            // serialization error leaves the target file untouched.
            using (MemoryStream ms = new MemoryStream())
            {
                formatter.Serialize(ms, obj);
                return ms.GetBuffer();
            }
        }
    }
}
