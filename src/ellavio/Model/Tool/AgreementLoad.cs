using System.Collections.Generic;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 合同模板列表返回
    /// </summary>
    public class AgreementLoad
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 合同模板列表
        /// </summary>
        public List<Agreement> ListAgreement { get; set; }
    }
}
