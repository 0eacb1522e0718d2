/*
 * Drives the Gy_UserRight permission screen through its controls as a user would, and checks both
 * the trees it shows and what it writes back. Each test instance copies ZENLEREX.xml from the
 * output folder into a fresh temporary folder and points the global
 * StaticVariable.sZENLEREXWebService at that copy, so one test's saves never reach another.
 * Dispose deletes that folder. A 50 ms timer closes each modal message box as it appears and
 * records its text in Messages, which the tests assert on. Helpers find controls and tree nodes by
 * name or display text, and toolbar buttons are pressed through reflection.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Gy;
using ZENLEREX.Win.Common;
using ZENLEREX.WebService;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZENLEREX.Client.Gy.Tests
{
    /// <summary>
    /// 用户权限界面：如示例外壳一样连接应用服务器替身（数据文件的副本）并打开界面
    /// </summary>
    public class Gy_UserRightTests : IDisposable
    {
        /// <summary>
        /// Path of this test's private copy of the data file; Dispose deletes its whole folder.
        /// </summary>
        private string sDataFile;
        /// <summary>
        /// Texts of the message boxes closed by CloseMessages, in the order they appeared; tests
        /// compare it against the exact messages they expect.
        /// </summary>
        private ArrayList Messages = new ArrayList();
        /// <summary>
        /// Every form opened through Open, kept so Dispose can release it, including a first screen
        /// that a test replaced by calling Open again.
        /// </summary>
        private ArrayList Screens = new ArrayList();
        /// <summary>
        /// This is the Windows Forms timer, so Tick runs on the UI thread and is also pumped by a
        /// message box's modal loop; that is how a dialog shown during a button press gets closed
        /// instead of blocking the test.
        /// </summary>
        private Timer timer = new Timer();

        public Gy_UserRightTests()
        {
            // A random folder per instance keeps the copies apart, while the file keeps the name
            // ZENLEREX.xml, which ServerFailureShowsItsMessage expects to find in the error text.
            string sDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(sDir);
            sDataFile = Path.Combine(sDir, "ZENLEREX.xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZENLEREX.xml"), sDataFile);
            // The field is static and shared by every test, so parallel runs would let one test
            // replace another's service; the assembly attribute above turns parallel runs off.
            StaticVariable.sZENLEREXWebService = new ZENLEREXWebService(sDataFile);
            //关闭模态提示并记下内容
            timer.Interval = 50;
            timer.Tick += new EventHandler(CloseMessages);
            timer.Start();
        }

        public void Dispose()
        {
            // Stopping the timer first keeps CloseMessages from ticking while the forms are being
            // disposed.
            timer.Stop();
            foreach (Form frm in Screens)
                frm.Dispose();
            // Deleting recursively also removes any .bak file left next to the data file.
            Directory.Delete(Path.GetDirectoryName(sDataFile), true);
        }

        private void CloseMessages(object sender, EventArgs e)
        {
            // The forms are copied into a list first, because closing one removes it from
            // Application.OpenForms, and that collection cannot change while it is being
            // enumerated.
            ArrayList forms = new ArrayList(Application.OpenForms);
            foreach (Form frm in forms)
            {
                // A form counts as a message box only when its type has a non-public instance
                // field named msgbox_text; every other form, including the screen under test,
                // stays open.
                FieldInfo text = frm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Messages.Add(text.GetValue(frm));
                    frm.Close();
                }
            }
        }

        private Gy_UserRight Open()
        {
            Gy_UserRight frm = new Gy_UserRight();
            frm.DataBasesName = "ZENLEREX";
            Screens.Add(frm);
            frm.Show();
            // Lets queued window messages run before the test inspects the freshly shown form.
            Application.DoEvents();
            return frm;
        }

        private static Control Find(Form frm, string sName)
        {
            // Searches all nested controls. A name that is not found makes the [0] index throw
            // rather than return null.
            return frm.Controls.Find(sName, true)[0];
        }

        private static TreeView Tree(Form frm, string sName)
        {
            return (TreeView)Find(frm, sName);
        }

        private static TreeNode Node(TreeNodeCollection nodes, string sText)
        {
            // Depth-first with each parent before its children, so when a text occurs twice only
            // the first node in this order is returned.
            foreach (TreeNode tn in nodes)
            {
                if (tn.Text == sText)
                    return tn;
                TreeNode n = Node(tn.Nodes, sText);
                if (n != null)
                    return n;
            }
            // No node has the text: Select then clears the selection, and a caller reading
            // Node(...).Checked throws.
            return null;
        }

        private static TreeNode Node(Form frm, string sTree, string sText)
        {
            return Node(Tree(frm, sTree).Nodes, sText);
        }

        private static void Select(Form frm, string sTree, string sText)
        {
            // Assigning SelectedNode raises BeforeSelect and AfterSelect just as a click would.
            Tree(frm, sTree).SelectedNode = Node(frm, sTree, sText);
        }

        private static void SetIndex(Form frm, string sCombo, int iIndex)
        {
            ((ComboBox)Find(frm, sCombo)).SelectedIndex = iIndex;
        }

        //按工具栏按钮
        private void Press(Form frm, string sTag)
        {
            // ToolBar has no public way to click a button, so the protected OnButtonClick is
            // invoked to raise ButtonClick for the matching button. A button whose Tag is null or
            // differs from sTag is skipped.
            ToolBar bar = (ToolBar)Find(frm, "toolBarBase");
            foreach (ToolBarButton button in bar.Buttons)
            {
                if (sTag.Equals(button.Tag))
                    typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(button) });
            }
            Application.DoEvents();
        }

        private static string[] Texts(TreeNodeCollection nodes)
        {
            // Only the direct children, in tree order.
            string[] texts = new string[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
                texts[i] = nodes[i].Text;
            return texts;
        }

        /// <summary>
        /// The names, the counts and the default class 02-部门权限 come from the copied ZENLEREX.xml,
        /// and loading must not raise any message box.
        /// </summary>
        [Fact]
        public void OpenShowsObjectTypesRightClassesUsersAndRights()
        {
            Gy_UserRight frm = Open();
            ComboBox comUserOrRole = (ComboBox)Find(frm, "comUserOrRole");
            ComboBox comRight = (ComboBox)Find(frm, "comRight");
            Assert.Equal(new object[] { "0-用户", "1-角色", "2-角色和用户" }, new ArrayList(comUserOrRole.Items).ToArray());
            Assert.Equal(6, comRight.Items.Count);
            Assert.Equal("02-部门权限", comRight.Text);
            TreeView tvUser = Tree(frm, "tvUser");
            Assert.Equal("用户", tvUser.Nodes[0].Text);
            Assert.Equal(new string[] { "(001)张三", "(002)李四", "(003)王五" }, Texts(tvUser.Nodes[0].Nodes));
            Assert.Equal(new string[] { "(01)总经办", "(02)财务部" }, Texts(Tree(frm, "tvRight").Nodes));
            Assert.Empty(Messages);
        }

        [Fact]
        public void BrowseShowsHeldRightsClassTreesAndObjectTypes()
        {
            Gy_UserRight frm = Open();
            Select(frm, "tvUser", "(001)张三");
            Assert.True(Node(frm, "tvRight", "(0201)会计科").Checked);
            Assert.False(Node(frm, "tvRight", "(0202)出纳科").Checked);
            //单据及其单据权限
            SetIndex(frm, "comRight", 2);
            Assert.Equal(new string[] { "(CG01)新增", "(CG01)审核" }, Texts(Node(frm, "tvRight", "(CG01)采购订单").Nodes));
            // Index 1 switches the object tree to roles only.
            SetIndex(frm, "comUserOrRole", 1);
            Assert.Equal("角色", Tree(frm, "tvUser").Nodes[0].Text);
            Assert.Equal(new string[] { "(R01)管理员", "(R02)财务" }, Texts(Tree(frm, "tvUser").Nodes[0].Nodes));
            //角色和用户：用户在其角色下
            SetIndex(frm, "comUserOrRole", 2);
            Assert.Equal("角色和用户", Tree(frm, "tvUser").Nodes[0].Text);
            Assert.Equal(new string[] { "(002)李四", "(003)王五" }, Texts(Node(frm, "tvUser", "(R02)财务").Nodes));
            Assert.Empty(Messages);
        }

        [Fact]
        public void GrantByObjectStoresCheckedRightsWithTheirParentCodes()
        {
            Gy_UserRight frm = Open();
            SetIndex(frm, "comRight", 0);
            Select(frm, "tvUser", "(002)李四");
            Node(frm, "tvRight", "(010102)用户密码").Checked = true;
            Press(frm, "SaveButton");
            Assert.Equal(new object[] { "授权成功！" }, Messages.ToArray());

            // A second screen is opened, so the checks read what was written to the data file
            // rather than the first screen's own ticks.
            frm = Open();
            SetIndex(frm, "comRight", 0);
            Select(frm, "tvUser", "(002)李四");
            Assert.True(Node(frm, "tvRight", "(010102)用户密码").Checked);
            // Only the ticked right and its ancestors are stored. With three two-digit segments,
            // 010102 has the parents 0101 and 01, while its sibling 010101 stays unticked.
            Assert.False(Node(frm, "tvRight", "(010101)用户权限").Checked);
            //编码方案222给出的上级编码
            Assert.True(Node(frm, "tvRight", "(0101)用户管理").Checked);
            Assert.True(Node(frm, "tvRight", "(01)基础设置").Checked);
            Assert.False(Node(frm, "tvRight", "(02)采购管理").Checked);
        }

        [Theory]
        [InlineData(2, "(CG01)审核", "(CG01)新增")]
        [InlineData(5, "(02)成品库", "(01)原料库")]
        public void GrantByObjectStoresBillRightsAndOtherClasses(int iRightClass, string sChecked, string sUnchecked)
        {
            // Index 2 is the class with bills and their bill rights, and index 5 is another class.
            // In each, one leaf is ticked and its sibling must still be unticked after the reload.
            Gy_UserRight frm = Open();
            SetIndex(frm, "comRight", iRightClass);
            Select(frm, "tvUser", "(002)李四");
            Node(frm, "tvRight", sChecked).Checked = true;
            Press(frm, "SaveButton");
            Assert.Equal(new object[] { "授权成功！" }, Messages.ToArray());

            frm = Open();
            SetIndex(frm, "comRight", iRightClass);
            Select(frm, "tvUser", "(002)李四");
            Assert.True(Node(frm, "tvRight", sChecked).Checked);
            Assert.False(Node(frm, "tvRight", sUnchecked).Checked);
        }

        [Fact]
        public void GrantWithRootSelectedAsksForUserAndStoresNothing()
        {
            Gy_UserRight frm = Open();
            // The file's bytes are taken before the press, so equal bytes afterwards show that the
            // refused save wrote nothing.
            byte[] before = File.ReadAllBytes(sDataFile);
            Select(frm, "tvUser", "用户");
            Node(frm, "tvRight", "(01)总经办").Checked = true;
            Press(frm, "SaveButton");
            Assert.Equal(new object[] { "请先选择要授权的用户！" }, Messages.ToArray());
            Assert.Equal(before, File.ReadAllBytes(sDataFile));
        }

        [Fact]
        public void GrantByRightGrantsCheckedAndTakesUncheckedObjects()
        {
            Gy_UserRight frm = Open();
            ((RadioButton)Find(frm, "butUserRole")).PerformClick();
            Select(frm, "tvRight", "(0201)会计科");
            Assert.True(Node(frm, "tvUser", "(001)张三").Checked);
            Assert.False(Node(frm, "tvUser", "(003)王五").Checked);
            Node(frm, "tvUser", "(001)张三").Checked = false;
            Node(frm, "tvUser", "(003)王五").Checked = true;
            Press(frm, "SaveButton");
            Assert.Equal(new object[] { "授权成功！" }, Messages.ToArray());

            // Selecting another right and then coming back reloads the object ticks from the saved
            // data.
            Select(frm, "tvRight", "(01)总经办");
            Select(frm, "tvRight", "(0201)会计科");
            Assert.False(Node(frm, "tvUser", "(001)张三").Checked);
            Assert.True(Node(frm, "tvUser", "(003)王五").Checked);
            //保存失败后再次授权，仍送出这些更改
            Node(frm, "tvUser", "(003)王五").Checked = false;
            // With the file moved away the service cannot read it, so this save fails. The file is
            // restored before the second press.
            File.Move(sDataFile, sDataFile + ".bak");
            Press(frm, "SaveButton");
            File.Move(sDataFile + ".bak", sDataFile);
            Press(frm, "SaveButton");
            Select(frm, "tvRight", "(01)总经办");
            Select(frm, "tvRight", "(0201)会计科");
            Assert.False(Node(frm, "tvUser", "(003)王五").Checked);
        }

        [Fact]
        public void GrantByRightToRoleGrantsItsUsers()
        {
            Gy_UserRight frm = Open();
            ((RadioButton)Find(frm, "butUserRole")).PerformClick();
            SetIndex(frm, "comUserOrRole", 2);
            Select(frm, "tvRight", "(01)总经办");
            // Ticking the role also ticks its users, as the next assertion shows for (003)王五.
            Node(frm, "tvUser", "(R02)财务").Checked = true;
            Assert.True(Node(frm, "tvUser", "(003)王五").Checked);
            Press(frm, "SaveButton");
            Assert.Equal(new object[] { "授权成功！" }, Messages.ToArray());

            // Reloading through another right shows that the role and each of its users were
            // stored.
            Select(frm, "tvRight", "(02)财务部");
            Select(frm, "tvRight", "(01)总经办");
            Assert.True(Node(frm, "tvUser", "(R02)财务").Checked);
            Assert.True(Node(frm, "tvUser", "(002)李四").Checked);
            Assert.True(Node(frm, "tvUser", "(003)王五").Checked);
            Assert.False(Node(frm, "tvUser", "(R01)管理员").Checked);
        }

        [Fact]
        public void GrantByRightInBillRights()
        {
            Gy_UserRight frm = Open();
            ((RadioButton)Find(frm, "butUserRole")).PerformClick();
            SetIndex(frm, "comRight", 2);
            ToolBar bar = (ToolBar)Find(frm, "toolBarBase");
            //有下级的单据结点不能授权
            Select(frm, "tvRight", "(CG01)采购订单");
            Assert.False(bar.Buttons[0].Enabled);
            Select(frm, "tvRight", "(CG01)新增");
            Assert.True(bar.Buttons[0].Enabled);
            Assert.True(Node(frm, "tvUser", "(001)张三").Checked);
            Node(frm, "tvUser", "(002)李四").Checked = true;
            Press(frm, "SaveButton");
            Assert.Equal(new object[] { "授权成功！" }, Messages.ToArray());

            // The grant was stored for 新增 only, so under the sibling bill right 审核 (002)李四 is
            // still unticked.
            Select(frm, "tvRight", "(CG01)审核");
            Assert.False(Node(frm, "tvUser", "(002)李四").Checked);
            Select(frm, "tvRight", "(CG01)新增");
            Assert.True(Node(frm, "tvUser", "(002)李四").Checked);
        }

        [Fact]
        public void FilterNarrowsObjectsByCodeOrPinyinInitials()
        {
            Gy_UserRight frm = Open();
            TextBox txtUserRole = (TextBox)Find(frm, "txtUserRole");
            // ZS are the pinyin initials of 张三, so only that user is kept. Clearing the text
            // brings all three users back.
            txtUserRole.Text = "ZS";
            Assert.Equal(new string[] { "(001)张三" }, Texts(Tree(frm, "tvUser").Nodes[0].Nodes));
            txtUserRole.Text = "";
            Assert.Equal(3, Tree(frm, "tvUser").Nodes[0].Nodes.Count);
            //角色和用户：匹配的用户及其角色
            SetIndex(frm, "comUserOrRole", 2);
            // WW matches 王五, who sits under (R02)财务, so only that role is kept, with just that
            // user beneath it.
            txtUserRole.Text = "WW";
            Assert.Equal(new string[] { "(R02)财务" }, Texts(Tree(frm, "tvUser").Nodes[0].Nodes));
            Assert.Equal(new string[] { "(003)王五" }, Texts(Node(frm, "tvUser", "(R02)财务").Nodes));
        }

        [Fact]
        public void GetFirstLetterKeepsOtherCharacters()
        {
            // Chinese characters become upper-case initials, while Latin letters keep their case
            // and the digit and hyphen pass through unchanged.
            Assert.Equal("ZSWb1-", CommonFunction.GetFirstLetter("张三Wb1-"));
        }

        [Fact]
        public void ExitClosesTheScreen()
        {
            Gy_UserRight frm = Open();
            Press(frm, "ExitButton");
            // The exit button closes the screen, and closing a form that was shown with Show
            // disposes it.
            Assert.True(frm.IsDisposed);
        }

        [Fact]
        public void ServerFailureShowsItsMessage()
        {
            Gy_UserRight frm = Open();
            // With the data file deleted, the service call made on the next selection fails. The
            // screen reports the failure as a single message box whose text names the file.
            File.Delete(sDataFile);
            Select(frm, "tvUser", "(001)张三");
            Assert.Contains("ZENLEREX.xml", (string)Assert.Single(Messages));
        }
    }
}
