/*
 * Wraps the account-related server calls used by the UI. Each public method posts through
 * ApiClient.PostAsync and turns an empty reply into a result with status -100 and a fixed error
 * text; otherwise it reads the JSON reply. It then both publishes the result through
 * MessagingCenter under its own message name and returns it. UpdateUsers and UpdateMobile, on
 * status 1, copy the changed values into ChatCache.user, save it through UserInfo.SaveUser and
 * patch the cached quote data; RefreshUser fills in a missing uccount the same way. Multiselect
 * splits a server list into two groups with GetGroupData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ellavio.Logic.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using ellavio.Model.Server;
using ellavio.Logic.Tool;
using ellavio.Model.Chat;
using ellavio.Model.Tool;

namespace ellavio.Logic.Api
{
    public class UserClient
    {

        #region MessageCenter

        /// <summary>
        /// Each message name equals its constant's own identifier through nameof; subscribers must
        /// use the same constant with UserClient as the sender type to receive the result.
        /// </summary>
        public const string UpdatePasswordComplated = nameof(UpdatePasswordComplated);
        public const string UpdateUsersComplated = nameof(UpdateUsersComplated);
        public const string CheckMobileCodeComplated = nameof(CheckMobileCodeComplated);
        public const string UpdatePassComplated = nameof(UpdatePassComplated);
        public const string MultiselectComplated = nameof(MultiselectComplated);
        public const string UpdateMobileComplated = nameof(UpdateMobileComplated);
        public const string ReadUserInfoSearchComplated = nameof(ReadUserInfoSearchComplated);
        public const string GetUserInfoByIDComplated = nameof(GetUserInfoByIDComplated);
        public const string GetInviteCountComplated = nameof(GetInviteCountComplated);
        public const string AddFeedBackComplated = nameof(AddFeedBackComplated);
        public const string CheckUserStateComplated = nameof(CheckUserStateComplated);

        #endregion

        #region 环信UserClient

        /// <summary>
        ///  修改密码
        /// </summary>
        /// <param name="postParams"></param>
        /// <returns></returns>
        public async Task<ServerState> UpdatePassword(Dictionary<string, string> postParams)
        {
            // Same flow as the other ServerState calls: an empty string from ApiClient means a
            // transport failure or a non-200 status, which is reported locally as status -100
            // instead of a status sent by the server.
            var response = await ApiClient.PostAsync("user", "UpdatePassword", postParams);


            if (string.IsNullOrEmpty(response))
            {
                var er = new ServerState
                {
                    status = -100,
                    error = "访问服务器失败"
                };
                // The message is sent before returning, so listeners get failures as well as
                // replies even when the caller does not await the task.
                MessagingCenter.Send(this, UpdatePasswordComplated, er);
                return er;
            }

            var resu = JsonConvert.DeserializeObject<ServerState>(response);
            MessagingCenter.Send(this, UpdatePasswordComplated, resu);
            return resu;
        }

        public async Task RefreshUser()
        {
            // Runs only while uccount is 0, so once a non-zero value is stored later calls do
            // nothing; a reply carrying 0 leaves it to be requested again.
            if (ChatCache.user.uccount == 0)
            {
                string s = await ApiClient.PostAsync("index", "RefreshUser");
                // An empty reply skips parsing and falls through to the default below.
                var resu = string.IsNullOrEmpty(s) ? null : JObject.Parse(s);
                if (resu != null && resu["status"].ToString() == "1")
                {
                    ChatCache.user.uccount = resu["data"]["user"]["uccount"].Value<int>();
                }
                else
                {
                    // Any failure, empty reply or status other than "1" stores 3, and the user is
                    // saved in both cases.
                    ChatCache.user.uccount = 3;
                }
                UserInfo.SaveUser(ChatCache.user);
            }
        }

        /// <summary>
        /// 修改用户信息
        /// </summary>
        /// <param name="postParams"></param>
        /// <returns></returns>
        public async Task<ServerState> UpdateUsers(Dictionary<string, string> postParams, string value = "")
        {
            var response = await ApiClient.PostAsync("user", "UpdateUsers", postParams);
            if (string.IsNullOrEmpty(response))
            {
                var er = new ServerState
                {
                    status = -100,
                    error = "访问服务器失败"
                };
                MessagingCenter.Send(this, UpdateUsersComplated, er);
                return er;
            }
            var resu = JsonConvert.DeserializeObject<ServerState>(response);
            if (resu.status == 1)
            {

                // Only the first key found in this chain is copied locally: postParams holding
                // both "name" and "phone" sends both to the server but updates only
                // ChatCache.user.name. postParams must be non-null here.
                if (postParams.ContainsKey("name"))
                {
                    ChatCache.user.name = postParams["name"];
                }
                else if (postParams.ContainsKey("companyshort"))
                {
                    ChatCache.user.companyshort = postParams["companyshort"];
                    // A new short company name is also written into the cached quote data when one
                    // exists.
                    ToolDataCache toolDataCache = new ToolDataCache();
                    QuoteDataCache tempDataCache = toolDataCache.GetQuote();
                    if (tempDataCache != null)
                    {
                        tempDataCache.company = postParams["companyshort"];
                        toolDataCache.SaveQuote(tempDataCache);
                    }
                }
                else if (postParams.ContainsKey("company"))
                {
                    ChatCache.user.company = postParams["company"];
                }
                else if (postParams.ContainsKey("site"))
                {
                    ChatCache.user.site = postParams["site"];
                }
                else if (postParams.ContainsKey("phone"))
                {
                    ChatCache.user.phone = postParams["phone"];
                }
                else if (postParams.ContainsKey("sex"))
                {

                    // Keeps a default avatar in step with sex: img "x/default_man.png" with sex
                    // "2" becomes "x/default_woman.png", and "1" turns default_woman back; any
                    // other image is left unchanged.
                    string oldImg = ChatCache.user.img;
                    if (oldImg.IndexOf("default_man") != -1 && postParams["sex"] == "2")
                    {
                        ChatCache.user.img = oldImg.Replace("default_man", "default_woman");
                    }
                    else if (oldImg.IndexOf("default_woman") != -1 && postParams["sex"] == "1")
                    {
                        ChatCache.user.img = oldImg.Replace("default_woman", "default_man");
                    }
                    // sex must be an integer string here; the avatar check above compares the raw
                    // strings "1" and "2".
                    ChatCache.user.sex = int.Parse(postParams["sex"]);
                }
                else if (postParams.ContainsKey("stids"))
                {
                    // The ids come from postParams, while the matching display name comes from the
                    // value argument, which defaults to empty.
                    ChatCache.user.stids = postParams["stids"];
                    ChatCache.user.stname = value;
                }
                else if (postParams.ContainsKey("sids"))
                {
                    ChatCache.user.sids = postParams["sids"];
                    ChatCache.user.sname = value;
                }
                // The user is saved only when the server reports status 1; the message below goes
                // out either way.
                UserInfo.SaveUser(ChatCache.user);
            }
            MessagingCenter.Send(this, UpdateUsersComplated, resu);
            return resu;
        }

        /// <summary>
        ///  校验验证码
        /// </summary>
        /// <param name="postParams"></param>
        /// <returns></returns>
        public async Task<ServerState> CheckMobileCode(Dictionary<string, string> postParams)
        {
            // Plain round trip with no local state changes, whatever the status.
            var response = await ApiClient.PostAsync("verification", "CheckMobileCode", postParams);

            if (string.IsNullOrEmpty(response))
            {
                var er = new ServerState
                {
                    status = -100,
                    error = "访问服务器失败"
                };
                MessagingCenter.Send(this, CheckMobileCodeComplated, er);
                return er;
            }

            var resu = JsonConvert.DeserializeObject<ServerState>(response);

            MessagingCenter.Send(this, CheckMobileCodeComplated, resu);
            return resu;
        }

        /// <summary>
        /// 修改密码信息
        /// </summary>
        /// <param name="postParams"></param>
        /// <returns></returns>
        public async Task<ServerState> UpdatePass(Dictionary<string, string> postParams)
        {
            // Same round trip as UpdatePassword against a different action, with no local state
            // changes.
            var response = await ApiClient.PostAsync("user", "UpdatePass", postParams);
            if (string.IsNullOrEmpty(response))
            {
                var er = new ServerState
                {
                    status = -100,
                    error = "访问服务器失败"
                };
                MessagingCenter.Send(this, UpdatePassComplated, er);
                return er;
            }
            var resu = JsonConvert.DeserializeObject<ServerState>(response);
            MessagingCenter.Send(this, UpdatePassComplated, resu);
            return resu;
        }

        /// <summary>
        ///  选择货币
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="action"></param>
        /// <param name="postParams"></param>
        /// <returns></returns>
        public async Task<List<ServerMultiSelectCurrency>> Multiselect(string controller, string action, Dictionary<string, string> postParams, string idlist)
        {
            // controller and action are passed through unchanged, so any endpoint whose data is a
            // MultiSelectCurrency list works; the result always holds two groups, the first for
            // ids in idlist and the second for the rest.
            string text = await ApiClient.PostAsync(controller, action, postParams);
            List<ServerMultiSelectCurrency> request = new List<ServerMultiSelectCurrency>();
            List<string> showlist = new List<string> { "已选择", "未选择" };
            // idlist must be non-null; "3,7" gives ["3","7"], matched as strings against each
            // item's id, so "3, 7" would leave " 7" unmatched.
            List<string> idlists = new List<string>(idlist.Split(','));

            // With an empty reply both groups are built from empty lists, so callers still get two
            // groups.
            if (string.IsNullOrEmpty(text))
            {
                for (int i = 0; i < showlist.Count; i++)
                {
                    request.Add(GetGroupData(showlist[i], new List<MultiSelectCurrency>(), i, idlists));
                }

                MessagingCenter.Send(this, MultiselectComplated, request);
                return request;
            }

            JObject json = JObject.Parse(text);
            if (json["status"].ToString() == "1")
            {
                for (int i = 0; i < showlist.Count; i++)
                {
                    // data is deserialized anew for each group, so each group holds its own
                    // objects and the flags GetGroupData sets for one group do not touch the
                    // other.
                    request.Add(GetGroupData(showlist[i], json["data"].ToObject<List<MultiSelectCurrency>>(), i, idlists));
                }
            }
            else
            {
                for (int i = 0; i < showlist.Count; i++)
                {
                    request.Add(GetGroupData(showlist[i], new List<MultiSelectCurrency>(), i, idlists));
                }
            }
            MessagingCenter.Send(this, MultiselectComplated, request);
            return request;
        }

        /// <summary>
        /// number 0 keeps items whose id is in idlist, marks them visible and sets img to
        /// "close.png"; any other number keeps the remaining items and marks them hidden. Example:
        /// server ids [5,3,9] and idlist ["3"] give group 0 = {3} and group 1 = {5,9}.
        /// </summary>
        private ServerMultiSelectCurrency GetGroupData(string name, List<MultiSelectCurrency> list, int number, List<string> idlist)
        {
            var tempdata = new ServerMultiSelectCurrency(name);
            for (int j = 0; j < list.Count; j++)
            {
                if (idlist.Contains(list[j].id.ToString()) && number == 0)
                {
                    list[j].visible = true;
                    // number records the item's index in the full server list, not its position in
                    // the group: in the example above id 3 gets 1, while 5 and 9 get 0 and 2.
                    list[j].number = j;
                    list[j].img = "close.png";
                    tempdata.Add(list[j]);
                }
                if (!idlist.Contains(list[j].id.ToString()) && number != 0)
                {
                    list[j].visible = false;
                    list[j].number = j;
                    tempdata.Add(list[j]);
                }
            }
            return tempdata;
        }

        public async Task<ServerState> UpdateMobile(Dictionary<string, string> postParams)
        {
            var response = await ApiClient.PostAsync("user", "UpdateMobile", postParams);
            if (string.IsNullOrEmpty(response))
            {
                var er = new ServerState
                {
                    status = -100,
                    error = "访问服务器失败"
                };
                MessagingCenter.Send(this, UpdateMobileComplated, er);
                return er;
            }
            else
            {
                var resu = JsonConvert.DeserializeObject<ServerState>(response);
                if (resu.status == 1)
                {
                    // On status 1 postParams must contain "newmobile"; the new number is saved on
                    // the user and copied into the cached quote data when present.
                    ChatCache.user.mobile = postParams["newmobile"];
                    UserInfo.SaveUser(ChatCache.user);
                    ToolDataCache toolDataCache = new ToolDataCache();
                    QuoteDataCache tempDataCache = toolDataCache.GetQuote();
                    if (tempDataCache != null) {
                        tempDataCache.mobile = postParams["newmobile"];
                        toolDataCache.SaveQuote(tempDataCache);
                    }
                }
                MessagingCenter.Send(this, UpdateMobileComplated, resu);
                return resu;
            }
        }

        public async Task<SearchUser> ReadUserInfoSearch(Dictionary<string, string> postParams)
        {
            var response = await ApiClient.PostAsync("user", "ReadUserInfoSearch", postParams);

            if (string.IsNullOrEmpty(response))
            {
                var er = new SearchUser
                {
                    status = -100,
                    error = "访问服务器失败"
                };
                MessagingCenter.Send(this, ReadUserInfoSearchComplated, er);
                return er;
            }
            else
            {
                var resu = new SearchUser();
                // Parsed by hand rather than deserialized whole: status is always read, then data
                // as a user list on status 1, or error otherwise.
                JObject json = JObject.Parse(response);
                resu.status = json["status"].ToObject<int>();
                if (resu.status == 1)
                {
                    resu.users = json["data"].ToObject<List<ServerUser>>();
                }
                else
                {
                    resu.error = json["error"].ToObject<string>();
                }
                MessagingCenter.Send(this, ReadUserInfoSearchComplated, resu);
                return resu;
            }
        }

        public async Task<LoginData> GetUserInfoByID(Dictionary<string, string> postParams)
        {
            var response = await ApiClient.PostAsync("user", "GetUserInfoByID", postParams);

            if (string.IsNullOrEmpty(response))
            {
                var er = new LoginData
                {
                    status = -100,
                    error = "访问服务器失败"
                };
                MessagingCenter.Send(this, GetUserInfoByIDComplated, er);
                return er;
            }
            else
            {
                var resu = new LoginData();
                // Same hand parsing as ReadUserInfoSearch, but data holds a single user placed in
                // LoginData.user.
                JObject json = JObject.Parse(response);
                resu.status = json["status"].ToObject<int>();
                if (resu.status == 1)
                {
                    resu.user = json["data"].ToObject<ServerUser>();
                }
                else
                {
                    resu.error = json["error"].ToObject<string>();
                }
                MessagingCenter.Send(this, GetUserInfoByIDComplated, resu);
                return resu;
            }
        }

        public async Task<ServerState> GetInviteCount()
        {
            // A null postParams is sent as an empty form body by ApiClient.
            var response = await ApiClient.PostAsync("user", "GetInviteCount", null);
            if (string.IsNullOrEmpty(response))
            {
                var er = new ServerState
                {
                    status = -100,
                    error = "访问服务器失败"
                };
                MessagingCenter.Send(this, GetInviteCountComplated, er);
                return er;
            }

            var resu = JsonConvert.DeserializeObject<ServerState>(response);

            MessagingCenter.Send(this, GetInviteCountComplated, resu);
            return resu;
        }

        public async Task<ServerState> AddFeedBack(int uid, string name, string content, string mobile, string img)
        {
            // uid is turned into its decimal string; the other arguments go into the form as
            // given.
            var response = await ApiClient.PostAsync("feedback", "AddFeedBack", new Dictionary<string, string>
            {
                { "uid",uid+""},
                { "name",name },
                { "content",content },
                { "mobile",mobile },
                { "img",img },
            });

            if (string.IsNullOrEmpty(response))
            {
                var er = new ServerState
                {
                    status = -100,
                    error = "访问服务器失败"
                };
                MessagingCenter.Send(this, AddFeedBackComplated, er);
                return er;
            }

            var resu = JsonConvert.DeserializeObject<ServerState>(response);

            MessagingCenter.Send(this, AddFeedBackComplated, resu);
            return resu;
        }

        public async Task<ServerState> CheckUserState()
        {
            // Uses the two-argument overload, so the request carries only the headers and an empty
            // form.
            var response = await ApiClient.PostAsync("user", "CheckUserState");

            if (string.IsNullOrEmpty(response))
            {
                var er = new ServerState
                {
                    status = -100,
                    error = "访问服务器失败"
                };
                MessagingCenter.Send(this, CheckUserStateComplated, er);
                return er;
            }

            var resu = JsonConvert.DeserializeObject<ServerState>(response);

            MessagingCenter.Send(this, CheckUserStateComplated, resu);
            return resu;
        }
        #endregion
    }
}
