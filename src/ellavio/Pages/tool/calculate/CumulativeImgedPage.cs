/*
 * Image-result page for building-material totals. The constructor packs the list, the counts and a
 * timestamp into a CalculateDataCache and sends its JSON to OfferClient.LoadCumulativeImg. The
 * data of a successful reply becomes the BindingContext of the CreateImageResult base.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ellavio.Logic.Tool;
using ellavio.Logic.Utility;
using ellavio.Model.Server;
using ellavio.Model.Tool;

namespace ellavio.Pages.tool.calculate
{
    /// <summary>
    /// 建材累计图片:服务器按累计数据生成图片,由生成结果页下载、保存并显示
    /// </summary>
    public class CumulativeImgedPage : CreateImageResult
    {
        public CumulativeImgedPage(ObservableCollection<CalculateData> list, int totalnum, double totalweight, ServerState state)
        {
            // A failed incoming state toasts its error and returns before any request, so this
            // code sets no BindingContext.
            if (state.status != 1)
            {
                UserDialogs.Instance.Toast(state.error);
                return;
            }
            CalculateDataCache cache = new CalculateDataCache();
            cache.lasttime = TimeUtility.GetTimeStamp();
            cache.totalnum = totalnum;
            cache.totalweight = totalweight;
            cache.datas = list.ToList();
            // Not awaited: the constructor returns at once, and BindingContext is set later, when
            // the server replies.
            LoadCumulativeImged(cache.toJSON());
        }

        async Task LoadCumulativeImged(string json)
        {
            ServerState state = await new OfferClient().LoadCumulativeImg(json);
            if (state.status == 1)
            {
                BindingContext = state.data;
            }
            else
            {
                UserDialogs.Instance.Toast("生成图片失败!");
            }
        }
    }
}
