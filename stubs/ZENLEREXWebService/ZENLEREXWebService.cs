//ZENLEREX 应用服务器的替身（stand-in）：原服务器无法获得，
//此处按客户端的调用，在数据文件（DataSet XML）上完成权限服务
using System;
using System.Data;

namespace ZENLEREX.WebService
{
    /// <summary>
    /// 应用服务器（替身）
    /// </summary>
    public class ZENLEREXWebService
    {
        private string sDataFile;

        public ZENLEREXWebService(string DataFile)
        {
            sDataFile = DataFile;
        }

        /// <summary>
        /// 按InDataSet的名称执行服务功能，失败时OutDataSet返回Exception表
        /// </summary>
        public bool Execute(DataSet InDataSet, ref DataSet OutDataSet)
        {
            OutDataSet = new DataSet();
            try
            {
                DataSet data = new DataSet();
                data.ReadXml(sDataFile);
                DataRow op = InDataSet.Tables["OperationData"].Rows[0];
                DataTable dtReturn;
                switch (InDataSet.DataSetName)
                {
                    case "Gy_UserRight_RightClass":
                        dtReturn = data.Tables["RightClasses"].Copy();
                        dtReturn.TableName = "BaseSetDataTable";
                        break;
                    case "Gy_UserRight_CodeScheme":
                        dtReturn = data.Tables["CodeSchemes"].Clone();
                        dtReturn.TableName = "ReturnTable";
                        foreach (DataRow dr in data.Tables["CodeSchemes"].Select("ItemCode='" + op["ItemCode"] + "'"))
                            dtReturn.Rows.Add(dr.ItemArray);
                        break;
                    case "Gy_UserRight_UserTree":
                        dtReturn = UserTree(data, op);
                        break;
                    case "Gy_UserRight_AllProject":
                        dtReturn = AllProject(data, op);
                        break;
                    case "Gy_UserRight_SavePrjRight":
                        dtReturn = SavePrjRight(data, op, InDataSet);
                        break;
                    case "Gy_UserRight_SavePrjLeft":
                        dtReturn = SavePrjLeft(data, op, InDataSet);
                        break;
                    default:
                        throw new Exception("未知的服务功能：" + InDataSet.DataSetName);
                }
                OutDataSet.Tables.Add(dtReturn);
                return true;
            }
            catch (Exception ex)
            {
                DataTable dtException = new DataTable("Exception");
                dtException.Columns.Add("Message");
                dtException.Rows.Add(new object[] { ex.Message });
                OutDataSet.Tables.Add(dtException);
                return false;
            }
        }

        //按显示名称（如02-部门权限）取权限类别编码
        private string GetRightClass(DataSet data, string sRightClassName)
        {
            foreach (DataRow dr in data.Tables["RightClasses"].Rows)
            {
                if (dr["RightClassName"].ToString() == sRightClassName)
                    return dr["RightClass"].ToString();
            }
            return null;
        }

        //权限码；单据权限为“单据编码-单据权限”
        private static string RightKey(object RightCode, object BillRight)
        {
            return BillRight.ToString() == "" ? RightCode.ToString() : RightCode + "-" + BillRight;
        }

        //查找授权记录
        private DataRow FindGrant(DataSet data, string sCode, string sRightClass, string sRightKey)
        {
            foreach (DataRow dr in data.Tables["Grants"].Rows)
            {
                if (dr["Code"].ToString() == sCode && dr["RightClass"].ToString() == sRightClass && RightKey(dr["RightCode"], dr["BillRight"]) == sRightKey)
                    return dr;
            }
            return null;
        }

        //结果表：编码、名称、上级编码和Flag，各列均为字符串
        private static DataTable NewBaseSetDataTable(string sKeyField, string sNameField)
        {
            DataTable dt = new DataTable("BaseSetDataTable");
            dt.Columns.Add(sKeyField);
            dt.Columns.Add(sNameField);
            dt.Columns.Add("ParentCode");
            dt.Columns.Add("Flag");
            return dt;
        }

