/*
 * Debug dialog that adds or removes skills on one or more party members through two trees: a cast
 * list and a skill tree with check boxes. The constructor builds the skill tree once from a
 * catalog folder, tagging each skill leaf with a CheckedTag and recording its node in
 * skillNodeDic. UpdateParams rebuilds the cast list from the party, or from battle player data
 * during a battle, and recomputes each skill's check state from the selected heroes only when that
 * list needed no reordering. Clicking skill check boxes applies the checked and unchecked skills
 * to every selected hero.
 */
using ObvoNix.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using Mellero.Engine.Controls;
using static Mellero.Engine.Controls.SBTreeView;

namespace Mellero.Engine.Popup
{
    public class DebugPartySkillEdit : DebugBaseDialog
    {
        /// <summary>
        /// Signature given to the catalog lookup for the root folder whose items are read as
        /// NSkill.
        /// </summary>
        const short SkillFolderSignature = 3328;

        /// <summary>
        /// lockObject only serializes callers on different threads, and a C# lock can be re-entered
        /// by the same thread, so lockFlag is what stops a nested UpdateParams call.
        /// </summary>
        object lockObject = new object();
        bool lockFlag = false;

        /// <summary>
        /// Combined check state of each skill across the selected heroes, cleared and rebuilt on
        /// every UpdateSkillTree call.
        /// </summary>
        Dictionary<NSkill, SelectedImages> skillDic;
        /// <summary>
        /// Each skill leaf and its node, filled once by AddTreeNode; its keys are the full set of
        /// skills UpdateSkillTree examines.
        /// </summary>
        Dictionary<NSkill, TreeNode> skillNodeDic;

        public DebugPartySkillEdit()
            : base()
        {
            InitializeComponent();

            // シーン情報を設定
            SetInstance();

            // マルチ複数選択メソッド定義(パーティメンバー)
            this.treeView_cast.onMultiSelectLister = treeView_cast_MultiSelect;

            Folder skillFolder = Catalog.sInstance.getRootFolderFromSignature(SkillFolderSignature, false);
            // Cast throws if the folder yields a non-NSkill item; the array is used only to size
            // the two dictionaries.
            NSkill[] nSkills = skillFolder.AllItems(true).Cast<NSkill>().ToArray();
            skillDic = new Dictionary<NSkill, SelectedImages>(nSkills.Length);
            skillNodeDic = new Dictionary<NSkill, TreeNode>(nSkills.Length);
            AddTreeNode(treeView_skill.Nodes, skillFolder.Childs);
            this.treeView_skill.ClickCheckBoxIcon = ChangeCheckBox;
        }

        /// <summary>
        /// Reads the SelectedImage now held by each clicked node's tag: CheckOn skills go to the
        /// add list, CheckOff skills to the remove list, and CheckBoth nodes or folder nodes, which
        /// carry no CheckedTag, are skipped.
        /// </summary>
        private void ChangeCheckBox(TreeNodeMouseClickEventArgs e, List<TreeNode> clickNodes)
        {
            List<NSkill> addSkills = new List<NSkill>();
            List<NSkill> removeSkills = new List<NSkill>();
            foreach(TreeNode node in clickNodes)
            {
                CheckedTag tag = node.Tag as CheckedTag;
                if(tag == null)
                {
                    continue;
                }
                NSkill skill = tag.Tag as NSkill;
                if(skill == null)
                {
                    continue;
                }
                switch(tag.SelectedImage)
                {
                    case SelectedImages.CheckOn:
                        addSkills.Add(skill);
                        break;
                    case SelectedImages.CheckOff:
                        removeSkills.Add(skill);
                        break;
                    default:
                        break;
                }
            }

            Catalog catalog = Catalog.sInstance;
            // Every selected cast node's Tag is treated as a Hero, and all selected heroes get the
            // same additions and removals; the party argument may be null through the
            // null-conditional chain.
            foreach (TreeNode node in treeView_cast.SelectedNodes)
            {
                Hero data = node.Tag as Hero;
                data.AddSkills(addSkills, catalog, this?.GameMapScene?.owner?.data?.party, false);
                data.RemoveSkills(removeSkills, catalog);
            }
        }

