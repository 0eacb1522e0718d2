/*
 * A Windows Forms screen that grants rights to users and roles. The left tree lists users, roles,
 * or roles with their users. The right tree lists the rights of the class chosen in comRight. The
 * two radio buttons decide which tree has checkboxes and which tree supplies the single selected
 * target. Every load and save builds a DataSet with CreatInDataSet plus an OperationData table,
 * sends it through StaticVariable.sZENLEREXWebService.Execute, and reads errors from the returned
 * Exception table. Handlers share integer flags (SelectChanged, SelectRight, SelectUserOrRight,
 * UserRoleChange, iBeginRight) that decide whether the next query rebuilds a tree or only
 * refreshes its check marks.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using System.Data;
using ZENLEREX.Win.Frm;

namespace ZENLEREX.Client.Gy
{
    /// <summary>
    /// 用户和角色选项授权
    /// </summary>
    public class Gy_UserRight : FrmBaseInput
    {
        private Panel panel1;
        public ToolBar toolBarBase;
        public ImageList imageListBase;
        private ToolBarButton toolBarButton1;
        private ToolBarButton ExitButton;
        private ToolBarButton SaveButton;
        private ImageList UserImageList;
        private ToolBarButton SelectButton;
        private ToolBarButton CopyButton;
        private ToolBarButton QueryButton;
        private Panel panel3;
        private Panel panel2;
        private Splitter splitter1;
        private TreeView tvUser;
        private Label label1;
        /// <summary>
        /// Copy of the last server-loaded object list with an added NameToChar column; the filter
        /// text box selects from it locally instead of calling the server.
        /// </summary>
        private DataTable Dt_UserRoleData;
        private TextBox txtUserRole;
        private RadioButton butUserRole;
        private TreeView tvRight;
        private RadioButton butRight;
        private ComboBox comUserOrRole;
        private ComboBox comRight;
        private HelpProvider helpProviderBase;
        /// <summary>
        /// Right type name without its three-character prefix, set by AddTreeNode; while it is
        /// 单据权限, GetRecursive matches only the part of a tag before the first '-'.
        /// </summary>
        private string _curcmbright;
        /// <summary>
        /// Copy of the object rows from the last server load; in object mode a NewFlag column
        /// records check changes, and saving sends only the rows whose Flag and NewFlag differ.
        /// </summary>
        private DataTable ObjectTable;
        /// <summary>
        /// Code scheme that holds a value only during one GetRightData call and is cleared
        /// afterwards, so other calls pass an empty value.
        /// </summary>
        private string MenuListCodeScheme = "";
        /// <summary>
        /// When 1, QueryAllUserOperation filters Dt_UserRoleData by the text box instead of
        /// querying the server, then sets it back to 0.
        /// </summary>
        int UserRoleChange = 0;
        /// <summary>
        /// When 1, QueryOperation only refreshes check marks on the existing right tree and then
        /// resets it to 0.
        /// </summary>
        int SelectRight = 0;
        /// <summary>
        /// When 1, the next server load in QueryAllUserOperation rebuilds the user tree and
        /// Dt_UserRoleData; that load resets it to 0.
        /// </summary>
        int SelectUserOrRight = 0;
        /// <summary>
        /// While SelectRight is 0, this chooses how QueryOperation treats the right tree: 1 or 2
        /// rebuild it; 0 with a selected object only refreshes checks. QueryOperation sets it back
        /// to 0.
        /// </summary>
        private int SelectChanged = 0;
        /// <summary>
        /// Full text of the previously chosen right type, e.g. 03-单据权限; compared with the current
        /// text to detect switching into or out of bill rights.
        /// </summary>
        private string SelectRightName = "";
        /// <summary>
        /// Starts at 1 and is set to 1 again by an object type change; the next user selection sets
        /// it to 2.
        /// </summary>
        int iBeginRight = 1;
        private IContainer components = null;
        public Gy_UserRight()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container's components are disposed here before the base form
            // disposes itself.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        string _DataBasesName;
        /// <summary>
        /// Database name copied into the DataBasesName column of every request except
        /// QueryCodeScheme; Load already sends it, so it must be set before the form loads.
        /// </summary>
        public string DataBasesName
        {
            get
            {
                return _DataBasesName;
            }
            set
            {
                _DataBasesName = value;
            }
        }


        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Gy_UserRight));
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolBarBase = new System.Windows.Forms.ToolBar();
            this.SaveButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.CopyButton = new System.Windows.Forms.ToolBarButton();
            this.SelectButton = new System.Windows.Forms.ToolBarButton();
            this.QueryButton = new System.Windows.Forms.ToolBarButton();
            this.ExitButton = new System.Windows.Forms.ToolBarButton();
            this.imageListBase = new System.Windows.Forms.ImageList(this.components);
            this.UserImageList = new System.Windows.Forms.ImageList(this.components);
            this.helpProviderBase = new System.Windows.Forms.HelpProvider();
            this.panel3 = new System.Windows.Forms.Panel();
            this.txtUserRole = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comRight = new System.Windows.Forms.ComboBox();
            this.comUserOrRole = new System.Windows.Forms.ComboBox();
            this.butRight = new System.Windows.Forms.RadioButton();
            this.butUserRole = new System.Windows.Forms.RadioButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.tvRight = new System.Windows.Forms.TreeView();
            this.tvUser = new System.Windows.Forms.TreeView();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.Controls.Add(this.toolBarBase);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(640, 42);
            this.panel1.TabIndex = 13;
            // 
            // toolBarBase
            // 
            this.toolBarBase.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.toolBarBase.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.toolBarBase.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.SaveButton,
            this.toolBarButton1,
            this.CopyButton,
            this.SelectButton,
            this.QueryButton,
            this.ExitButton});
            this.toolBarBase.ButtonSize = new System.Drawing.Size(37, 39);
            this.toolBarBase.Divider = false;
            this.toolBarBase.Dock = System.Windows.Forms.DockStyle.None;
            this.toolBarBase.DropDownArrows = true;
            this.toolBarBase.ImageList = this.imageListBase;
            this.toolBarBase.Location = new System.Drawing.Point(10, 1);
            this.toolBarBase.Name = "toolBarBase";
            this.toolBarBase.ShowToolTips = true;
            this.toolBarBase.Size = new System.Drawing.Size(641, 43);
            this.toolBarBase.TabIndex = 13;
            this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
            // 
            // SaveButton
            // 
            this.SaveButton.ImageIndex = 13;
            this.SaveButton.Tag = "SaveButton";
            this.SaveButton.Text = "授权";
            // 
            // toolBarButton1
            // 
            this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // CopyButton
            // 
            this.CopyButton.ImageIndex = 16;
            this.CopyButton.Tag = "CopyButton";
            this.CopyButton.Text = "复制";
            this.CopyButton.Visible = false;
            // 
            // SelectButton
            // 
            this.SelectButton.ImageIndex = 11;
            this.SelectButton.Tag = "SelectButton";
            this.SelectButton.Text = "定位";
            this.SelectButton.Visible = false;
            // 
            // QueryButton
            // 
            this.QueryButton.ImageIndex = 11;
            this.QueryButton.Tag = "QueryButton";
            this.QueryButton.Text = "查询";
            this.QueryButton.Visible = false;
            // 
            // ExitButton
            // 
            this.ExitButton.ImageIndex = 10;
            this.ExitButton.Tag = "ExitButton";
            this.ExitButton.Text = "退出";
            // 
            // imageListBase
            // 
            this.imageListBase.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListBase.ImageSize = new System.Drawing.Size(20, 20);
            this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBase.ImageStream")));
            this.imageListBase.TransparentColor = System.Drawing.Color.FromArgb(((System.Byte)(213)), ((System.Byte)(221)), ((System.Byte)(231)));
            // 
            // UserImageList
            // 
            this.UserImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.UserImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.UserImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("UserImageList.ImageStream")));
            this.UserImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.txtUserRole);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.comRight);
            this.panel3.Controls.Add(this.comUserOrRole);
            this.panel3.Controls.Add(this.butRight);
            this.panel3.Controls.Add(this.butUserRole);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 42);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(640, 39);
            this.panel3.TabIndex = 30;
            // 
            // txtUserRole
            // 
            this.txtUserRole.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtUserRole.Location = new System.Drawing.Point(553, 9);
            this.txtUserRole.Name = "txtUserRole";
            this.txtUserRole.Size = new System.Drawing.Size(80, 21);
            this.txtUserRole.TabIndex = 5;
            this.txtUserRole.Text = "";
            this.txtUserRole.TextChanged += new System.EventHandler(this.txtUserRole_TextChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(489, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 17);
            this.label1.TabIndex = 4;
            this.label1.Text = "对象过滤:";
            // 
            // comRight
            // 
            this.comRight.Location = new System.Drawing.Point(304, 10);
            this.comRight.Name = "comRight";
            this.comRight.Size = new System.Drawing.Size(128, 20);
            this.comRight.TabIndex = 1;
            this.comRight.SelectedIndexChanged += new System.EventHandler(this.comRight_SelectedIndexChanged);
            // 
            // comUserOrRole
            // 
            this.comUserOrRole.Location = new System.Drawing.Point(88, 10);
            this.comUserOrRole.Name = "comUserOrRole";
            this.comUserOrRole.Size = new System.Drawing.Size(112, 20);
            this.comUserOrRole.TabIndex = 2;
            this.comUserOrRole.SelectedIndexChanged += new System.EventHandler(this.comUserOrRole_SelectedIndexChanged);
            // 
            // butRight
            // 
            this.butRight.Checked = true;
            this.butRight.Location = new System.Drawing.Point(224, 10);
            this.butRight.Name = "butRight";
            this.butRight.Size = new System.Drawing.Size(80, 20);
            this.butRight.TabIndex = 1;
            this.butRight.TabStop = true;
            this.butRight.Text = "功能类型:";
            this.butRight.Click += new System.EventHandler(this.butRight_Click);
            // 
            // butUserRole
            // 
            this.butUserRole.Location = new System.Drawing.Point(8, 10);
            this.butUserRole.Name = "butUserRole";
            this.butUserRole.Size = new System.Drawing.Size(80, 20);
            this.butUserRole.TabIndex = 0;
            this.butUserRole.Text = "对象类型:";
            this.butUserRole.Click += new System.EventHandler(this.butUserRole_Clicked);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.splitter1);
            this.panel2.Controls.Add(this.tvRight);
            this.panel2.Controls.Add(this.tvUser);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 81);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(640, 357);
            this.panel2.TabIndex = 31;
            // 
            // splitter1
            // 
            this.splitter1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(236)), ((System.Byte)(243)));
            this.splitter1.Location = new System.Drawing.Point(200, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(4, 357);
            this.splitter1.TabIndex = 31;
            this.splitter1.TabStop = false;
            // 
            // tvRight
            // 
            this.tvRight.CheckBoxes = true;
            this.tvRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvRight.HideSelection = false;
            this.tvRight.ImageIndex = -1;
            this.tvRight.Indent = 19;
            this.tvRight.ItemHeight = 16;
            this.tvRight.Location = new System.Drawing.Point(200, 0);
            this.tvRight.Name = "tvRight";
            this.tvRight.SelectedImageIndex = -1;
            this.tvRight.Size = new System.Drawing.Size(440, 357);
            this.tvRight.TabIndex = 28;
            this.tvRight.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvRight_AfterCheck);
            this.tvRight.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvRight_AfterSelect);
            // 
            // tvUser
            // 
            this.tvUser.Dock = System.Windows.Forms.DockStyle.Left;
            this.tvUser.HideSelection = false;
            this.tvUser.ImageList = this.UserImageList;
            this.tvUser.Location = new System.Drawing.Point(0, 0);
            this.tvUser.Name = "tvUser";
            this.tvUser.Size = new System.Drawing.Size(200, 357);
            this.tvUser.TabIndex = 29;
            this.tvUser.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvUser_AfterCheck);
            this.tvUser.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvUser_AfterSelect);
            // 
            // Gy_UserRight
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(236)), ((System.Byte)(243)));
            this.ClientSize = new System.Drawing.Size(640, 438);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel1);
            this.helpProviderBase.SetHelpKeyword(this, "");
            this.helpProviderBase.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.KeywordIndex);
            this.Name = "Gy_UserRight";
            this.helpProviderBase.SetShowHelp(this, true);
            this.StateExplain = false;
            this.Text = "用户权限";
            this.Load += new System.EventHandler(this.RightSetting_Load);
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        //菜单加载
        private void RightSetting_Load(object sender, System.EventArgs e)
        {
            //--
            SelectUserOrRight = 1;
            //--
            QueryCodeTvUserOrRole();
            // Binds comRight to the server's right classes; the index 1 set below must exist, so
            // the list needs at least two classes.
            QueryCodeTvRightClass();
            // Changing SelectedIndex raises the SelectedIndexChanged handlers, which can already
            // query the server and fill the trees before the explicit QueryAllUserOperation call
            // below.
            comUserOrRole.SelectedIndex = 0;
            comRight.SelectedIndex = 1;
            //--
            QueryAllUserOperation(tvUser);
            //--
            if (tvUser.Nodes.Count > 0)
            {

                // Selecting the first node raises tvUser_AfterSelect, which loads the right tree
                // for that node in function-type mode.
                tvUser.SelectedNode = tvUser.Nodes[0];

                // Cleared after that selection so the rebuild choice made by the handler does not
                // carry into later queries.
                SelectChanged = 0;
            }
            //
            SelectRightName = comRight.Text;
        }
        //工具栏
        private void toolBarBase_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {

            // Only buttons with a Tag are dispatched, and only Save and Exit have cases, so the
            // hidden Copy, Select and Query buttons do nothing here.
            if (e.Button.Tag == null)
                return;
            switch (e.Button.Tag.ToString())
            {
                case "SaveButton":
                    SaveRightSetting();
                    // Reset whether or not the save succeeded, so the next right query with a
                    // selected object refreshes checks rather than rebuilding.
                    SelectChanged = 0;
                    break;
                case "ExitButton":
                    Close();
                    break;
            }
        }
        //获取权限选中数据
        private DataTable GetRightData()
        {
            string sRightCmb = comRight.Text;
            // Right type texts carry a three-character prefix, e.g. 03-单据权限 becomes 单据权限; the text
            // must be at least three characters long for Substring.
            sRightCmb = sRightCmb.Substring(3, sRightCmb.Length - 3);
            // In function-type mode the checked leaves of the right tree are paired with the
            // selected object; otherwise the checked leaves of the user tree are paired with the
            // selected right.
            if (butRight.Checked)
            {
                DataTable dtCheck = CallRecursive(tvRight);
                DataTable AllNode = null;
                // These four types use hierarchical codes, so each checked leaf is expanded into
                // all its ancestor prefixes through the code scheme; other types keep only the
                // distinct checked tags.
                if (sRightCmb == "功能权限" || sRightCmb == "部门权限" || sRightCmb == "物料分类权限" || sRightCmb == "预算部门权限")
                {
                    MenuListCodeScheme = QueryCodeScheme(sRightCmb);
                    AllNode = GetParentCode(MenuListCodeScheme, dtCheck);
                    // Cleared so later calls that pass MenuListCodeScheme see an empty value.
                    MenuListCodeScheme = "";
                }
                else
                {
                    AllNode = GetParentCode2Cell(MenuListCodeScheme, dtCheck);
                }
                //----------
                DataTable RightData = new DataTable("TreeTable");
                RightData.Columns.Add("Code");
                RightData.Columns.Add("RightIndex");
                // Bill rights get a third column because their tags have the form code-bill.
                if (sRightCmb == "单据权限")
                    RightData.Columns.Add("BillRight");
                DataRow Row = null;
                for (int i = 0; i < AllNode.Rows.Count; i++)
                {
                    Row = RightData.NewRow();
                    // Every row carries the selected object's tag; the root label of the user tree
                    // has an empty tag.
                    Row["Code"] = tvUser.SelectedNode.Tag.ToString();
                    if (sRightCmb == "单据权限")
                    {
                        string sValue = AllNode.Rows[i]["Value"].ToString();
                        // The tag is split at its first '-', e.g. B01-3 gives RightIndex B01 and
                        // BillRight 3; a tag without '-' makes Substring throw.
                        Row["RightIndex"] = sValue.Substring(0, sValue.IndexOf("-"));
                        Row["BillRight"] = sValue.Substring(sValue.IndexOf("-") + 1);
                    }
                    else
                    {
                        string sValue = AllNode.Rows[i]["Value"].ToString();
                        Row["RightIndex"] = sValue;
                    }
                    RightData.Rows.Add(Row);
                }
                return RightData;
            }
            else
            {
                // In object mode only checked leaves of the user tree count, so in the combined
                // tree a checked role with users contributes only its users.
                DataTable dtCheck = CallRecursive(tvUser);
                DataTable AllNode = GetParentCode2Cell(MenuListCodeScheme, dtCheck);
                //----------
                DataTable RightData = new DataTable("TreeTable");
                RightData.Columns.Add("Code");
                RightData.Columns.Add("RightIndex");
                DataRow Row = null;
                string sRightCode = "";
                // The right code is the selected right node's full tag, or empty when the right
                // tree has no nodes.
                if (tvRight.Nodes.Count > 0)
                    sRightCode = tvRight.SelectedNode.Tag.ToString();
                for (int i = 0; i < AllNode.Rows.Count; i++)
                {
                    Row = RightData.NewRow();
                    Row["Code"] = sRightCode;
                    string sValue = AllNode.Rows[i]["Value"].ToString();
                    Row["RightIndex"] = sValue;
                    RightData.Rows.Add(Row);
                }
                return RightData;
            }
        }
        /// <summary>
        /// 保存用户和角色对权限项目的操作
        /// </summary>
        /// <returns></returns>
        private bool SaveRightSetting()
        {
            // The object type index (0, 1 or 2) is sent as SelectCmB1 and may be overridden to 1
            // below.
            int ipara1 = comUserOrRole.SelectedIndex;

            //判断用户和权限是否选择，左边权限不能为树
            if (butRight.Checked)//1
            {
                // With no objects loaded, nothing is saved and false is returned without a
                // message.
                if (tvUser.Nodes.Count <= 0)
                {
                    return false;
                }
                // A selected node with children is either one of the three root labels or a role
                // in the combined tree.
                if (tvUser.SelectedNode.Nodes.Count > 0)
                {
                    if (tvUser.SelectedNode.Text == "角色和用户" || tvUser.SelectedNode.Text == "角色" || tvUser.SelectedNode.Text == "用户")
                    {
                        MessageWindow.Show("请先选择要授权的用户！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    // TreeNode.ToString gives 'TreeNode: ' followed by the text. Its last five
                    // characters are compared with the five-character label 角色和用户, and a match
                    // means a role under the combined root, which is then saved as a role (index
                    // 1).
                    string sLast = tvUser.SelectedNode.Parent.ToString();
                    sLast = sLast.Substring(sLast.Length - 5, 5);
                    if (sLast == "角色和用户")
                        ipara1 = 1;
                }
                //-------
                DataTable RightData = GetRightData();
                //---
                DataSet SaveDataSet = new AccessDataSet().CreatInDataSet("Gy_UserRight_SavePrjRight");
                string sUserCode = "";
                if (tvUser.Nodes.Count > 0)
                    sUserCode = tvUser.SelectedNode.Tag.ToString();
                DataTable dtOperation = new DataTable("OperationData");
                //dtOperation保存基本数据
                dtOperation.Columns.Add("DataBasesName");
                dtOperation.Columns.Add("SelectCmB1");
                dtOperation.Columns.Add("SelectCmB2");
                dtOperation.Columns.Add("UserCode");
                dtOperation.Columns.Add("Root");
                DataRow dtOperaRow = dtOperation.NewRow();
                dtOperaRow["DataBasesName"] = DataBasesName;
                dtOperaRow["SelectCmB1"] = ipara1;
                dtOperaRow["SelectCmB2"] = comRight.Text;
                dtOperaRow["UserCode"] = sUserCode;

                dtOperation.Rows.Add(dtOperaRow);
                SaveDataSet.Tables.Add(dtOperation);
                SaveDataSet.Tables.Add(RightData);
                //--
                DataSet ReturnDataSet = new DataSet();
                // Execute returns false on failure, and the error text is then read from the first
                // row of the returned Exception table.
                if (StaticVariable.sZENLEREXWebService.Execute(SaveDataSet, ref ReturnDataSet))
                {
                    MessageWindow.Show("授权成功！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return true;
                }
                else
                {
                    MessageWindow.Show(ReturnDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
                        StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

            }
            else//2
            {
                //------
                string sRightCmb = comRight.Text;
                sRightCmb = sRightCmb.Substring(3, sRightCmb.Length - 3);
                //------
                DataTable LeftData = GetRightData();
                //--
                DataSet SaveDataSet = new AccessDataSet().CreatInDataSet("Gy_UserRight_SavePrjLeft");
                DataTable dtOperation = new DataTable("OperationData");
                dtOperation.Columns.Add("DataBasesName");
                dtOperation.Columns.Add("SelectCmB1");
                dtOperation.Columns.Add("SelectCmB2");
                dtOperation.Columns.Add("RightCode");
                DataRow dtOperaRow = dtOperation.NewRow();
                dtOperaRow["DataBasesName"] = DataBasesName;
                dtOperaRow["SelectCmB1"] = comUserOrRole.SelectedIndex;
                dtOperaRow["SelectCmB2"] = comRight.Text;
                string sRightCode = "";
                if (tvRight.Nodes.Count > 0)
                    sRightCode = tvRight.SelectedNode.Tag.ToString();
                // Non-bill rights send the whole selected tag as RightCode with an empty
                // BillRight; bill rights split the tag at its first '-' into RightCode and
                // BillRight.
                if (!"单据权限".Equals(sRightCmb))
                {
                    dtOperaRow["RightCode"] = sRightCode;
                    dtOperation.Columns.Add("BillRight");
                    dtOperaRow["BillRight"] = "";
                }
                else
                {
                    dtOperation.Columns.Add("BillRight");
                    string stag = "";
                    if (tvRight.Nodes.Count > 0)
                        stag = tvRight.SelectedNode.Tag.ToString();
                    dtOperaRow["RightCode"] = stag.Substring(0, stag.IndexOf("-"));
                    string sBillCode = stag.Substring(stag.IndexOf("-") + 1);
                    //--
                    dtOperaRow["BillRight"] = sBillCode;
                }
                //--
                dtOperation.Rows.Add(dtOperaRow);
                SaveDataSet.Tables.Add(dtOperation);
                SaveDataSet.Tables.Add(LeftData);
                //--
                if (ObjectTable != null)
                {
                    //可能存在通过拷贝添加授权的情况，此时不进行对象授权更改操作
                    if (ObjectTable.Columns["NewFlag"] == null)
                    {
                        // Without a NewFlag column no object check has changed since the last
                        // load, so success is reported without calling the server.
                        MessageWindow.Show("授权成功！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return true;
                    }
                    // Only rows whose NewFlag differs from Flag are copied into a table with
                    // ObjectTable's schema and sent as a third table.
                    DataTable dtTemp = ObjectTable.Clone();
                    DataRow[] rws = ObjectTable.Select("Flag<>NewFlag");
                    // No differing rows means nothing to send, and success is reported without
                    // calling the server.
                    if (rws.Length == 0)
                    {
                        MessageWindow.Show("授权成功！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return true;
                    }
                    foreach (DataRow r in rws)
                    {
                        dtTemp.Rows.Add(r.ItemArray);
                    }
                    SaveDataSet.Tables.Add(dtTemp);
                }
                DataSet ReturnDataSet = new DataSet();
                if (StaticVariable.sZENLEREXWebService.Execute(SaveDataSet, ref ReturnDataSet))
                {
                    //保存成功后才标记为已保存
                    if (ObjectTable != null)
                    {
                        // Flag takes the saved NewFlag only after the server accepts, so a failed
                        // save keeps the differences for the next attempt.
                        foreach (DataRow r in ObjectTable.Select("Flag<>NewFlag"))
                            r["Flag"] = r["NewFlag"].ToString().Trim();
                    }
                    MessageWindow.Show("授权成功！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return true;
                }
                else
                {
                    MessageWindow.Show(ReturnDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
                        StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
        }
        //检查新增的对象，如果没有NewFlag的话则添加
        private void CheckNewFlagColumn()
        {
            // Added on the first check change, with each NewFlag starting as the trimmed Flag, so
            // only later changes show up as differences.
            if (ObjectTable != null && ObjectTable.Columns["NewFlag"] == null)
            {
                //添加NewFlag列,用于以后保存做对比
                ObjectTable.Columns.Add("NewFlag");
                //--
                for (int i = 0; i < ObjectTable.Rows.Count; i++)
                    ObjectTable.Rows[i]["NewFlag"] = ObjectTable.Rows[i]["Flag"].ToString().Trim();
            }
        }
        #region 查询权限选中数据
        /// <summary>
        /// 右侧树controlview查询树表，用树状结构显示出来
        /// </summary>
        /// <returns></returns>
        private bool QueryOperation(TreeView tv)
        {
            // The prefix is stripped only when the text is longer than three characters, so short
            // texts pass through unchanged here.
            string sCmb = comRight.Text;
            if (sCmb.Length > 3)
                sCmb = sCmb.Substring(3, sCmb.Length - 3);
            string sUserCode = "";
            if (tvUser.Nodes.Count > 0)
                sUserCode = tvUser.SelectedNode.Tag.ToString();
            //----------
            DataSet SaveDataSet = new AccessDataSet().CreatInDataSet("Gy_UserRight_UserTree");
            DataTable dtOperation = new DataTable("OperationData");
            dtOperation.Columns.Add("DataBasesName");
            dtOperation.Columns.Add("SelectCmB2");
            dtOperation.Columns.Add("UserCode");
            dtOperation.Columns.Add("UserOrRole");
            DataRow dtOperaRow = dtOperation.NewRow();
            dtOperaRow["DataBasesName"] = DataBasesName;
            dtOperaRow["SelectCmB2"] = comRight.Text;
            dtOperaRow["UserCode"] = sUserCode;
            // UserOrRole is 1 only when the object type text is exactly 1-角色; users and the
            // combined list both send 0.
            dtOperaRow["UserOrRole"] = (comUserOrRole.Text.Trim() != "1-角色") ? "0" : "1";
            dtOperation.Rows.Add(dtOperaRow);
            SaveDataSet.Tables.Add(dtOperation);
            //--
            DataSet ReturnDataSet = new DataSet();
            if (StaticVariable.sZENLEREXWebService.Execute(SaveDataSet, ref ReturnDataSet))
            {
                DataTable dtCodeHelp = new DataTable();
                // A reply without BaseSetDataTable yields an empty table with no columns.
                if (ReturnDataSet.Tables.Contains("BaseSetDataTable"))
                    dtCodeHelp = ReturnDataSet.Tables["BaseSetDataTable"].Copy();
                // With SelectRight 0, the right tree is rebuilt when the selected object code is
                // empty or SelectChanged is 1 or 2; otherwise CommonClass.RightTreeCallRecursive
                // applies the returned rows to the existing tvRight. SelectRight 1 always takes
                // that second path and is then reset.
                if (SelectRight == 0)
                {
                    if (sUserCode.Trim() == "" || SelectChanged == 1)
                    {
                        AddTreeNode(dtCodeHelp, tv);
                    }
                    else
                    {
                        if (SelectChanged == 2)
                            AddTreeNode(dtCodeHelp, tv);
                        else
                            CommonClass.RightTreeCallRecursive(tvRight, dtCodeHelp);
                    }
                    SelectChanged = 0;
                }
                else
                {
                    SelectChanged = 0;
                    tvRight.BeginUpdate();
                    CommonClass.RightTreeCallRecursive(tvRight, dtCodeHelp);
                    tvRight.EndUpdate();
                    SelectRight = 0;
                }
                //--
                if (tvRight.Nodes.Count > 0)
                    tvRight.SelectedNode = tvRight.Nodes[0];
                return true;
            }
            else
            {
                //--
                MessageWindow.Show(ReturnDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
                    StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                //
                tvUser.Nodes.Clear();
                return false;
            }
        }
        //左侧树controlview查询树表，用树状结构显示出来
        private bool QueryAllUserOperation(TreeView tv)
        {
            // In object mode the right code comes from the selected right node's tag.
            string sRightCode = "";
            if (tvRight.Nodes.Count > 0)
                sRightCode = tvRight.SelectedNode.Tag.ToString();
            // Single quotes are doubled so the filter text can sit inside the quoted literals of
            // the DataTable.Select expressions below.
            string sUserOrRole = txtUserRole.Text.Trim().Replace("'", "''");
            string sRightCmb = comRight.Text;
            sRightCmb = sRightCmb.Substring(3, sRightCmb.Length - 3);
            //----------
            DataSet SaveDataSet = new AccessDataSet().CreatInDataSet("Gy_UserRight_AllProject");
            DataTable dtOperation = new DataTable("OperationData");
            dtOperation.Columns.Add("DataBasesName");
            dtOperation.Columns.Add("SelectCmB1");
            dtOperation.Columns.Add("SelectCmB2");
            dtOperation.Columns.Add("strbutRight");
            dtOperation.Columns.Add("RightIndex");
            DataRow dtOperaRow = dtOperation.NewRow();
            dtOperaRow["DataBasesName"] = DataBasesName;
            dtOperaRow["SelectCmB1"] = comUserOrRole.SelectedIndex.ToString();
            dtOperaRow["SelectCmB2"] = comRight.Text;
            // strbutRight tells the server which mode is active; in function-type mode RightIndex
            // is sent empty and no RightCode column is added.
            if (butRight.Checked)
            {
                dtOperaRow["strbutRight"] = "1";
                dtOperaRow["RightIndex"] = "";//临时填充，无实际意义
            }
            else
            {
                dtOperation.Columns.Add("RightCode");
                dtOperaRow["strbutRight"] = "0";
                if (sRightCmb == "单据权限")
                {
                    // Bill tags are split at the first '-': B01-3 sends RightCode B01 and
                    // RightIndex 3, while a tag without '-' or starting with it sends 0 for both.
                    int iEquIndex = sRightCode.IndexOf("-");
                    if (iEquIndex > 0)
                    {
                        //--
                        string sSubString = sRightCode.Substring(iEquIndex + 1, sRightCode.Length - iEquIndex - 1);
                        dtOperaRow["RightIndex"] = sSubString;
                        dtOperaRow["RightCode"] = sRightCode.Substring(0, iEquIndex);
                    }
                    else
                    {
                        //
                        dtOperaRow["RightIndex"] = "0";
                        dtOperaRow["RightCode"] = "0";
                    }
                }
                else
                {
                    dtOperaRow["RightIndex"] = "";//临时填充，无实际意义
                    dtOperaRow["RightCode"] = sRightCode;
                }
            }
            dtOperation.Rows.Add(dtOperaRow);
            SaveDataSet.Tables.Add(dtOperation);
            //-----
            DataRow[] Row = null;
            DataSet ReturnDataSet = new DataSet();

            // UserRoleChange 0 means a server load; 1 means filtering the rows already held in
            // Dt_UserRoleData.
            if (UserRoleChange == 0)
            {
                if (StaticVariable.sZENLEREXWebService.Execute(SaveDataSet, ref ReturnDataSet))
                {
                    DataTable dtCodeHelp = ReturnDataSet.Tables["BaseSetDataTable"];
                    // ObjectTable is replaced by a fresh copy without NewFlag, so any reload drops
                    // unsaved check changes in the user tree.
                    ObjectTable = dtCodeHelp.Copy();
                    // SelectUserOrRight 1 rebuilds the user tree and the filter data. Otherwise
                    // bill rights also rebuild them, and CommonClass.UserOrRoleTreeCallRecursive
                    // is then applied to tvUser with the returned rows.
                    if (SelectUserOrRight == 1)
                    {
                        AddUserTreeNode(dtCodeHelp, tv);

                        //--
                        Dt_UserRoleData = dtCodeHelp.Copy();
                        // NameToChar holds CommonFunction.GetFirstLetter of each trimmed Name, so
                        // the filter box matches either a Code prefix or a NameToChar prefix.
                        Dt_UserRoleData.Columns.Add("NameToChar");
                        for (int i = 0; i < Dt_UserRoleData.Rows.Count; i++)
                            Dt_UserRoleData.Rows[i]["NameToChar"] = CommonFunction.GetFirstLetter(Dt_UserRoleData.Rows[i]["Name"].ToString().Trim());

                    }
                    else
                    {
                        if (sRightCmb == "单据权限" || SelectRightName == "03-单据权限")
                        {
                            AddUserTreeNode(dtCodeHelp, tv);

                            //--
                            Dt_UserRoleData = dtCodeHelp.Copy();
                            Dt_UserRoleData.Columns.Add("NameToChar");
                            for (int i = 0; i < Dt_UserRoleData.Rows.Count; i++)
                                Dt_UserRoleData.Rows[i]["NameToChar"] = CommonFunction.GetFirstLetter(Dt_UserRoleData.Rows[i]["Name"].ToString().Trim());
                        }
                        tvUser.BeginUpdate();
                        CommonClass.UserOrRoleTreeCallRecursive(tvUser, dtCodeHelp);
                        tvUser.EndUpdate();
                    }
                    //--
                    SelectUserOrRight = 0;
                    // Selecting the first node raises tvUser_AfterSelect, which can reload the
                    // right tree.
                    if (tvUser.Nodes.Count > 0)
                        tvUser.SelectedNode = tvUser.Nodes[0];
                    return true;
                }
                else
                {
                    //--
                    MessageWindow.Show(ReturnDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
                        StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    //
                    tvUser.Nodes.Clear();
                    return false;
                }
            }
            else
            {
                //对查询出来的结果进行过滤
                switch (comUserOrRole.SelectedIndex)
                {
                    // In the combined list, AND binds tighter than OR in DataTable expressions, so
                    // the ParentCode condition applies only to the NameToChar match.
                    case 2:
                        string sParentCodes = string.Empty;
                        Row = Dt_UserRoleData.Select("Code LIKE '" + sUserOrRole + "%' OR NameToChar LIKE '" + sUserOrRole + "%' AND ParentCode <> ''");
                        // Builds a quoted list such as 'R1','R2' from the parents of the matching
                        // rows; the trailing comma is removed next.
                        foreach (DataRow dr in Row)
                            sParentCodes += "'" + dr["ParentCode"].ToString().Trim() + "',";
                        if (sParentCodes.Length > 0)
                        {
                            sParentCodes = sParentCodes.Remove(sParentCodes.Length - 1, 1);
                            // The second pass keeps the matches plus the top-level rows whose Code
                            // is in that list. Sorting by ParentCode puts the empty ParentCode of
                            // those rows first, so AddUserTreeNode adds each parent before its
                            // children.
                            string sRowFilter = "Code LIKE '" + sUserOrRole + "%' OR NameToChar LIKE '" + sUserOrRole + "%' OR (ParentCode = '' AND Code IN (" + sParentCodes + "))";
                            Row = Dt_UserRoleData.Select(sRowFilter, "ParentCode");
                        }
                        break;
                    default://用户或者角色
                        Row = Dt_UserRoleData.Select("Code LIKE '" + sUserOrRole + "%' OR NameToChar LIKE '" + sUserOrRole + "%'");
                        break;
                }

                // When nothing matches, the tree keeps its previous content.
                if (Row.Length > 0)
                {
                    DataTable dtCodeHelp = Dt_UserRoleData.Clone();
                    foreach (DataRow dr in Row)
                        dtCodeHelp.Rows.Add(dr.ItemArray);
                    AddUserTreeNode(dtCodeHelp, tv);
                }
                // Reset so the next call goes back to the server.
                UserRoleChange = 0;
                //--
                if (tvUser.Nodes.Count > 0)
                    tvUser.SelectedNode = tvUser.Nodes[0];
                //--------
                return true;
            }
        }
        #endregion
        //加载权限树
        private void AddTreeNode(DataTable dtCodeHelp, TreeView tvTree)
        {
            // Right rows need RightName, RightCode, ParentCode and Flag columns; Flag must parse
            // as an integer, and 1 marks the node checked.
            string sNameField = "RightName";
            string sKeyField = "RightCode";
            string sLinkField = "ParentCode";
            string sLinkValue = "";
            //--
            string sRightCmb = comRight.Text;
            // A right type text of three characters or fewer leaves the tree untouched.
            if (sRightCmb.Length <= 3)
                return;
            sRightCmb = sRightCmb.Substring(3, sRightCmb.Length - 3);
            // Remembered for GetRecursive, which compares bill tags by their part before '-'.
            _curcmbright = sRightCmb;
            //------
            tvTree.BeginUpdate();
            tvTree.Nodes.Clear();
            tvTree.EndUpdate();
            //--
            for (int i = 0; i < dtCodeHelp.Rows.Count; i++)
            {
                DataRow dr = dtCodeHelp.Rows[i];
                string sName = dr[sNameField].ToString().Trim();
                string sKey = dr[sKeyField].ToString().Trim();
                sLinkValue = dr[sLinkField].ToString().Trim();
                int iForCheck = int.Parse(dr["Flag"].ToString());
                TreeNode newNode;
                if (sRightCmb == "单据权限")
                {
                    // Bill keys have the form code-bill; only the part before the first '-' is
                    // shown, while the full key stays in Tag.
                    string sRightCode = sKey.Substring(0, sKey.IndexOf("-"));
                    newNode = new TreeNode("(" + sRightCode + ")" + sName);
                }
                else
                {
                    newNode = new TreeNode("(" + sKey + ")" + sName);
                }
                newNode.Tag = sKey;
                if (iForCheck == 1)
                    newNode.Checked = true;
                // Rows with an empty ParentCode become expanded top-level nodes. Other rows attach
                // to the first node whose key matches ParentCode, so a parent must come earlier in
                // the rows, and a row whose parent is not found is left out.
                if (sLinkValue == "")
                {
                    tvTree.Nodes.Add(newNode);
                    newNode.Expand();
                    continue;
                }
                TreeNode n = CallRecursive(tvTree, sLinkValue);
                if (n != null)
                {
                    n.Nodes.Add(newNode);
                }
            }
            // For 功能权限 the method returns before the final pass that expands every top-level node.
            if (sRightCmb == "功能权限")
                return;
            TreeNodeCollection tvNodes = tvTree.Nodes;
            foreach (TreeNode tn in tvNodes)
                tn.Expand();
        }
        /// <summary>
        /// Set to 1 only while AddUserTreeNode builds the combined tree, so GetRecursive compares
        /// full tags even when bill rights are loaded.
        /// </summary>
        int iUserAndRole = 0;
        //加载用户树
        private void AddUserTreeNode(DataTable dtCodeHelp, TreeView tvTree)
        {
            //--
            if (dtCodeHelp.Rows.Count == 0)
            {
                // An empty result leaves the user tree with no nodes at all, not even a root
                // label.
                tvTree.BeginUpdate();
                tvTree.Nodes.Clear();
                tvTree.EndUpdate();
                return;
            }
            string sNameField = "Name";
            string sKeyField = "Code";
            string sLinkField = "";
            string sLinkValue = "";
            tvTree.BeginUpdate();
            tvTree.Nodes.Clear();
            tvTree.EndUpdate();
            TreeNode rootNode = new TreeNode("");
            // The object type index picks the root label and images: 0 is users with image 0, 1 is
            // roles with image 8, and 2 is roles with users linked by ParentCode.
            switch (comUserOrRole.SelectedIndex)
            {
                case 0:
                    rootNode = new TreeNode("用户");
                    tvTree.ImageIndex = 0;
                    tvTree.SelectedImageIndex = 0;

                    break;
                case 1:
                    rootNode = new TreeNode("角色");
                    tvTree.ImageIndex = 8;
                    tvTree.SelectedImageIndex = 8;
                    break;
                case 2:
                    sLinkField = "ParentCode";
                    rootNode = new TreeNode("角色和用户");
                    tvTree.ImageIndex = 0;
                    break;
                default:
                    break;
            }
            // The root's empty Tag is how the save and check handlers recognise it as no object.
            rootNode.Tag = "";
            tvTree.Nodes.Add(rootNode);

            // Users or roles alone become a flat list under the root, all expanded.
            if (comUserOrRole.SelectedIndex != 2)
            {
                for (int i = 0; i < dtCodeHelp.Rows.Count; i++)
                {
                    DataRow dr = dtCodeHelp.Rows[i];
                    string sName = dr[sNameField].ToString().Trim();
                    string sKey = dr[sKeyField].ToString().Trim();
                    int iForCheck = int.Parse(dr["Flag"].ToString());
                    TreeNode newNode = new TreeNode("(" + sKey + ")" + sName);
                    if (iForCheck == 1)
                        newNode.Checked = true;
                    newNode.Tag = sKey;
                    rootNode.Nodes.Add(newNode);
                }
                tvTree.ExpandAll();
            }
            else
            {
                // In the combined list, rows with an empty ParentCode go under the root with image
                // 8. Each other row attaches to the first node whose tag equals its ParentCode and
                // is left out if that node is not in the tree yet.
                iUserAndRole = 1;
                rootNode.ImageIndex = 8;
                rootNode.SelectedImageIndex = 8;
                for (int i = 0; i < dtCodeHelp.Rows.Count; i++)
                {
                    DataRow dr = dtCodeHelp.Rows[i];
                    string sName = dr[sNameField].ToString().Trim();
                    string sKey = dr[sKeyField].ToString().Trim();
                    sLinkValue = dr[sLinkField].ToString().Trim();
                    int iForCheck = int.Parse(dr["Flag"].ToString());
                    TreeNode newNode = new TreeNode("(" + sKey + ")" + sName);
                    if (iForCheck == 1)
                        newNode.Checked = true;
                    newNode.Tag = sKey;
                    if (sLinkValue == "")
                    {
                        newNode.ImageIndex = 8;
                        newNode.SelectedImageIndex = 8;
                        rootNode.Nodes.Add(newNode);
                        tvTree.ExpandAll();
                        continue;
                    }
                    newNode.SelectedImageIndex = 0;

                    TreeNode n = CallRecursive(tvTree, sLinkValue);
                    if (n != null)
                    {
                        n.Nodes.Add(newNode);
                    }
                }
            }
            // Reset so later searches in other trees use the bill-key comparison again.
            iUserAndRole = 0;
        }
        //按键值递归查找结点
        private TreeNode GetRecursive(TreeNode treeNode, string sKey)
        {
            // Depth-first search that returns the first node in pre-order whose key equals sKey.
            // While bill rights are loaded and the combined user tree is not being built, the key
            // is the part of the tag before the first '-', which such tags must contain.
            string sNodeKey;
            if (treeNode.Tag != null)
            {
                sNodeKey = treeNode.Tag.ToString();
                if (_curcmbright == "单据权限" && iUserAndRole != 1)
                    sNodeKey = sNodeKey.Substring(0, sNodeKey.IndexOf("-"));
                if (sNodeKey == sKey)
                    return treeNode;
            }
            //--
            TreeNode n;
            foreach (TreeNode tn in treeNode.Nodes)
            {
                n = GetRecursive(tn, sKey);
                if (n != null)
                    return n;
            }
            return null;
        }
        //在整棵树中按键值查找结点
        private TreeNode CallRecursive(TreeView treeView, string sKey)
        {
            // Searches each top-level node in turn and stops at the first match.
            TreeNodeCollection tvNodes = treeView.Nodes;
            TreeNode n;
            foreach (TreeNode tn in tvNodes)
            {
                n = GetRecursive(tn, sKey);
                if (n != null)
                    return n;
            }
            return null;
        }
        //找出树的选中的结点
        private DataTable CallRecursive(TreeView treeView)
        {
            // Collects every checked node that has no children, in pre-order, with its Tag and
            // Text. Checked parents are not collected themselves; for coded types GetParentCode
            // later rebuilds ancestors from the leaf codes.
            DataTable CheckTable = new DataTable("CheckTable");
            DataRow newRow = null;
            CheckTable.Columns.Add("NodeTag");
            CheckTable.Columns.Add("NodeIndex");
            TreeNodeCollection tvNodes = treeView.Nodes;
            foreach (TreeNode tn in tvNodes)
            {
                if (tn.Checked && tn.Nodes.Count == 0)
                {
                    newRow = CheckTable.NewRow();
                    newRow["NodeTag"] = tn.Tag.ToString();
                    newRow["NodeIndex"] = tn.Text;
                    CheckTable.Rows.Add(newRow);
                }
                GetRecursive(tn, CheckTable);
            }
            return CheckTable;
        }
        /// <summary>
        /// Recursive helper that appends the checked leaves below one node to dtCheck.
        /// </summary>
        private void GetRecursive(TreeNode treeNode, DataTable dtCheck)
        {
            DataRow newRow = null;
            foreach (TreeNode tn in treeNode.Nodes)
            {
                if (tn.Checked && tn.Nodes.Count == 0)
                {
                    newRow = dtCheck.NewRow();
                    newRow["NodeTag"] = tn.Tag.ToString();
                    newRow["NodeIndex"] = tn.Text;
                    dtCheck.Rows.Add(newRow);
                }
                GetRecursive(tn, dtCheck);
            }
        }
        /// <summary>
        /// 从选中权限的结果中拆解出所有的权限树的父指针
        /// </summary>
        /// <param name="CodeRule"></param>
        /// <param name="dtRight"></param>
        /// <returns></returns>
        private DataTable GetParentCode(string CodeRule, DataTable dtRight)
        {
            // An empty scheme falls back to 22222, which the loop reads as five segments of two
            // characters each.
            if (CodeRule == "")
                CodeRule = "22222";
            DataTable AllNode = new DataTable("AllNode");
            AllNode.Columns.Add("Value");
            DataRow AddNew = null;
            //查询条件处理
            int irighttag = 0;
            int isum = 0;
            string sTag = "";
            foreach (DataRow r in dtRight.Rows)
            {
                // Each digit is a segment length. With scheme 22222 and tag 010203, the prefixes
                // 01, 0102 and 010203 are added, and the loop stops once the running sum 6 equals
                // the tag length. Prefixes already present are skipped, so shared ancestors appear
                // once. A tag whose length falls between two running sums makes Substring throw.
                irighttag = r["NodeTag"].ToString().Trim().Length;
                isum = 0;
                sTag = "";
                for (int i = 0; i < CodeRule.Length; i++)
                {
                    // Each character of the scheme must be a digit, or int.Parse throws.
                    isum = isum + int.Parse(CodeRule[i].ToString());
                    sTag = r["NodeTag"].ToString().Substring(0, isum);
                    //--
                    if (AllNode.Select("Value='" + sTag + "'").Length <= 0)
                    {
                        AddNew = AllNode.NewRow();
                        AddNew["Value"] = sTag;
                        AllNode.Rows.Add(AddNew);
                    }
                    if (isum == irighttag)
                    {
                        break;
                    }
                }
            }
            return AllNode;
        }
        /// <summary>
        /// 对权限树进行选中操作
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="CheckFlag"></param>
        private void CheckRecursive(TreeNode treeNode, bool CheckFlag)
        {
            // Sets every descendant to CheckFlag; the node itself is left as it is.
            foreach (TreeNode tn in treeNode.Nodes)
            {
                tn.Checked = CheckFlag;
                CheckRecursive(tn, CheckFlag);
            }
        }
        /// <summary>
        /// Unchecks every descendant of the node, at every depth.
        /// </summary>
        private void CheckClear(TreeNode treeNode, bool CheckFlag)
        {
            foreach (TreeNode tn in treeNode.Nodes)
            {
                tn.Checked = false;
                CheckClear(tn, CheckFlag);
            }
        }
        //工具树点选应用
        private void tvRight_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // A check in the right tree cascades to all descendants and marks the next right query
            // as a check refresh.
            SelectChanged = 0;
            CheckRecursive(e.Node, e.Node.Checked);
        }
        //用户
        private void tvUser_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            //
            string sCmb = comRight.Text;
            sCmb = sCmb.Substring(3, sCmb.Length - 3);
            if (butRight.Checked)
            {
                // In function-type mode the right tree is reloaded for every selection, since a
                // node count is never negative. For bill rights, SelectChanged 2 forces a full
                // rebuild instead of a check refresh.
                if (SelectRightName != comRight.Text || iBeginRight == 1 || tvUser.SelectedNode.Nodes.Count >= 0)
                {
                    iBeginRight = 2;
                    if (sCmb == "单据权限" && butRight.Checked)
                        SelectChanged = 2;
                    QueryOperation(tvRight);
                }
                //--
                SelectRight = 0;
            }
        }
        //左侧树被选中
        private void tvUser_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // SelectChanged 1 marks the next right query as a rebuild, and the check cascades to
            // all descendants of the node.
            SelectChanged = 1;
            CheckRecursive(e.Node, e.Node.Checked);
            if (ObjectTable != null)
            {
                string key = e.Node.Tag.ToString().Trim();
                // The root's empty tag is skipped. For other nodes, the object's own row and any
                // rows whose ParentCode is this code (users under a role) get NewFlag 1 or 0. The
                // code must exist in ObjectTable.
                if (key == "") return;
                //检查NewFlag列
                CheckNewFlagColumn();
                //--
                ObjectTable.Select("Code='" + key + "'")[0]["NewFlag"] = e.Node.Checked ? "1" : "0";
                //--
                DataRow[] rows = ObjectTable.Select("ParentCode='" + key + "'");
                foreach (DataRow dr in rows)
                    dr["NewFlag"] = e.Node.Checked ? "1" : "0";
            }
        }
        //右侧内容发生变化
        private void txtUserRole_TextChanged(object sender, System.EventArgs e)
        {
            // Filtering runs only once the user tree has nodes, because it reads Dt_UserRoleData
            // from an earlier load.
            if (tvUser.Nodes.Count > 0)
            {
                UserRoleChange = 1;
                QueryAllUserOperation(tvUser);
                SelectChanged = 0;
            }
        }
        //对象类型选择发生变化
        private void comUserOrRole_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Both modes reset the same flags, so the next load rebuilds the user tree from the
            // server and the next right query only refreshes checks.
            if (butRight.Checked)
            {
                UserRoleChange = 0;
                SelectRight = 1;
                SelectChanged = 1;
                SelectUserOrRight = 1;
                iBeginRight = 1;
                QueryAllUserOperation(tvUser);
            }
            else
            {
                UserRoleChange = 0;
                SelectRight = 1;
                SelectChanged = 1;
                SelectUserOrRight = 1;
                iBeginRight = 1;
                QueryAllUserOperation(tvUser);
            }
        }
        //功能类型
        private void comRight_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Cleared so a change of right type makes the next right query follow the
            // SelectChanged rules again.
            SelectRight = 0;
            string sCmb = "";
            if (butRight.Checked)
            {
                sCmb = comRight.Text;
                if (sCmb.Length > 3)
                    sCmb = sCmb.Substring(3, sCmb.Length - 3);
                // Switching to or from bill rights reloads the user tree; other types rebuild the
                // right tree with SelectChanged 1.
                if (SelectRightName == "03-单据权限" || sCmb == "单据权限")
                    QueryAllUserOperation(tvUser);
                else
                {
                    SelectChanged = 1;
                    QueryOperation(tvRight);
                }
                //--
                SelectRightName = comRight.Text;
                //--
                txtUserRole.Focus();
            }
            else
            {
                // In object mode only the right tree is reloaded for the new type.
                sCmb = comRight.Text;
                sCmb = sCmb.Substring(3, sCmb.Length - 3);
                QueryOperation(tvRight);
                SelectRightName = comRight.Text;
            }
        }
        //找出选中的结点的结果集
        private DataTable GetParentCode2Cell(string CodeRule, DataTable dtRight)
        {
            // Turns checked-node rows into Value and Text rows. Non-bill tags are kept once each,
            // while bill tags keep duplicates.
            string sCmb = comRight.Text;
            sCmb = sCmb.Substring(3, sCmb.Length - 3);

            DataTable AllNode = new DataTable("AllNode");
            AllNode.Columns.Add("Value");
            AllNode.Columns.Add("Text");
            AllNode.Columns.Add("Bill");
            DataRow AddNew = null;
            string sTag = "";
            string sText = "";
            //查询条件处理
            foreach (DataRow r in dtRight.Rows)
            {
                sTag = r["NodeTag"].ToString();
                sText = r["NodeIndex"].ToString();

                if (!"单据权限".Equals(sCmb))
                {
                    if (AllNode.Select("Value='" + sTag + "'").Length <= 0)
                    {

                        AddNew = AllNode.NewRow();
                        AddNew["Value"] = sTag;
                        AddNew["Text"] = sText;
                        AllNode.Rows.Add(AddNew);
                    }
                }
                else
                {
                    AddNew = AllNode.NewRow();
                    AddNew["Value"] = sTag;
                    AddNew["Text"] = sText;
                    AllNode.Rows.Add(AddNew);
                }
            }
            return AllNode;
        }
        //权限树
        private TreeNode RightTreeGetRecursive(TreeNode treeNode, DataTable dt)
        {
            // Sets each node's check from the Flag of the first row whose RightCode equals the
            // trimmed tag, and nodes without a row keep their state. No path returns a node, so
            // the whole tree is visited and null comes back.
            if (treeNode.Tag != null)
            {
                string sNodeKey = treeNode.Tag.ToString().Trim();
                DataRow[] row = dt.Select("RightCode='" + sNodeKey + "'");
                if (row != null && row.Length > 0)
                {
                    int check = int.Parse(row[0]["Flag"].ToString());

                    treeNode.Checked = check == 1;
                }
            }
            //--
            TreeNode n;
            foreach (TreeNode tn in treeNode.Nodes)
            {
                n = RightTreeGetRecursive(tn, dt);
                if (n != null)
                    return n;
            }
            return null;
        }
        //遍历权限树
        private TreeNode RightTreeCallRecursive(TreeView treeView, DataTable dt)
        {
            // The extra row with an empty RightCode gets Flag 1 only when no row has Flag 0; for
            // example, flags 1, 1, 0 give 0. A node tagged with an empty string is therefore
            // checked only when every listed right is granted. The row is added to the caller's
            // table.
            int ibuttag = 1;
            //--检验从查询出来的权限集是否与所有权限一致
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["Flag"].ToString() == "0")
                {
                    ibuttag = 0;
                    break;
                }
            }
            DataRow row = dt.NewRow();
            row["RightCode"] = "";
            row["RightName"] = "";
            row["Flag"] = ibuttag;
            dt.Rows.Add(row);
            TreeNodeCollection tvNodes = treeView.Nodes;
            TreeNode n;
            //--
            foreach (TreeNode tn in tvNodes)
            {
                n = RightTreeGetRecursive(tn, dt);
                if (n != null)
                    return n;
            }
            return null;

        }
        //对象类型选项
        private bool QueryCodeTvUserOrRole()
        {
            // The entry order gives indexes 0, 1 and 2, which AddUserTreeNode, the filter switch
            // and SaveRightSetting rely on, while QueryOperation compares the text 1-角色.
            comUserOrRole.Items.AddRange(new object[] { 
				"0-用户", 
				"1-角色", 
				"2-角色和用户" });
            return true;
        }
        #region 功能分类类型
        /// <summary>
        /// Binds comRight to the server's right classes, showing RightClassName with RightClass as
        /// the value. A missing BaseSetDataTable leaves the box unbound but still returns true.
        /// </summary>
        private bool QueryCodeTvRightClass()
        {
            DataSet SaveDataSet = new AccessDataSet().CreatInDataSet("Gy_UserRight_RightClass");
            DataTable dtOperation = new DataTable("OperationData");
            dtOperation.Columns.Add("DataBasesName");
            DataRow dtOperaRow = dtOperation.NewRow();
            dtOperaRow["DataBasesName"] = DataBasesName;
            dtOperation.Rows.Add(dtOperaRow);
            SaveDataSet.Tables.Add(dtOperation);
            //--
            DataSet ReturnDataSet = new DataSet();
            if (StaticVariable.sZENLEREXWebService.Execute(SaveDataSet, ref ReturnDataSet))
            {
                DataTable dtCodeHelp = ReturnDataSet.Tables["BaseSetDataTable"];
                if (dtCodeHelp != null)
                {
                    comRight.DataSource = dtCodeHelp;
                    comRight.ValueMember = "RightClass";
                    comRight.DisplayMember = "RightClassName";
                }
                return true;
            }
            else
            {
                //--
                MessageWindow.Show(ReturnDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
                    StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        #endregion
        //功能类型添加和保存按钮判断
        private void butRight_Click(object sender, System.EventArgs e)
        {
            // Switching to function-type mode: bill rights reload the user tree and other types
            // reload the right tree, then checkboxes move from the user tree to the right tree.
            string sCmb = comRight.Text;
            sCmb = sCmb.Substring(3, sCmb.Length - 3);
            if (SelectRightName == "03-单据权限" || sCmb == "单据权限")
                QueryAllUserOperation(tvUser);
            else
                QueryOperation(tvRight);
            //--
            tvUser.CheckBoxes = false;
            tvRight.CheckBoxes = true;
            //--
            if (comUserOrRole.Text.Trim() != "2-角色和用户")
                tvUser.ExpandAll();
        }
        //树的控制
        private void tvRight_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            string sCmb = comRight.Text;
            sCmb = sCmb.Substring(3, sCmb.Length - 3);

            // In object mode a bill node with children disables Save, so a bill right can only be
            // saved from a leaf. Any selection in object mode then reloads the user tree for the
            // newly selected right.
            if (tvRight.SelectedNode.Nodes.Count > 0 && sCmb == "单据权限" && butUserRole.Checked)
            {
                SaveButton.Enabled = false;
            }
            else
            {
                SaveButton.Enabled = true;
            }
            if (butUserRole.Checked)
                QueryAllUserOperation(tvUser);
        }

        /// <summary>
        /// Switching to object mode moves checkboxes from the right tree to the user tree and
        /// reloads the user tree for bill rights.
        /// </summary>
        private void butUserRole_Clicked(object sender, System.EventArgs e)
        {
            //
            string sCmb = comRight.Text;
            sCmb = sCmb.Substring(3, sCmb.Length - 3);
            //--
            tvRight.CheckBoxes = false;
            if (sCmb == "单据权限")
            {
                QueryAllUserOperation(tvUser);
            }
            else if (sCmb == "功能权限")
            {
                //不进行收缩和扩展处理
                //不影响效率
            }
            else
            {
                tvRight.ExpandAll();
            }
            tvUser.CheckBoxes = true;
            // SelectRight 1 makes the next right query only refresh checks.
            SelectRight = 1;
        }
        //取编码方案
        private string QueryCodeScheme(string sItemCode)
        {
            // Maps the right type name to the item code used for the scheme lookup; unlisted types
            // send an empty ItemCode.
            switch (sItemCode)
            {
                case "功能权限":
                    sItemCode = "MenuSet";
                    break;
                case "部门权限":
                    sItemCode = "Gy_Department";
                    break;
                case "物料分类权限":
                    sItemCode = "Gy_MaterialGroupItem";
                    break;
                case "预算部门权限":
                    sItemCode = "Gy_Department";
                    break;
                default:
                    sItemCode = "";
                    break;
            }
            //--
            string sCodeScheme = "";
            DataSet SaveDataSet = new AccessDataSet().CreatInDataSet("Gy_UserRight_CodeScheme");
            DataTable dtOperation = new DataTable("OperationData");
            dtOperation.Columns.Add("ItemCode");
            DataRow dtOperaRow = dtOperation.NewRow();
            dtOperaRow["ItemCode"] = sItemCode;
            dtOperation.Rows.Add(dtOperaRow);
            SaveDataSet.Tables.Add(dtOperation);
            //--
            DataSet ReturnDataSet = new DataSet();
            if (StaticVariable.sZENLEREXWebService.Execute(SaveDataSet, ref ReturnDataSet))
            {
                DataTable dtReturn = ReturnDataSet.Tables["ReturnTable"];
                if (dtReturn != null)
                {
                    // The scheme is read from the first row of ReturnTable; a missing table or a
                    // failed call returns an empty string, and GetParentCode then uses 22222.
                    sCodeScheme = dtReturn.Rows[0]["CodeScheme"].ToString().Trim();
                    return sCodeScheme;
                }
                return sCodeScheme;
            }
            else
            {
                //--
                MessageWindow.Show(ReturnDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),
                    StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return sCodeScheme;
            }
        }
    }
}
