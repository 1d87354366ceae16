/*
 * Wraps the server's circle endpoints. Most public methods post through ApiClient, parse the JSON
 * reply with a JObject and fill a result model. They then broadcast it through Xamarin
 * MessagingCenter under the string constant declared just above the method, and also return it to
 * the awaiting caller. In most methods an empty reply becomes a local model with status -100, so
 * subscribers still get a message. GetAllCircle groups circles into three sections marked by
 * GetGroupData against the user's own circles. SwitchCircle rewrites the cached user's circle
 * fields and saves them.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ellavio.Logic.Utility;
using ellavio.Model;
using ellavio.Model.Chat;
using ellavio.Model.Server;
using ellavio.Model.Tool;

namespace ellavio.Logic.Api
{
    /// <summary>
    /// Keeps no fields; all shared state lives in the static ChatCache and UserInfo. Any two
    /// instances behave the same, and subscribers tell messages apart by the sender type
    /// CircleClient and the key string.
    /// </summary>
    public class CircleClient
    {
        /// <summary>
        /// Key for the List&lt;ServerCircleList&gt; broadcast by GetAllCircle; subscribers must use
        /// the identical spelling.
        /// </summary>
        public const string GetAllCircleComplated = "GetAllCircleComplated";

        /// <summary>
        /// 获取全部圈子列表
        /// </summary>
        public async Task<List<ServerCircleList>> GetAllCircle(Dictionary<string, string> postParams)
        {
            string result = await ApiClient.PostAsync("circle", "GetAllCircle", postParams);
            List<ServerCircleList> list = new List<ServerCircleList>();


            // Fixed order of the three groups. Index i picks both the title and the i-th array in
            // the reply's data. GetGroupData treats index 0 as the user's own circles.
            List<string> title = new List<string>() { "已关注的圈子", "热门圈子", "附近的圈子" };
            // With no reply the three groups are still built, only empty, so a bound grouped list
            // keeps its section headers.
            if (string.IsNullOrEmpty(result))
            {
                for (int i = 0; i < title.Count; i++)
                {
                    list.Add(GetGroupData(title[i], new List<ServerCircle>(), new List<ServerCircle>(), i));
                }

                // Subscribers receive the same list instance that the caller gets back.
                MessagingCenter.Send<CircleClient, List<ServerCircleList>>(this, GetAllCircleComplated, list);
                return list;
            }
            JObject jo = JObject.Parse(result);

            // Comparing the string form matches a status sent either as the number 1 or the string
            // "1".
            if (jo["status"].ToString() == "1")
            {
                JToken da = jo["data"];
                for (int i = 0; i < title.Count; i++)
                {
                    // Data is read as an array of arrays, and da[i] throws if it has fewer than
                    // three. Element 0 is passed as the reference list for every group so that
                    // later groups can mark circles the user already has.
                    list.Add(GetGroupData(title[i], da[0].ToObject<List<ServerCircle>>(), da[i].ToObject<List<ServerCircle>>(), i));
                }
            }
            else
            {
                for (int i = 0; i < title.Count; i++)
                {
                    list.Add(GetGroupData(title[i], new List<ServerCircle>(), new List<ServerCircle>(), i));
                }
            }

            MessagingCenter.Send<CircleClient, List<ServerCircleList>>(this, GetAllCircleComplated, list);
            return list;

        }

        /// <summary>
        /// Builds one titled group, setting img and pinyin on each ServerCircle in place. Group 0
        /// gets the close icon. Other groups get the add icon, or select_check when the id also
        /// appears in mylist. Example: with mylist ids {3,5} and list ids {5,7} at number 1, circle
        /// 5 becomes select_check and 7 stays add.
        /// </summary>
        private ServerCircleList GetGroupData(string name, List<ServerCircle> mylist, List<ServerCircle> list, int number)
        {
            ServerCircleList scl = new ServerCircleList(name);

            for (int i = 0; i < list.Count; i++)
            {
                if (number == 0)
                {
                    list[i].img = "close.png";
                    list[i].pinyin = "close";
                }
                else
                {

                    list[i].img = "add.png";
                    list[i].pinyin = "add";

                    // There is no break on a match; a duplicate id in mylist just writes the same
                    // values again.
                    for (int a = 0; a < mylist.Count; a++)
                    {
                        if (mylist[a].id == list[i].id)
                        {
                            list[i].img = "select_check.png";
                            list[i].pinyin = "select_check";
                        }
                    }
                }

                scl.Add(list[i]);
            }

            return scl;
        }

        /// <summary>
        /// Key for the SearchCircle broadcast by GetCircleNearbyCity.
        /// </summary>
        public const string GetCircleNearbyCityComplated = "GetCircleNearbyCityComplated";
        public async Task<SearchCircle> GetCircleNearbyCity(Dictionary<string, string> postParams)
        {
            string result = await ApiClient.PostAsync("circle", "GetCircleNearbyCity", postParams);

            SearchCircle sc = new SearchCircle();
            if (string.IsNullOrEmpty(result))
            {
                // -100 marks locally that no reply arrived; any other status is read from the
                // reply itself.
                sc.status = -100;
                sc.error = "访问服务器失败";

                MessagingCenter.Send<CircleClient, SearchCircle>(this, GetCircleNearbyCityComplated, sc);
                return sc;
            }

            JObject jo = JObject.Parse(result);
            // Value<int> throws if status is missing or not numeric, so a parsed reply must always
            // carry it.
            sc.status = jo["status"].Value<int>();
           
            if (jo["status"].ToString() == "1")
            {
                // CircleList is filled only on status 1; otherwise it keeps the model's default
                // and error is read instead.
                sc.circleList = jo["data"].ToObject<ObservableCollection<ServerCircle>>();
            }
            else
            {
                sc.error = jo["error"].ToString();
            }
            MessagingCenter.Send<CircleClient, SearchCircle>(this, GetCircleNearbyCityComplated, sc);
            return sc;


        }

        public const string GetCircleListComplated = "GetCircleListComplated";
        /// <summary>
        /// Same flow as GetCircleNearbyCity, but it posts with no parameters.
        /// </summary>
        public async Task<SearchCircle> GetCircleList()
        {
            string result = await ApiClient.PostAsync("circle", "GetCircleList");

            SearchCircle sc = new SearchCircle();
            if (string.IsNullOrEmpty(result))
            {
                sc.status = -100;
                sc.error = "访问服务器失败";

                MessagingCenter.Send<CircleClient, SearchCircle>(this, GetCircleListComplated, sc);
                return sc;
            }


            JObject jo = JObject.Parse(result);
            sc.status = jo["status"].Value<int>();

            if (jo["status"].ToString() == "1")
            {
                sc.circleList = jo["data"].ToObject<ObservableCollection<ServerCircle>>();
            }
            else
            {
                sc.error = jo["error"].ToString();
            }
            MessagingCenter.Send<CircleClient, SearchCircle>(this, GetCircleListComplated, sc);
            return sc;


        }



        public const string SwitchCircleComplated = "SwitchCircleComplated";
        /// <summary>
        /// On status 1 the returned data is taken as the user's whole new circle set, and it
        /// replaces the cached user's circle ids and names.
        /// </summary>
        public async Task<SwitchCircle> SwitchCircle(Dictionary<string, string> postParams)
        {
            string result = await ApiClient.PostAsync("circle", "SwitchCircle", postParams);

            SwitchCircle sc = new SwitchCircle();
            if (string.IsNullOrEmpty(result))
            {
                sc.status = -100;
                sc.error = "访问服务器失败";

                MessagingCenter.Send<CircleClient, SwitchCircle>(this, SwitchCircleComplated, sc);
                return sc;
            }


            JObject jo = JObject.Parse(result);
            sc.status = jo.Value<int>("status");

            if (sc.status == 1)
            {
                sc.circleList = jo["data"].ToObject<List<ServerCircle>>();

                int l = sc.circleList.Count;
                int[] cuser = new int[l];
                string cir = "";
                for (int i = 0; i < l; i++)
                {
                    cuser[i] = sc.circleList[i].id;
                    cir = cir + sc.circleList[i].name + "、";
                }
                // Trim strips the separator from both ends. Names A and B build "A、B、", which is
                // stored as "A、B". An empty list stores an empty string and an empty id array.
                ChatCache.user.circle =cir.Trim(new char[]{'、'});
                ChatCache.user.circleuser = cuser;

                // ChatCache.user is dereferenced above, so a login or registration must have
                // cached a user before this call.
                UserInfo.SaveUser(ChatCache.user);
            }
            else
            {
                sc.error = jo.Value<string>("error");
            }
            MessagingCenter.Send<CircleClient, SwitchCircle>(this, SwitchCircleComplated, sc);
            return sc;


        }

        public const string GetCircleInUsersComplated = "GetCircleInUsersComplated";

        /// <summary>
        /// On success data is an object whose name, img, userscount and userlist fields are each
        /// copied into the SearchUser.
        /// </summary>
        public async Task<SearchUser> GetCircleInUsers(Dictionary<string, string> postParams)
        {
            string result = await ApiClient.PostAsync("circle", "GetCircleInUsers", postParams);

            if (string.IsNullOrEmpty(result))
            {
                SearchUser model = new SearchUser();

                model.status = -100;
                model.error = "访问服务器失败";
                MessagingCenter.Send<CircleClient, SearchUser>(this, GetCircleInUsersComplated, model);
                return model;
            }

            SearchUser userlist = new SearchUser();

            JObject jo = JObject.Parse(result);
            userlist.status = jo["status"].ToObject<int>();

            if (userlist.status == 1)
            {
                userlist.userscount = jo["data"]["userscount"].Value<int>();
                userlist.name = jo["data"]["name"].Value<string>();
                userlist.img = jo["data"]["img"].Value<string>();
                userlist.users = jo["data"]["userlist"].ToObject<List<ServerUser>>();
            }
            else
            {
                userlist.error = jo["error"].ToObject<string>();
            }
            MessagingCenter.Send<CircleClient, SearchUser>(this, GetCircleInUsersComplated, userlist);
            return userlist;
        }

        public const string UPdataCircleUserComplated = "UPdataCircleUserComplated";
        /// <summary>
        /// The whole reply is mapped onto ServerState by property name, with no separate status
        /// branch.
        /// </summary>
        public async Task<ServerState> UPdataCircleUser(Dictionary<string, string> postParams)
        {
            string result = await ApiClient.PostAsync("circle", "UPdataCircleUser", postParams);

            if (string.IsNullOrEmpty(result))
            {
                ServerState model = new ServerState();

                model.status = -100;
                model.error = "访问服务器失败";
                MessagingCenter.Send<CircleClient, ServerState>(this, UPdataCircleUserComplated, model);
                return model;
            }

            JObject jo = JObject.Parse(result);

            ServerState sc = jo.ToObject<ServerState>();

            MessagingCenter.Send<CircleClient, ServerState>(this, UPdataCircleUserComplated, sc);

            return sc;
        }

        public const string GetCircleByUsersIDComplated = "GetCircleByUsersIDComplated";
        /// <summary>
        /// An empty reply yields status 0 here instead of -100. Data is read whatever the status
        /// is, and the null-conditional leaves circleList null when the key is absent.
        /// </summary>
        public async Task<SearchCircle> GetCircleByUsersID()
        {
            SearchCircle sc = new SearchCircle();

            string result = await ApiClient.PostAsync("circle", "GetCircleByUsersID", new Dictionary<string, string>());

            JObject jo = null;
            if (result != null && result.Length > 0)
            {
                jo = JObject.Parse(result);
                sc.status = jo.Value<int>("status");
                JToken ja = jo["data"];
                sc.circleList = ja?.ToObject<ObservableCollection<ServerCircle>>();

            }
            else
            {
                sc.status = 0;
                sc.error = "未找到数据";
            }
            MessagingCenter.Send<CircleClient, SearchCircle>(this, GetCircleByUsersIDComplated, sc);
            return sc;
        }

        /// <summary>
        /// Joins tag names from the index controller into one comma list, dropping repeats and
        /// keeping first-seen order. Example: names x, y, x give "x,y" and the result ["x","y"]. An
        /// empty reply, a status other than 1 or an empty list returns an empty array without any
        /// broadcast.
        /// </summary>
        public async Task<string[]> GetUserTag()
        {
            string gettag = "";


            string result = await ApiClient.PostAsync("index", "GetUserTag", new Dictionary<string, string>());

           
            JObject jo = null;
            if (result != null && result.Length > 0)
            {
                jo = JObject.Parse(result);
                if (jo.Value<int>("status") == 1)
                {
                    List<Citys> list = jo["data"].ToObject<List<Citys>>();
                    if (list.Count > 0)
                    {
                        gettag = list[0].name;
                        for (int i = 1; i < list.Count; i++)
                        {

                            // The accumulated string is split again on each pass, so matching is
                            // by whole name and the cost grows with the square of the tag count.
                            if (!gettag.Split(',').Contains(list[i].name))
                            {
                                gettag += ","+ list[i].name;
                            }
                            
                        }

                        MessagingCenter.Send<CircleClient, string>(this, GetCircleByUsersIDComplated, gettag);
                        // RemoveEmptyEntries drops blank pieces, such as an empty first name.
                        return gettag.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    }

                }
            }
            return new string[0];
        }
    }
}