        /// <summary>
        /// Recursively mirrors the catalog folders: a folder becomes a branch with no Tag, and any
        /// other item becomes a leaf that starts unchecked.
        /// </summary>
        void AddTreeNode(TreeNodeCollection inNodes, List<RomItem> inRomList)
        {
            foreach (RomItem romItem in inRomList)
            {
                TreeNode newNode = inNodes.Add(romItem.Name);

                Folder folder = romItem as Folder;
                if (folder != null)
                {
                    AddTreeNode(newNode.Nodes, folder.Childs);
                }
                else
                {
                    newNode.Tag = new CheckedTag(romItem, SelectedImages.CheckOff);
                    // Dictionary.Add throws on a skill already added, and on a null key if the
                    // item is not an NSkill.
                    skillNodeDic.Add(romItem as NSkill, newNode);
                }
            }
        }

        /// <summary>
        /// Returns true only when the cast nodes already match the hero list in order and no Tag
        /// changed. It returns false when there is no party, after a reorder or rebuild, or after a
        /// Tag change, where it has already refreshed the skill tree itself.
        /// </summary>
        bool UpdatePartyList()
        {
            Party party = this?.GameMapScene?.owner?.data?.party;
            if (party == null)
            {
                return false;
            }
            
            List<Hero> datas = new List<Hero>();
            // During battle, the list comes from the battle player view entries, skipping those
            // without a Hero.
            if (this.GameMapScene.isBattle)
            {
                foreach (BattlePlayerData data in this.GameMapScene.battleSequenceManager.PlayerViewDataList)
                {
                    if (data.Hero != null)
                    {
                        datas.Add(data.Hero);
                    }
                }
            }
            else
            {
                datas.AddRange(party.Players);
            }

            /* 全更新チェック */
            bool isAllReload = (treeView_cast.Nodes.Count != datas.Count);

            bool isReloadNodeTag = false;

            /* 更新箇所チェックと削除 */
            for (int i = treeView_cast.Nodes.Count - 1; i >= 0; --i)
            {
                // Walking from the end means removing a node does not shift the nodes still to be
                // visited.
                TreeNode node = treeView_cast.Nodes[i];

                int index = datas.IndexOf(node.Tag as Hero);
                if (index >= 0)
                {
                    Hero hero = datas[index];
                    string heroName = party.getHeroName(hero.rom.guId);
                    if(!node.Text.Equals(heroName))
                    {
                        node.Text = heroName;
                    }
                    // Tags are compared by reference, so a new Hero object with the same data
                    // still counts as a change.
                    if (node.Tag != hero)
                    {
                        node.Tag = hero;
                        isReloadNodeTag = true;
                    }
                }
                // Example: nodes [A, B] with heroes [B, A]; at i = 1, node B has index 0, so a
                // full reload is flagged but B is kept because it is still in the list.
                if (index != i)  // 位置が変わったものは、再作成
                {
                    isAllReload = true;

                    // 削除
                    if (index < 0)
                    {
                        treeView_cast.Nodes.Remove(node);
                    }
                }
            }

            /* 一部更新 */
            if (isAllReload)
            {
                // Positions before i are already correct, so the search for an existing node
                // starts at i; a node found further on is moved to i, and a missing hero gets a
                // new node inserted at i.
                for (int i = 0; i < datas.Count; i++)
                {
                    Hero hero = datas[i];

                    TreeNode node = null;
                    for (int j = i; j < treeView_cast.Nodes.Count; j++)
                    {
                        if (treeView_cast.Nodes[j].Tag == hero)
                        {
                            node = treeView_cast.Nodes[j];
                            break;
                        }
                    }

                    // 新規作成
                    if (node == null)
                    {
                        string heroName = party.getHeroName(hero.rom.guId);
                        node = treeView_cast.Nodes.Insert(i, heroName);
                        node.Tag = hero;
                    }
                    else if (node.Index != i)
                    {
                        treeView_cast.Nodes.Remove(node);
                        treeView_cast.Nodes.Insert(i, node);
                    }
                }

                // Returning false keeps UpdateParams from refreshing the skill tree on this pass.
                return false;
            }
            else if (isReloadNodeTag)
            {
                // 現在選択されているものを updateSlot
                this.treeView_cast_MultiSelect(null);
                // The skill tree was already refreshed by the call above, so the caller must not
                // refresh it again.
                return false;
            }
            
            return true;
        }

