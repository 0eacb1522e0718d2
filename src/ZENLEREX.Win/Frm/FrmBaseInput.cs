/*
 * Base for data-entry forms that adds one public flag on top of Form, true by default, for showing
 * a state explanation.
 */
using System;
using System.Windows.Forms;

namespace ZENLEREX.Win.Frm
{
    /// <summary>
    /// 录入窗体基类
    /// </summary>
    public class FrmBaseInput : Form
    {
        private bool _StateExplain = true;
        //是否显示状态说明
        public bool StateExplain
        {
            get
            {
                return _StateExplain;
            }
            set
            {
                _StateExplain = value;
            }
        }
    }
}
