/*
 * Talks to the server for sign-in, verification codes, registration and the user's city circles.
 * Each method calls ApiClient and parses the JSON reply. On successful login, registration or
 * circle update, the resulting user is written to ChatCache.user and persisted with
 * UserInfo.SaveUser, which circle calls elsewhere depend on. Most methods also broadcast their
 * result through MessagingCenter under the key constant above them, with status -100 standing for
 * an empty reply where a status is set.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using ellavio.Logic.Utility;
using ellavio.Model;
using ellavio.Model.Server;
using ellavio.Model.Tool;

namespace ellavio.Logic.Api
{
    public class LoginRegClient
    {

        public const string LoginInfoComplated = "LoginInfoComplated";

        /// <summary>
        /// 用户登录
        /// </summary>
        public async Task<LoginData> LoginInfo(Dictionary<string, string> postParams)
        {
            // On status 1, data holds user, circles, chatlist and nicklist. The user's circle ids
            // and joined names are built from circles before the user is cached and saved, so the
            // saved copy carries them. Example: circles with ids 2 and 9 named A and B give
            // circleuser [2,9] and circle "A、B".
            string result = await ApiClient.PostAsync("index", "LoginInfo", postParams);


            LoginData model = new LoginData();

            if (string.IsNullOrEmpty(result))
            {
                model.status = -100;
                model.error = "访问服务器失败";
                MessagingCenter.Send<LoginRegClient, LoginData>(this, LoginInfoComplated, model);
                return model;
            }

            JObject jo = JObject.Parse(result);
            model.status = jo.Value<int>("status");

            if (model.status == 1)
            {
                JToken ja = jo["data"];
                model.user = ja["user"].ToObject<ServerUser>();
                model.circles = ja["circles"].ToObject<List<ServerCircle>>();

                int l = model.circles.Count;
                int[] cuser = new int[l];
                string cir = "";
                for (int i = 0; i < l; i++)
                {
                    cuser[i] = model.circles[i].id;
                    cir = cir + model.circles[i].name + "、";
                }
                model.user.circleuser = cuser;
                model.user.circle = cir.Trim(new char[]{'、'});

                // Replacing the cached user here makes this login the current user for later
                // calls.
                ChatCache.user = model.user;

                UserInfo.SaveUser(model.user);

                // The chat and nick lists are read after the save and only returned with the
                // model, not persisted.
                model.chatList = ja["chatlist"].ToObject<List<ServerChatList>>();
                model.nickList = ja["nicklist"].ToObject<List<ServerNickList>>();

            }
            else
            {
                model.error = jo.Value<string>("error");
            }

            MessagingCenter.Send<LoginRegClient, LoginData>(this, LoginInfoComplated, model);
            return model;
        }



        public const string GetImgCodeComplated = "GetImgCodeComplated";

        /// <summary>
        /// 获取图片验证码
        /// </summary>
        /// <param name="mobile"></param>
        public async Task<Stream> GetImgCode(string mobile)
        {
            // The stream from ApiClient is handed unchanged to both the subscribers and the
            // caller, so they share one instance.
            var result = await ApiClient.GetAsync("verification", "GetImgCode",mobile);
            
            MessagingCenter.Send<LoginRegClient, Stream>(this, GetImgCodeComplated, result);
            return result;
        }


        public const string GetCodeComplated = "GetCodeComplated";

        public async Task<ServerState>GetCode(Dictionary<string, string> postParams)
        {
            string result = await ApiClient.PostAsync("verification", "GetCode", postParams);

            // An empty reply gets status -100 with a message text of its own rather than the
            // server-failure text used elsewhere.
            if (string.IsNullOrEmpty(result))
            {
                ServerState model = new ServerState();

                model.status = -100;
                model.error = "获取太过频繁，请重新再试";
                MessagingCenter.Send<LoginRegClient, ServerState>(this, GetCodeComplated, model);
                return model;
            }

            JObject jo = JObject.Parse(result);

            // The whole reply is mapped onto ServerState by property name.
            ServerState sc = jo.ToObject<ServerState>();

            MessagingCenter.Send<LoginRegClient, ServerState>(this, GetCodeComplated, sc);
            return sc;
        }




        /// <summary>
        /// 修改新用户注册
        /// </summary>
        public async Task<ServerUser> AddUsersNew(Dictionary<string, string> postParams)
        {
            // Keeps only id, token and status from a successful reply. This minimal ServerUser
            // replaces ChatCache.user and is saved. The method broadcasts nothing, and an empty
            // reply returns a user with only error set.
            string result = await ApiClient.PostAsync("user", "AddUsersNew", postParams);
           

            ServerUser model = new ServerUser();

            if (string.IsNullOrEmpty(result))
            {
                model.error = "请求失败";
                return model;
            }

            JObject jo = JObject.Parse(result);

            if (jo["status"].ToString() == "1")
            {
                JToken jt = jo["data"];

                model.id = jt["id"].Value<int>();
                model.tokenid = jt["token"].ToString();

                model.status = jo["status"].Value<int>();


                ChatCache.user = model;
                UserInfo.SaveUser(model);



                return model;
                  
            }
            else
            {
                model.status = jo["status"].Value<int>();
                model.error = jo["error"].ToString();

                return model;
            }

            
        }

        /// <summary>
        /// Key for the LoginData broadcast by UpdateUsersCircle.
        /// </summary>
        public const string UpdateUsersCircleComplated = "UpdateUsersCircleComplated";

        /// <summary>
        /// 更新用户所在地市圈子数据
        /// </summary>
        public async Task<LoginData> UpdateUsersCircle(Dictionary<string, string> postParams)
        {
            // Same reply shape and user handling as LoginInfo, minus the chat and nick lists.
            // Circle ids and joined names are rebuilt from circles before the user replaces the
            // cache and is saved.
            string result = await ApiClient.PostAsync("user", "UpdateUsersCircle", postParams);
           


            LoginData model = new LoginData();

            if (string.IsNullOrEmpty(result))
            {
                model.status = -100;
                model.error = "访问服务器失败";
                MessagingCenter.Send<LoginRegClient, LoginData>(this, UpdateUsersCircleComplated, model);
                return model;
            }

            JObject jo = JObject.Parse(result);
            model.status = jo.Value<int>("status");

            if (model.status == 1)
            {
                JToken ja = jo["data"];
                model.user = ja["user"].ToObject<ServerUser>();
                model.circles = ja["circles"].ToObject<List<ServerCircle>>();

                int l = model.circles.Count;
                int[] cuser = new int[l];
                string cir = "";
                for (int i = 0; i < l; i++)
                {
                    cuser[i] = model.circles[i].id;
                    cir = cir + model.circles[i].name+ "、";
                }
                model.user.circle =cir.Trim(new char[]{'、'});
                model.user.circleuser = cuser;

                ChatCache.user = model.user;

                UserInfo.SaveUser(model.user);

               
            }
            else
            {
                model.error = jo.Value<string>("error");
            }


            MessagingCenter.Send<LoginRegClient, LoginData>(this, UpdateUsersCircleComplated, model);
            return model;
        }
    }
}
