/*
 * Stores news-related data as JSON or plain strings through CacheUtility under fixed keys. Article
 * details live in one JSON array and are looked up by id; a lookup is valid only while uptime and
 * likecount still match the list item, and stale entries are evicted. Objects are flattened by
 * reflection into JSON with every property value turned into a string, and read back with
 * ToObject. Most getters return null or an empty list when nothing is stored. Corrupt cached JSON
 * makes JArray.Parse throw to the caller.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using ellavio.Logic.Utility;
using ellavio.Model.View;

namespace ellavio.Logic.news
{
    class NewsDataCache
    {
        /// <summary>
        /// 全部
        /// </summary>
        public const string AllClass = "AllClass";
        /// <summary>
        /// 本地
        /// </summary>
        public const string SelfClass = "SelfClass";
        /// <summary>
        /// 推荐
        /// </summary>
        public const string RecommandClass = "RecommandClass";
        /// <summary>
        /// 声音类型
        /// </summary>
        public const string Type_Voice = "voice";

        /// <summary>
        /// 图集（数据与新闻一样）
        /// </summary>
        public const string Type_Tuji = "tuji";
        /// <summary>
        /// Keeps a comma-separated id list. A positive addAid is appended to the caller's current
        /// list with no duplicate check, so "3,7" and 9 give "3,7,9"; a non-positive id stores the
        /// data as given.
        /// </summary>
        public void SaveAddArticleFigureUp(string data,int addAid)
        {
            if (addAid > 0)
            {
                data = data + "," + addAid;
            }
            CacheUtility.Add("ARTICLEFIGUREUP_V2", data);
        }
        public void SaveDelArticleFigureUp(string data,int DelAid)
        {
            if (DelAid > 0)
            {
                // Wrapping both the list and the id in commas matches whole ids only, so removing
                // 7 cannot hit 17. Removing 7 from "3,7,9" finds index 2 in ",3,7,9,", and
                // Remove(1, 2) drops ",7" to give "3,9". Removing 3 gives index 0, where Remove(0,
                // 2) drops "3," to give "7,9". Only the first match is removed, and an id that is
                // not found (-1) leaves the data unchanged.
                int index = ("," + data + ",").IndexOf("," + DelAid + ",");
                if (index > 0)
                {
                    data=data.Remove(index-1, (""+DelAid).Length+1);
                }else if (index == 0)
                {
                    data = data.Remove(index, (""+DelAid).Length+1);

                }
            }
            CacheUtility.Add("ARTICLEFIGUREUP_V2", data);

        }

        public string GetArticleFigureUp()
        {
            // Empty and missing values both come back as null.
            string data = (string)CacheUtility.Get("ARTICLEFIGUREUP_V2");
            if (data != null && data.Length>0)
            {
                return data;

            }
            return null;
        }

        /// <summary>
        /// 保存新闻内容
        /// </summary>
        /// <param name="article"></param>
        public void SaveNewsDetailCache(Article article)
        {


            JArray jarray = null;

            string newsInfo = (string)CacheUtility.Get("NEWDETAILINFO_V2");
            if (newsInfo != null && newsInfo.Length > 0)
            {
                jarray = JArray.Parse(newsInfo);
                if (jarray != null)
                {
                    // Any earlier entry with the same id is removed first, so each article appears
                    // at most once and the newest copy goes to the end. The break is required
                    // because changing the JArray while the foreach goes on would invalidate its
                    // enumerator.
                    foreach (JObject jo in jarray)
                    {
                        Article ar = jo.ToObject<Article>();
                        if (ar.id == article.id)
                        {
                            jarray.Remove(jo);
                            break;

                        }
                    }

                }

            }

            if (jarray == null)
            {
                jarray = new JArray();
            }
            //转为jarray

            jarray.Add(ArticleToJson(article));


            CacheUtility.Add("NEWDETAILINFO_V2", jarray.ToString());

        }

        /// <summary>
        /// 获取新闻详细
        /// </summary>
        public Article GetNewsDetailCache(NewsListItem nl)
        {
            JArray jarray = null;

            string newsInfo = (string)CacheUtility.Get("NEWDETAILINFO_V2");
            if (newsInfo != null && newsInfo.Length > 0)
            {
                jarray = JArray.Parse(newsInfo);
                if (jarray != null)
                {
                    foreach (JObject jo in jarray)
                    {
                        Article ia = jo.ToObject<Article>();
                        if (ia.id == nl.id)
                        {
                            // A cached article is used only if both uptime and likecount still
                            // equal the list item's values. Otherwise the entry is removed, the
                            // array is saved back, and null is returned so the caller reloads.
                            // Returning at once also avoids going on with the loop after the array
                            // has been changed.
                            if (ia.uptime == nl.uptime&&ia.likecount==nl.likecount)
                            {
                                return jo.ToObject<Article>();
                            }
                            else
                            {
                                jarray.Remove(jo);
                                CacheUtility.Add("NEWDETAILINFO_V2", jarray.ToString());
                                //删除过期的
                                return null;

                            }

                        }

                    }
                    return null;
                }
            }


            return null;
        }

        public void DelNewsDetailCache(int id)
        {
            JArray jarray = null;

            string newsInfo = (string)CacheUtility.Get("NEWDETAILINFO_V2");
            if (newsInfo != null && newsInfo.Length > 0)
            {
                jarray = JArray.Parse(newsInfo);
                if (jarray != null)
                {
                    foreach (JObject jo in jarray)
                    {
                        // The array is rewritten only when a matching id is found, and the loop
                        // stops at that first match for the same enumerator reason as in
                        // SaveNewsDetailCache.
                        if (jo.ToObject<Article>().id == id)
                        {
                            jarray.Remove(jo);

                            CacheUtility.Add("NEWDETAILINFO_V2", jarray.ToString());
                            break;

                        }

                    }
                }

            }


        }

        public void ClearNewsDetailCache()
        {
            CacheUtility.Remove("NEWDETAILINFO_V2");
        }


       


        /// <summary>
        /// Writes every public property under its own name, with values passed through ToString and
        /// nulls kept as JSON nulls. Numbers and other types are therefore stored as strings, and
        /// reading them back depends on ToObject converting those strings to the property types.
        /// </summary>
        JObject ArticleToJson(Article article)
        {
            JObject jsonObj = new JObject();
            var properties = article.GetType().GetProperties();
            foreach (var p in properties)
            {
                jsonObj.Add(p.Name, p.GetValue(article)?.ToString());
            }
            return jsonObj;
        }



        /// <summary>
        /// Works the same way as ArticleToJson for any object; the class and fast-news lists use
        /// it.
        /// </summary>
        JObject ObjectToJson(object obj)
        {
            JObject jsonObj = new JObject();
            var properties = obj.GetType().GetProperties();
            foreach (var p in properties)
            {
                jsonObj.Add(p.Name, p.GetValue(obj)?.ToString());
            }
            return jsonObj;
        }


        /// <summary>
        /// 保存搜索历史记录
        /// </summary>
        /// <param name="jarray"></param>
        public void SaveNewsSearchKey(JArray jarray)
        {
            CacheUtility.Add("SEARCHHISTORY_V2", jarray.ToString());
        }


        /// <summary>
        /// 获取搜索历史记录
        /// </summary>
        /// <returns></returns>
        public JArray GetNewsSearchKey()
        {
            JArray jarray = null;
            // Returns null, not an empty array, when no history has been stored.
            string news = (string)CacheUtility.Get("SEARCHHISTORY_V2");
            if (news != null && news.Length > 0)
            {
                jarray = JArray.Parse(news);

            }
            return jarray;
        }




        /// <summary>
        /// 保存分类
        /// </summary>
        public void SaveAllClass(List<ClassItem> data,string type)
        {


            JArray jarray = new JArray();
            for (int i = 0; i < data.Count; i++)
            {
                jarray.Add(ObjectToJson(data[i]));

            }
            CacheUtility.Add("ALLCLASS_CACAHE_"+type, jarray.ToString());

        }

        /// <summary>
        /// 获取分类
        /// </summary>
        /// <returns></returns>
        public List<ClassItem> GetAllClass(string type)
        {
            string newsaClass = (string)CacheUtility.Get("ALLCLASS_CACAHE_"+type);
            if (newsaClass != null && newsaClass.Length > 0)
            {
                var list = JArray.Parse(newsaClass).ToObject<List<ClassItem>>();
                // An empty stored list is reported as null, the same as a missing key, so callers
                // only need to check for null.
                if (list == null || list.Count == 0)
                {
                    return null;
                }
                return list;
            }

            return null;
        }



        /// <summary>
        /// 保存频道的分类
        /// </summary>
        public void SaveArticleAllClass(System.Collections.ObjectModel.ObservableCollection<object> data, int tid)
        {
            JArray jarray = new JArray();
            int i = 0;
            // For tid 0 the first two entries of the collection are skipped. In every case, only
            // NewsListItem entries are saved and other objects in the mixed list are dropped.
            if (tid == 0)
            {
                i = 2;
            }
            for (; i < data.Count; i++)
            {
                if (data[i] is NewsListItem)
                {
                    jarray.Add(ObjectToJson((NewsListItem)data[i]));
                }

            }
            // Uses the same key prefix as SaveVoiceOrTujiClass, so a tid and a type string that
            // produce the same suffix share one cache entry.
            CacheUtility.Add("ARTICLE_ALLCLASS_CACAHE_" + tid.ToString(), jarray.ToString());



        }

        /// <summary>
        /// 保存频道的分类
        /// </summary>
        public void SaveArticleAllClass(System.Collections.ObjectModel.ObservableCollection<NewsListItem> data, int tid)
        {
            JArray jarray = new JArray();
            for (int i = 0; i < data.Count; i++)
            {
                if (data[i] != null)
                {
                    jarray.Add(ObjectToJson(data[i]));
                }

            }
            CacheUtility.Add("ARTICLE_ALLCLASS_CACAHE_" + tid.ToString(), jarray.ToString());



        }

        /// <summary>
        /// 获取频道的分类
        /// </summary>
        /// <returns></returns>
        public List<NewsListItem> GetArticleAllClass(int tid)
        {
            string news = (string)CacheUtility.Get("ARTICLE_ALLCLASS_CACAHE_" + tid.ToString());
            if (news != null && news.Length > 0)
            {
                // Unlike GetAllClass, a missing entry here gives an empty list, not null.
                return JArray.Parse(news).ToObject<List<NewsListItem>>();
            }

            return new List<NewsListItem>();
        }

        /// <summary>
        /// 保存声音或图集列表
        /// </summary>
        /// <param name="data"></param>
        /// <param name="type"></param>
        public void SaveVoiceOrTujiClass(List<NewsListItem> data, string type)
        {
            JArray jarray = new JArray();
            for (int i = 0; i < data.Count; i++)
            {
                if (data[i] != null)
                {
                    jarray.Add(ObjectToJson(data[i]));
                }

            }
            // The type is normally Type_Voice or Type_Tuji, which gives keys such as
            // "ARTICLE_ALLCLASS_CACAHE_voice".
            CacheUtility.Add("ARTICLE_ALLCLASS_CACAHE_" + type, jarray.ToString());

        }


        /// <summary>
        /// 获取声音或图集
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<NewsListItem> GetVoiceOrTujiClass(string type)
        {
            string news = (string)CacheUtility.Get("ARTICLE_ALLCLASS_CACAHE_" + type);
            if (news != null && news.Length > 0)
            {
                return JArray.Parse(news).ToObject<List<NewsListItem>>();
            }

            return new List<NewsListItem>();
        }


        /// <summary>
        /// 保存新闻快讯
        /// </summary>
        public void SaveNewsFast(System.Collections.ObjectModel.ObservableCollection<object> data)
        {
            JArray jarray = new JArray();
            for (int i = 0; i < data.Count; i++)
            {
                jarray.Add(ObjectToJson(data[i]));

            }
            // AddAsync is called without waiting for it, so this method can return before the
            // write finishes.
            CacheUtility.AddAsync("NEWSFASTCACHE", jarray.ToString());

           
        }


        /// <summary>
        /// 获取新闻快讯
        /// </summary>
        /// <returns></returns>
        public List<object> GetNewsFast()
        {
            string news = (string)CacheUtility.Get("NEWSFASTCACHE");
            if (news != null && news.Length > 0)
            {
                List<object> vList = new List<object>();
                var array = JArray.Parse(news);
                foreach (JObject jsonVal in array)
                {
                    // The saved list mixes two kinds of items, and the presence of a dtDay
                    // property, even one with a null value, decides which type each entry is
                    // rebuilt as.
                    if (jsonVal.Property("dtDay") != null)
                    {
                        vList.Add(jsonVal.ToObject<FastNewsdtSplit>());
                    }
                    else
                    {
                        vList.Add(jsonVal.ToObject<FastMessage>());
                    }
                }

                return vList;
            }

            return new List<object>();
        }




        /// <summary>
        /// 保存字体大小
        /// </summary>
        /// <param name="size"></param>
        public void SaveFontSize(int size)
        {
            CacheUtility.Add("FontSizeCache", size.ToString());
        }

        /// <summary>
        /// 获取字体大小
        /// </summary>
        /// <returns></returns>
        public int GetFontSize()
        {
            string size = (string)CacheUtility.Get("FontSizeCache");
            try
            {
                // A missing entry gives a null string, which Convert.ToInt32 turns into 0;
                // non-numeric text throws and is caught, so 0 means either unset or unreadable.
                return Convert.ToInt32(size);
            }
            catch
            {

            }
            return 0;
        }
    }
}
