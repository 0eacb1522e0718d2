/*
 * Sets the shared web service from an XML file in the application folder, then creates the
 * user-rights form, gives it the database name, and runs it as the main window. The service is
 * assigned before the form is created.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ZENLEREX.Client.Gy;
using ZENLEREX.Win.Common;
using ZENLEREX.WebService;

namespace UserRight
{
    /// <summary>
    /// 客户端外壳的示例：连接应用服务器（替身）并打开用户权限界面
    /// </summary>
    public class Program
    {
        [STAThread]
        public static void Main()
        {
            StaticVariable.sZENLEREXWebService = new ZENLEREXWebService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZENLEREX.xml"));
            Gy_UserRight frm = new Gy_UserRight();
            frm.DataBasesName = "ZENLEREX";
            Application.Run(frm);
        }
    }
}
