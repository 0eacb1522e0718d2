/*
 * Returns a new, empty DataSet on every call, so callers never share one.
 */
using System;
using System.Data;

namespace ZENLEREX.Win.Common
{
    /// <summary>
    /// 服务请求数据集
    /// </summary>
    public class AccessDataSet
    {
        //数据集名称即服务功能名称
        public DataSet CreatInDataSet(string sFunctionName)
        {
            return new DataSet(sFunctionName);
        }
    }
}