        //该类别所有权限，Flag标记对象拥有的权限
        private DataTable UserTree(DataSet data, DataRow op)
        {
            DataTable dt = NewBaseSetDataTable("RightCode", "RightName");
            string sRightClass = GetRightClass(data, op["SelectCmB2"].ToString());
            foreach (DataRow dr in data.Tables["Rights"].Rows)
            {
                if (dr["RightClass"].ToString() != sRightClass)
                    continue;
                string sFlag = FindGrant(data, op["UserCode"].ToString(), sRightClass, dr["RightCode"].ToString()) != null ? "1" : "0";
                dt.Rows.Add(new object[] { dr["RightCode"], dr["RightName"], dr["ParentCode"], sFlag });
            }
            return dt;
        }

        //用户、角色或角色和用户；按权限授权时Flag标记拥有该权限的对象
        private DataTable AllProject(DataSet data, DataRow op)
        {
            DataTable dt = NewBaseSetDataTable("Code", "Name");
            string sRightClass = GetRightClass(data, op["SelectCmB2"].ToString());
            string sRightKey = null;
            if (op["strbutRight"].ToString() == "0")
                sRightKey = RightKey(op["RightCode"], op["RightIndex"]);
            string sType = op["SelectCmB1"].ToString();
            DataTable dtObject = data.Tables[sType == "0" ? "Users" : "Roles"];
            foreach (DataRow dr in dtObject.Rows)
            {
                AddObject(data, dt, dr["Code"].ToString(), dr["Name"].ToString(), "", sRightClass, sRightKey);
            }
            if (sType == "2")
            {
                //角色下的用户
                foreach (DataRow drRole in dtObject.Rows)
                {
                    foreach (DataRow dr in data.Tables["RoleUsers"].Select("RoleCode='" + drRole["Code"] + "'"))
                    {
                        DataRow drUser = data.Tables["Users"].Select("Code='" + dr["UserCode"] + "'")[0];
                        AddObject(data, dt, drUser["Code"].ToString(), drUser["Name"].ToString(), drRole["Code"].ToString(), sRightClass, sRightKey);
                    }
                }
            }
            return dt;
        }

        private void AddObject(DataSet data, DataTable dt, string sCode, string sName, string sParentCode, string sRightClass, string sRightKey)
        {
            string sFlag = sRightKey != null && FindGrant(data, sCode, sRightClass, sRightKey) != null ? "1" : "0";
            dt.Rows.Add(new object[] { sCode, sName, sParentCode, sFlag });
        }

        //按对象授权：对象在该类别的权限改为TreeTable的各行
        private DataTable SavePrjRight(DataSet data, DataRow op, DataSet InDataSet)
        {
            string sCode = op["UserCode"].ToString();
            string sRightClass = GetRightClass(data, op["SelectCmB2"].ToString());
            DataTable dtGrants = data.Tables["Grants"];
            for (int i = dtGrants.Rows.Count - 1; i >= 0; i--)
            {
                if (dtGrants.Rows[i]["Code"].ToString() == sCode && dtGrants.Rows[i]["RightClass"].ToString() == sRightClass)
                    dtGrants.Rows.RemoveAt(i);
            }
            DataTable dtTree = InDataSet.Tables["TreeTable"];
            foreach (DataRow dr in dtTree.Rows)
            {
                string sBillRight = dtTree.Columns.Contains("BillRight") ? dr["BillRight"].ToString() : "";
                dtGrants.Rows.Add(new object[] { sCode, sRightClass, dr["RightIndex"], sBillRight });
            }
            data.WriteXml(sDataFile, XmlWriteMode.WriteSchema);
            return new DataTable("ReturnTable");
        }

        //按权限授权：NewFlag为1的对象授予该权限，为0的收回
        private DataTable SavePrjLeft(DataSet data, DataRow op, DataSet InDataSet)
        {
            string sRightClass = GetRightClass(data, op["SelectCmB2"].ToString());
            string sRightCode = op["RightCode"].ToString();
            string sBillRight = op["BillRight"].ToString();
            string sRightKey = RightKey(sRightCode, sBillRight);
            foreach (DataRow dr in InDataSet.Tables["BaseSetDataTable"].Rows)
            {
                DataRow drGrant = FindGrant(data, dr["Code"].ToString(), sRightClass, sRightKey);
                if (drGrant != null)
                    data.Tables["Grants"].Rows.Remove(drGrant);
                if (dr["NewFlag"].ToString() == "1")
                    data.Tables["Grants"].Rows.Add(new object[] { dr["Code"], sRightClass, sRightCode, sBillRight });
            }
            data.WriteXml(sDataFile, XmlWriteMode.WriteSchema);
            return new DataTable("ReturnTable");
        }
    }
}
