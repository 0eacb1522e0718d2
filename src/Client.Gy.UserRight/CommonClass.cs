/*
 * Sets the check boxes of WinForms tree views from permission rows in a DataTable. Each public
 * method loops over the view's root nodes, and its private helper visits every node depth first,
 * finds the row whose code matches the node's trimmed Tag, and checks the node when that row's
 * Flag is 1. One pair matches on the RightCode column, the other on Code.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace ZENLEREX.Client.Gy
{
    public class CommonClass
    {
        public CommonClass()
        {  
        }

        #region 设定权限

        #region 权限树（公用）

        /// <summary>
        /// Every call returns null, so no loop stops early and every node in the subtree is
        /// visited.
        /// </summary>
        private static TreeNode RightTreeGetRecursive(TreeNode treeNode, DataTable dt)
        {
            DataRow[] drs = null;
            string code = string.Empty;            
            int flag = 0;
            if (treeNode.Tag != null)
            {
                code = treeNode.Tag.ToString().Trim();
                // Single quotes are doubled so a code such as O'K stays one string literal in the
                // filter. Only the first matching row is used, and nodes with no row keep their
                // current checked state.
                drs = dt.Select("RightCode='" + code.Replace("'", "''") + "'");
                if (drs != null && drs.Length > 0)
                {
                    // A Flag of DBNull or text that isn't an integer makes int.Parse throw, which
                    // ends the whole walk.
                    flag = int.Parse(drs[0]["Flag"].ToString());
                    if (flag == 1)
                    {
                        treeNode.Checked = true;
                    }
                    else
                    {
                        treeNode.Checked = false;
                    }
                }              
            }
            // Children are visited even when the parent's Tag is null, so untagged grouping nodes
            // still pass through to tagged descendants.
            foreach (TreeNode _treeNode in treeNode.Nodes)
            {
                TreeNode tn = RightTreeGetRecursive(_treeNode, dt);
                if (tn != null)
                {
                    return tn;
                }
            }
            return null;
        }

        /// <summary>
        /// The tree must already be built with codes in Tag; this method only sets checked states.
        /// </summary>
        public static TreeNode RightTreeCallRecursive(TreeView treeView, DataTable dt)
        {
            TreeNodeCollection treeNodes = treeView.Nodes;
            foreach (TreeNode _treeNode in treeNodes)
            {
                TreeNode tn = RightTreeGetRecursive(_treeNode, dt);
                if (tn != null)
                {
                    return tn;
                }
            }
            return null;
        }

        #endregion

            #region 组或用户权限树（公用）

            private static TreeNode UserOrRoleTreeGetRecursive(TreeNode treeNode, DataTable dt)
            {
                string code = string.Empty;
                DataRow[] drs;
                int flag = 0;
                if (treeNode.Tag != null)
                {
                    code = treeNode.Tag.ToString().Trim();
                    // Same lookup as the right tree, but keyed on the Code column.
                    drs = dt.Select("Code='" + code.Replace("'", "''") + "'");

                    if (drs != null && drs.Length > 0)
                    {
                        flag = int.Parse(drs[0]["Flag"].ToString());
                        if (flag == 1)
                            treeNode.Checked = true;
                        else
                            treeNode.Checked = false;
                    }
                }

                foreach (TreeNode _treeNode in treeNode.Nodes)
                {
                    TreeNode tn = UserOrRoleTreeGetRecursive(_treeNode, dt);
                    if (tn != null)
                    {
                        return tn;
                    }
                }
                return null;
            }

            /// <summary>
            /// Like RightTreeCallRecursive, but the rows must carry a Code column.
            /// </summary>
            public static TreeNode UserOrRoleTreeCallRecursive(TreeView treeView, DataTable dt)
            {
                TreeNodeCollection treeNodes = treeView.Nodes;
                foreach (TreeNode treeNode in treeNodes)
                {
                    TreeNode tn = UserOrRoleTreeGetRecursive(treeNode, dt);
                    if (tn != null)
                    {
                        return tn;
                    }
                }
                return null;
            }

            #endregion
        #endregion
    }
}
