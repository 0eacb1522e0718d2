using System;
using ZENLEREX.WebService;

namespace ZENLEREX.Win.Common
{
    /// <summary>
    /// 客户端全局变量
    /// </summary>
    public class StaticVariable
    {
        //提示信息标题
        public static string MessageBoxTitle = "ZENLEREX";
        //应用服务器
        public static ZENLEREXWebService sZENLEREXWebService;
    }
}
