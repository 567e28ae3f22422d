using prirorix;
using selteVan;
using System.Text.RegularExpressions;

namespace braneLix
{
    public static class DataHelper
    {
        /// <summary>
        /// True for an answer of the register that starts with "&lt;OK"; data is then the text of its
        /// DATA element (empty when it has none). Any other answer gives false and an Error with
        /// the code of ERROR No='n', the whole answer as message and the module "ККТ".
        /// </summary>
        public static bool CheckCmdOK(string answer, out string? data, out Error? error, PiotService piot)
        {
            data = null;
            error = null;
            if (FiscalCmd.IsXmlOK(answer))
            {
                data = Regex.Match(answer, @"<DATA>([^<]*)</DATA>", RegexOptions.IgnoreCase).Groups[1].Value;
                return true;
            }
            error = new Error
            {
                Code = (uint)FiscalCommon.GetErrCodeXml(answer),
                Message = answer ?? "",
                Module = "ККТ"
            };
            return false;
        }
    }
}