        void UpdateSkillView()
        {
            UpdateSkillTree(this.treeView_cast.SelectedNodes);
        }

        /// <summary>
        /// Refreshes the skill tree only when UpdatePartyList reports the cast list unchanged; a
        /// call made while one is running returns at once.
        /// </summary>
        internal void UpdateParams()
        {
            lock (lockObject)
            {
                if (lockFlag)
                {   // 多重ロック回避
                    return;
                }
                lockFlag = true;

                if (UpdatePartyList())
                {
                    UpdateSkillView();
                }

                lockFlag = false;
            }
        }

        /// <summary>
        /// Builds the cast list when the dialog first appears, then selects the first hero if any.
        /// </summary>
        private void DebugPartySkillEdit_Shown(object sender, EventArgs e)
        {
            // 初期化データ更新
            UpdatePartyList();
            if (this.treeView_cast.Nodes.Count > 0)
            {   // 先頭を選択
                this.treeView_cast.SelectedNode = this.treeView_cast.Nodes[0];
            }
        }

        /// <summary>
        /// Merges the selected heroes' skills per skill. Example: the skill is in hero A's skills
        /// but not hero B's, so A gives CheckOn, then B, not having it while the state is CheckOn,
        /// turns it into CheckBoth, which no later hero changes.
        /// </summary>
        private void UpdateSkillTree(List<TreeNode> inSelectedNodeList)
        {
            skillDic.Clear();
            foreach (TreeNode node in inSelectedNodeList)
            {
                // Each selected node's Tag is treated as a Hero.
                var nSkills = (node.Tag as Hero).skills;
                foreach (var nSkill in skillNodeDic.Keys)
                {
                    bool isAdd = nSkills.Contains(nSkill);

                    if(skillDic.ContainsKey(nSkill))
                    {
                        SelectedImages image = skillDic[nSkill];
                        if ((isAdd && image == SelectedImages.CheckOff)
                            || (!isAdd && image == SelectedImages.CheckOn))
                        {
                            skillDic[nSkill] = SelectedImages.CheckBoth;
                        }
                    }
                    else
                    {
                        skillDic[nSkill] = isAdd ? SelectedImages.CheckOn : SelectedImages.CheckOff;
                    }
                }
            }

            foreach (var pair in skillNodeDic)
            {
                CheckedTag tag = pair.Value.Tag as CheckedTag;
                // A skill with no entry in skillDic (no hero selected) is shown as CheckOff.
                SelectedImages image;
                if (!skillDic.TryGetValue(pair.Key, out image))
                {
                    image = SelectedImages.CheckOff;
                }
                // Only nodes whose state changed are redrawn.
                if (tag.SelectedImage != image)
                {
                    tag.SelectedImage = image;
                    treeView_skill.InvalidateNodeLine(pair.Value);
                }
            }
        }

        /// <summary>
        /// Refreshes the skill tree from all nodes selected in the cast list.
        /// </summary>
        private void treeView_cast_AfterSelect(object sender, TreeViewEventArgs e)
        {
            List<TreeNode> selectedNodes = new List<TreeNode>();
            selectedNodes.Add(e.Node);
            UpdateSkillTree(this.treeView_cast.SelectedNodes);
        }

