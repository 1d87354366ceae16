// Replacement for the app's servers (stubs/Server): contracts (合同): templates and the drawn contract.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace EllavioServer;

// contract/*: contract templates (合同模板). The shared templates of the seed are in every user's list
// until the user deletes them from it; a user's own upload stays 审核中 (state 0: approving and setting
// its fields is the back office's work, not rebuilt here). On textureapi.mall.example, doecontract.ashx draws a usable template filled with
// the values sent as a PNG, served at its URL.

public sealed class ContractTemplate
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int State { get; set; }                 // 1 usable, 0 审核中
    public Dictionary<string, string> Fields { get; set; } = new();   // key -> label, the app's "settings"
    public int Uid { get; set; }                   // uploader (0: shared)
    public List<int> HiddenFor { get; set; } = new();  // users who deleted a shared template from their list
    public string Companyshort { get; set; } = "";
    public string Images { get; set; } = "";       // "small,big|small,big..."
    public long Ctime { get; set; }
}

public sealed partial class StoreData
{
    public List<ContractTemplate> ContractTemplates { get; set; }
}

public static class ContractApi
{
    public static void Register()
    {
        Router.Add(Router.Api, "contract/GetAllContract", GetAllContract);
        Router.Add(Router.Api, "contract/AddContract", AddContract);
        Router.Add(Router.Api, "contract/DelContract", DelContract);
        Router.Add(Router.Texture, "doecontract.ashx", Doecontract);
    }

    /// <summary>
    /// contract/GetAllContract {page} (headers optional): the caller's own templates, newest first, then the
    /// shared ones the caller has not deleted.
    /// </summary>
    static JsonNode GetAllContract(Call c)
    {
        int uid = c.Caller()?.Id ?? -1;
        return R.Ok(new JsonArray(c.Page(c.Data.ContractTemplates.Where(t => t.Uid == uid || t.Uid == 0 && !t.HiddenFor.Contains(uid))
            .OrderBy(t => t.Uid == 0).ThenByDescending(t => t.Ctime), 20)
            .Select(t => (JsonNode)new JsonObject
            {
                ["id"] = t.Id,
                ["name"] = t.Name,
                ["state"] = t.State,
                ["settings"] = JsonSerializer.Serialize(t.Fields, R.Options),
            }).ToArray()));
    }

    /// <summary>contract/AddContract {name, companyshort, images} (headers): the upload, 审核中.</summary>
    static JsonNode AddContract(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        if (c["images"] == "") return R.Fail("请上传合同模板");
        c.Data.ContractTemplates.Add(new ContractTemplate
        {
            Id = Guid.NewGuid().ToString("N")[..12],
            Name = c["name"] != "" ? c["name"] : "合同模板",
            Uid = u.Id,
            Companyshort = c["companyshort"],
            Images = c["images"],
            Ctime = Store.Now,
        });
        c.Dirty = true;
        return R.Ok();
    }

    /// <summary>contract/DelContract {id} (headers): deletes the caller's own template, or takes a shared one off the caller's list.</summary>
    static JsonNode DelContract(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        var t = c.Data.ContractTemplates.FirstOrDefault(x => x.Id == c["id"] && (x.Uid == u.Id || x.Uid == 0 && !x.HiddenFor.Contains(u.Id)));
        if (t == null) return R.Fail("模板不存在");
        if (t.Uid == 0) t.HiddenFor.Add(u.Id);
        else c.Data.ContractTemplates.Remove(t);
        c.Dirty = true;
        return R.Ok();
    }

    /// <summary>doecontract.ashx {id, one value per field key}: {status, id, picPath} of the filled contract.</summary>
    static JsonNode Doecontract(Call c)
    {
        var t = c.Data.ContractTemplates.FirstOrDefault(x => x.Id == c["id"]);
        if (t == null) return R.Fail("模板不存在");
        if (t.State != 1) return R.Fail("审核中");
        var lines = new List<string> { t.Name };
        lines.AddRange(t.Fields.Select(f => f.Value + "：" + c[f.Key]));
        var url = TextureApi.Picture(c, "contract_", lines);
        var reply = R.Ok();
        reply["id"] = Path.GetFileNameWithoutExtension(url);
        reply["picPath"] = url;
        return reply;
    }
}