        /// <summary>
        /// キャラクター一覧から複数選択したときに呼ばれる
        /// </summary>
        /// <param name="inTreeNode"></param>
        /// <param name="inChangeSelectedNode"></param>
        private void treeView_cast_MultiSelect(TreeNode inTreeNode, bool inChangeSelectedNode = false)
        {
            // A true flag returns without refreshing; UpdatePartyList calls this with a null node
            // and no flag to force a refresh.
            if (inChangeSelectedNode)
            {
                return;
            }
            UpdateSkillTree(this.treeView_cast.SelectedNodes);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the designer component container, then the base dialog.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = ControlUtils.ComponentResManFactory(typeof(DebugPartySkillEdit));
            this.treeView_cast = new MultiSelectTreeView();
            this.treeView_skill = new MultiSelectTreeView();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.sbButton_save)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbButton_ok)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbButton_cancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbButton_yes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbButton_no)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeView_cast)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeView_skill)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // sbButton_save
            // 
            resources.ApplyResources(this.sbButton_save, "sbButton_save");
            // 
            // sbButton_ok
            // 
            resources.ApplyResources(this.sbButton_ok, "sbButton_ok");
            // 
            // sbButton_cancel
            // 
            resources.ApplyResources(this.sbButton_cancel, "sbButton_cancel");
            // 
            // sbButton_yes
            // 
            resources.ApplyResources(this.sbButton_yes, "sbButton_yes");
            // 
            // sbButton_no
            // 
            resources.ApplyResources(this.sbButton_no, "sbButton_no");
            // 
            // maximizeButton
            // 
            resources.ApplyResources(this.maximizeButton, "maximizeButton");
            this.maximizeButton.FlatAppearance.BorderSize = 0;
            // 
            // closeButton
            // 
            this.closeButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.closeButton, "closeButton");
            // 
            // minimizeButton
            // 
            this.minimizeButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.minimizeButton, "minimizeButton");
            // 
            // treeView_cast
            // 
            resources.ApplyResources(this.treeView_cast, "treeView_cast");
            this.treeView_cast.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.treeView_cast.FullRowSelect = true;
            this.treeView_cast.IgnoreNotifyOnEditListMethods = false;
            this.treeView_cast.IncludeResultNodesParentToSearchResult = true;
            this.treeView_cast.ItemHeight = 40;
            this.treeView_cast.Name = "treeView_cast";
            this.treeView_cast.SelectedTag = null;
            this.treeView_cast.ShowLines = false;
            this.treeView_cast.UseDefaultOwnerDraw = true;
            this.treeView_cast.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_cast_AfterSelect);
            // 
            // treeView_skill
            // 
            this.treeView_skill.CheckBoxes = true;
            resources.ApplyResources(this.treeView_skill, "treeView_skill");
            this.treeView_skill.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.treeView_skill.FullRowSelect = true;
            this.treeView_skill.IgnoreNotifyOnEditListMethods = false;
            this.treeView_skill.IncludeResultNodesParentToSearchResult = true;
            this.treeView_skill.ItemHeight = 40;
            this.treeView_skill.Name = "treeView_skill";
            this.treeView_skill.SelectedTag = null;
            this.treeView_skill.ShowLines = false;
            this.treeView_skill.UseDefaultOwnerDraw = true;
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeView_cast);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.treeView_skill);
            // 
            // DebugPartySkillEdit
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.splitContainer1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DebugPartySkillEdit";
            this.ShowCloseButton = true;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.DebugPartySkillEdit_Shown);
            this.Controls.SetChildIndex(this.minimizeButton, 0);
            this.Controls.SetChildIndex(this.maximizeButton, 0);
            this.Controls.SetChildIndex(this.closeButton, 0);
            this.Controls.SetChildIndex(this.splitContainer1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.sbButton_save)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbButton_ok)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbButton_cancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbButton_yes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbButton_no)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeView_cast)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeView_skill)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Cast list; each node's Tag holds a Hero.
        /// </summary>
        private MultiSelectTreeView treeView_cast;
        /// <summary>
        /// Skill tree whose leaf Tags are CheckedTag objects wrapping an NSkill.
        /// </summary>
        private MultiSelectTreeView treeView_skill;
        private System.Windows.Forms.SplitContainer splitContainer1;
    }
}
