/*
 * Forms the shared base for a menu layout's behaviour on top of one LayoutManager, reading its
 * drawer, game content, render status and selection record through forwarding properties. Each
 * frame, Select, Decide and Cancel turn the drawer's selection and input into changes to system
 * settings, script variables and menu actions. BeforeSelect and AfterSelect set and then restore
 * the party type around that work. Changes to content, configuration and render status are pushed
 * up the chain of previous layout managers so parent menus stay in step. A common event started
 * from the layout is held in a runner field that Update polls until the script stops, and derived
 * classes hook in through empty virtual callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;
using static Mellero.Common.Rom.MenuSettings.MenuItem;
using static Mellero.Common.Rom.Script.Command;
using SharpZalvabexMath;
namespace Mellero.Engine
{
	public partial class AbstractLayoutState
	{
		/// <summary>
		/// Owning manager that every forwarding property reads through, so it is set in the
		/// constructor before any other member is used.
		/// </summary>
		protected LayoutManager layoutManager;
        /// <summary>
        /// Holds the filtered item, skill, cast and hero lists that the SetSelectPropertyFor
        /// methods index with the drawer's select index.
        /// </summary>
        public LayoutItemListGenerator items = new LayoutItemListGenerator();
        /// <summary>
        /// Each forwarding property reads the manager's current value on every access, and its
        /// setter has an empty body, so assigning to it has no effect.
        /// </summary>
        protected LayoutDrawer LayoutDrawer
        {
            get { return layoutManager.LayoutDrawer; }
            private set { }
        }
        protected AbstractRenderObject.GameContent GameContent
        {
            get { return layoutManager.GameContent; }
            private set { }
        }
        protected AbstractRenderObject.RenderStatus RenderStatus
        {
            get { return layoutManager.RenderStatus; }
            private set { }
        }
        protected AbstractRenderObject.RenderStatus RenderStatusSub
        {
            get { return layoutManager.RenderStatusSub; }
            private set { }
        }
        protected LayoutManager.SelectProperty SelectProperty
        {
            get { return layoutManager.SelectProp; }
            set { }
        }
        protected GameMain GameMain
        {
            get { return layoutManager.GameMain; }
            private set { }
        }

        /// <summary>
        /// Starts at -1, so the first Select call treats any non-negative page from the drawer as a
        /// page change and refreshes content and render status.
        /// </summary>
        private int currentPage = -1;

        /// <summary>
        /// Runner for a common event that this layout started or took over from a skill effect. It
        /// stays non-null while tracked, and Update clears it once the script reports Stopped.
        /// </summary>
        private ScriptRunner currentCommonEventScriptRunner;
        /// <summary>
        /// Set when ExclusionAllEvents(null, false) was called to let a tracked common event run,
        /// so that Update calls ExclusionAllEvents() again once that runner stops.
        /// </summary>
        private bool isTemporaryUnlockCommonEventProcess = false;
        /// <summary>
        /// True while a runner is tracked, whatever its state; IsRunningEvent is the check that
        /// also requires the Running state.
        /// </summary>
        protected bool IsKeepLayoutCommonEventRunning
        {
            get { return this.currentCommonEventScriptRunner != null; }
        }

        /// <summary>
        /// Picks which drawer variable name SetVariableValueImpl writes and which value it uses:
        /// HOVER uses the hover index, and the other situations use the selected value.
        /// </summary>
        public enum SetVariableSituation { SELECT, DECIDE, CANCEL, HOVER, }

		public AbstractLayoutState(LayoutManager layoutManager)
		{
			this.layoutManager = layoutManager;
		}

        /// <summary>
        /// Passed to layoutManager.UpdateGameContent on every content refresh; derived states can
        /// set it to change how that refresh behaves.
        /// </summary>
        protected bool skipBattleReplace = false;

        /// <summary>
        /// Order matters here: saved settings are first pushed into the controls, then derived
        /// callbacks are set up, then render status is built from that state.
        /// </summary>
        public void Initialize()
		{
            this.InitializeConfig();
            this.InitializeCallback();
            this.ChangeRenderStatus();
        }

        /// <summary>
        /// Copies the saved system settings into the slider and spin controls of every render
        /// object that contains a menu container, then applies the saved volumes to the audio
        /// master.
        /// </summary>
        public void InitializeConfig()
        {
            for (int i = 0; i < this.LayoutDrawer.RenderObjectsCount; ++i)
            {
                if (this.LayoutDrawer.ContainLayoutType(MenuItem.LayoutType.MenuContainer, i))
                {
                    SystemData systemData = GameMain.data.system;

                    int maximumSelectIndex = this.LayoutDrawer.GetMaximumSelectIndex(0);
                    for (int s = 0; s < maximumSelectIndex; s++)
                    {
                        // Each selectable entry is matched against every setting action in turn;
                        // an entry whose action is none of these is left untouched.
                        var actionType = this.LayoutDrawer.GetAction(s);
                        if (MenuItem.ActionType.AdjustCameraSpeed == actionType)
                        {
                            this.LayoutDrawer.SetSliderValueAllowModification(s, true);
                        }

                        if (MenuItem.ActionType.AdjustBgm == actionType)
                        {
                            // The stored 0..100 volume is rescaled to the slider's own maximum.
                            // For example, a stored volume of 80 with a slider maximum of 10 gives
                            // min(100, (int)(10 * 0.8)) = 8.
                            float tmpAdjustMaximumSliderValue = this.LayoutDrawer.GetSliderMamixmumValueWithIndex(s, i);
                            int volume = this.CalculateAudioVolume(systemData.bgmVolume, 100, tmpAdjustMaximumSliderValue);
                            this.LayoutDrawer.SetSliderValueWithIndex(volume, s, i);
                        }
                        if (MenuItem.ActionType.AdjustSe == actionType)
                        {
                            float tmpAdjustMaximumSliderValue = this.LayoutDrawer.GetSliderMamixmumValueWithIndex(s, i);
                            int volume = this.CalculateAudioVolume(systemData.seVolume, 100, tmpAdjustMaximumSliderValue);
                            this.LayoutDrawer.SetSliderValueWithIndex(volume, s, i);
                        }
                        if (MenuItem.ActionType.AdjustMessageSpeed == actionType)
                        {
                            this.LayoutDrawer.SetSpinValueWithIndex((int)systemData.messageSpeed, s, i);
                        }
                        if (MenuItem.ActionType.AdjustCursor == actionType)
                        {
                            this.LayoutDrawer.SetSpinValueWithIndex((int)systemData.cursorPosition, s, i);
                        }
                        if (MenuItem.ActionType.AdjustAutoDash == actionType)
                        {
                            // Boolean settings appear as spin index 0 for false and 1 for true,
                            // the same mapping that SelectConfig reads back with index == 1.
                            int val = 0;
                            if (systemData.autoDash) val = 1;
                            this.LayoutDrawer.SetSpinValueWithIndex(val, s, i);
                        }
                        if (MenuItem.ActionType.AdjustVerticalRotateingDirection == actionType)
                        {
                            int val = 0;
                            if (systemData.reverseCameraVertical) val = 1;
                            this.LayoutDrawer.SetSpinValueWithIndex(val, s, i);
                        }
                        if (MenuItem.ActionType.AdjustHorizontalRotateingDirection == actionType)
                        {
                            int val = 0;
                            if (systemData.reverseCameraHorizontal) val = 1;
                            this.LayoutDrawer.SetSpinValueWithIndex(val, s, i);
                        }
                        if (MenuItem.ActionType.AdjustVibration == actionType)
                        {
                            int val = 0;
                            if (systemData.useVibration) val = 1;
                            this.LayoutDrawer.SetSpinValueWithIndex(val, s, i);
                        }
                    }

                    // Stored volumes are on a 0..100 scale and are turned into 0..1 for the audio
                    // master. Values above 100 are capped at 1.0, so 150 becomes 1.0; there is no
                    // lower clamp.
                    float bgmV = (float)systemData.bgmVolume / 100.0f;
                    float seV = (float)systemData.seVolume / 100.0f;
                    if (bgmV > 1) bgmV = 1;
                    if (seV > 1) seV = 1;
                    Audio.setMasterVolume(bgmV, seV);
                }
            }
        }

        /// <summary>
        /// Refreshes this layout's setting controls and then the previous manager's, so a parent
        /// menu showing the same settings matches after something like a restore of defaults.
        /// </summary>
        public void InitializeConfigAll()
        {
            this.InitializeConfig();
            if (this.layoutManager.PreviousLayoutManager != null)
            {
                this.layoutManager.PreviousLayoutManager.InitializeConfigWithState();
            }
        }

        /// <summary>
        /// Puts every slider back to the value defined on its menu item, after first allowing
        /// modification on camera-speed sliders.
        /// </summary>
        private void InitializeSliderValue()
        {
            for (int i = 0; i < this.LayoutDrawer.RenderObjectsCount; ++i)
            {
                if (this.LayoutDrawer.ContainLayoutType(MenuItem.LayoutType.MenuContainer, i))
                {
                    int maximumSelectIndex = this.LayoutDrawer.GetMaximumSelectIndex(0);
                    for (int s = 0; s < maximumSelectIndex; s++)
                    {
                        if (this.LayoutDrawer.GetAction(s) == MenuItem.ActionType.AdjustCameraSpeed)
                        {
                            this.LayoutDrawer.SetSliderValueAllowModification(s, true);
                        }
                        this.LayoutDrawer.ResetSliderValueFromMenuItem(s);
                    }
                }
            }
        }

		/// <summary>
		/// CallBackの初期化用。
		/// layoutManager作成時に一度呼ばれる
		/// </summary>
		protected virtual void InitializeCallback()
		{
		}

		/// <summary>
		/// 破棄
		/// </summary>
        public virtual void Terminate()
		{
		}

        /// <summary>
        /// Advances the tracked common-event runner by one step per call. Once it reports Stopped,
        /// event exclusion is restored if it had been lifted, the drawer is unlocked if locked, and
        /// the runner is released so the layout takes input again.
        /// </summary>
        public void Update()
        {
            if (currentCommonEventScriptRunner != null)
            {
                currentCommonEventScriptRunner.Update();
                if (currentCommonEventScriptRunner.state == ScriptRunner.ScriptState.Stopped)
                {
                    // During battle the battle sequence's event controller is used, otherwise the
                    // map scene itself; ExecAction and ProcessAfterSkillEffect choose the
                    // controller in the same way.
                    var eventController = GameMain.mapScene.isBattle ? GameMain.mapScene.battleSequenceManager.GetEventController() : GameMain.mapScene;

                    if (isTemporaryUnlockCommonEventProcess)
                    {
                        eventController.ExclusionAllEvents();
                        isTemporaryUnlockCommonEventProcess = false;
                    }

                    if (this.LayoutDrawer.IsLocked())
                        this.LayoutDrawer.UnLock();

                    currentCommonEventScriptRunner = null;
                }
            }
        }

        /// <summary>
        /// Applies this layout's party type to the party data; AfterSelect undoes it with
        /// RestorePartyType, so the two calls are meant to surround Select.
        /// </summary>
        public virtual void BeforeSelect()
        {
            GameMain.data.party.PartyType = this.layoutManager.PartyType;
        }

        /// <summary>
        /// Returns false when nothing is visible or animating in or out, or when an input action
        /// was run; otherwise it returns true. Along the way it applies setting controls, refreshes
        /// content on a page change, writes the SELECT and HOVER variables and runs any pending
        /// input action.
        /// </summary>
        public virtual bool Select()
		{
            if (!layoutManager.LayoutDrawer.IsAnytingVisible() && !layoutManager.LayoutDrawer.IsAnytingInOutAnimating())
                return false;

            // Settings are not written while previewing or while the drawer is locked, for example
            // while a common event started by ExecAction is running.
            if (!this.LayoutDrawer.IsPreview && !this.LayoutDrawer.IsLocked())
            {
                this.SelectConfig();
            }

            int curPage = this.LayoutDrawer.GetMenuPage();
            // Content is rebuilt only on a page change or when the drawer reports a sub-container
            // status update, not on every frame.
            if (currentPage != curPage || this.LayoutDrawer.IsUpdateSubContainerRenderStatus())
            {
                this.UpdateGameContent();
                this.ChangeRenderStatus();
            }
            // Saved after the comparison, so the next call only detects a change if the page moves
            // again.
            currentPage = curPage;
            this.SetVariableValue(SetVariableSituation.SELECT);
            this.SetVariableValue(SetVariableSituation.HOVER);

            // The pending input pairs an action type with the render object that raised it. It
            // only runs when the action is not None and the object is present, and the DECIDE
            // variable is written first.
            System.Tuple<ActionType, AbstractRenderObject> x = this.LayoutDrawer.GetInputtingActionAndObject();
            if (x.Item1 != ActionType.None && x.Item2 != null)
            {
                this.SetVariableValue(SetVariableSituation.DECIDE);
                if (this.ExecAction(x.Item1, x.Item2.MenuItem))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Flips the selected item's SelectedItems entry from false to true, using both the
        /// selection record and the content's item stack. Items whose guid is not already a key are
        /// never added. Content and render status are rebuilt only when a flip happens, so repeated
        /// calls on the same item do nothing after the first.
        /// </summary>
        public void AfterSelect()
        {
            if (SelectProperty.SelectItem != null && SelectProperty.SelectItem.item != null)
            {
                Dictionary<Guid, bool> selectedItems = GameMain.data.party.SelectedItems;
                if (selectedItems.ContainsKey(SelectProperty.SelectItem.item.guId))
                {
                    if (false == selectedItems[SelectProperty.SelectItem.item.guId])
                    {
                        selectedItems[SelectProperty.SelectItem.item.guId] = true;
                        this.UpdateGameContent();
                        this.ChangeRenderStatus();
                    }
                }
            }

            if (GameContent.ItemStack != null && GameContent.ItemStack.item != null)
            {
                Dictionary<Guid, bool> selectedItems = GameMain.data.party.SelectedItems;
                if (selectedItems.ContainsKey(GameContent.ItemStack.item.guId))
                {
                    if (false == selectedItems[GameContent.ItemStack.item.guId])
                    {
                        selectedItems[GameContent.ItemStack.item.guId] = true;
                        this.UpdateGameContent();
                        this.ChangeRenderStatus();
                    }
                }
            }

            // Restores the party type that BeforeSelect set.
            GameMain.data.party.RestorePartyType();
        }

        /// <summary>
        /// Reads the currently selected setting control, applies it at once to audio and system
        /// data, and records whether any setting control was selected and whether a stored value
        /// actually changed.
        /// </summary>
        private void SelectConfig()
        {
            var systemData = GameMain.data.system;

            int selectIndex = this.LayoutDrawer.GetSelectIndex();
            var selectAction = this.LayoutDrawer.GetSelectAction();

            // Despite the names, both flags also cover the non-audio settings handled below, such
            // as message speed, cursor, dash, camera direction and vibration.
            bool hasAudioSettings = false;
            bool changedAudioSettings = false;
            if (MenuItem.ActionType.AdjustBgm == selectAction)
            {
                float tmpAdjustSliderValue = this.LayoutDrawer.GetSliderValueWithIndex(selectIndex);
                float tmpAdjustMaximumSliderValue = this.LayoutDrawer.GetSliderMamixmumValueWithIndex(selectIndex);
                // The maximum is floored at 1 to avoid dividing by zero. For example, slider value
                // 7 of maximum 10 gives volume 70, which is applied as 0.7.
                tmpAdjustMaximumSliderValue = Math.Max(tmpAdjustMaximumSliderValue, 1);
                int volume = this.CalculateAudioVolume(tmpAdjustSliderValue, tmpAdjustMaximumSliderValue, 100);
                float bgmVolume = (float)volume / 100.0f;
                if (bgmVolume > 1) bgmVolume = 1;
                // Only the BGM channel changes; the current SE master volume is read back and
                // passed through unchanged.
                Audio.setMasterVolume(bgmVolume, Audio.getMasterSeVolume());

                // The stored value is written and marked changed only when it differs, so simply
                // hovering over the slider does not dirty the save.
                if (systemData.bgmVolume != volume)
                {
                    systemData.bgmVolume = volume;
                    changedAudioSettings = true;
                }
                hasAudioSettings = true;
            }

            if (MenuItem.ActionType.AdjustSe == selectAction)
            {
                float tmpAdjustSliderValue = this.LayoutDrawer.GetSliderValueWithIndex(selectIndex);
                float tmpAdjustMaximumSliderValue = this.LayoutDrawer.GetSliderMamixmumValueWithIndex(selectIndex);
                tmpAdjustMaximumSliderValue = Math.Max(tmpAdjustMaximumSliderValue, 1);
                int volume = this.CalculateAudioVolume(tmpAdjustSliderValue, tmpAdjustMaximumSliderValue, 100);
                float seVolume = (float)volume / 100.0f;
                if (seVolume > 1) seVolume = 1;
                Audio.setMasterVolume(Audio.getMasterBgmVolume(), seVolume);

                if (systemData.seVolume != volume)
                {
                    systemData.seVolume = volume;
                    changedAudioSettings = true;
                }
                hasAudioSettings = true;
            }

            if (MenuItem.ActionType.AdjustMessageSpeed == selectAction)
            {
                int speedIndex = this.LayoutDrawer.GetSpinValueWithIndex(selectIndex);
                // The spin index is clamped to 0..3 before the enum cast, so an out-of-range spin
                // value is stored as the nearest end.
                if (speedIndex < 0) speedIndex = 0;
                if (speedIndex > 3) speedIndex = 3;
                var speed = (SystemData.MessageSpeed)speedIndex;
                if (systemData.messageSpeed != speed)
                {
                    systemData.messageSpeed = speed;
                    changedAudioSettings = true;
                }
                hasAudioSettings = true;
            }

            if (MenuItem.ActionType.AdjustCursor == selectAction)
            {
                int posIndex = this.LayoutDrawer.GetSpinValueWithIndex(selectIndex);
                // Two-way settings clamp the spin index to 0..1, and 1 maps to the second enum
                // value or to true.
                if (posIndex < 0) posIndex = 0;
                if (posIndex > 1) posIndex = 1;
                var pos = (SystemData.CursorPosition)posIndex;
                if (systemData.cursorPosition != pos)
                {
                    systemData.cursorPosition = pos;
                    changedAudioSettings = true;
                }
                hasAudioSettings = true;
            }

            if (MenuItem.ActionType.AdjustAutoDash == selectAction)
            {
                int index = this.LayoutDrawer.GetSpinValueWithIndex(selectIndex);
                if (index < 0) index = 0;
                if (index > 1) index = 1;
                bool value = (index == 1);
                if (systemData.autoDash != value)
                {
                    systemData.autoDash = value;
                    changedAudioSettings = true;
                }
                hasAudioSettings = true;
            }

            if (MenuItem.ActionType.AdjustVerticalRotateingDirection == selectAction)
            {
                int index = this.LayoutDrawer.GetSpinValueWithIndex(selectIndex);
                if (index < 0) index = 0;
                if (index > 1) index = 1;
                bool value = (index == 1);
                if (systemData.reverseCameraVertical != value)
                {
                    systemData.reverseCameraVertical = value;
                    changedAudioSettings = true;
                }
                hasAudioSettings = true;
            }

            if (MenuItem.ActionType.AdjustHorizontalRotateingDirection == selectAction)
            {
                int index = this.LayoutDrawer.GetSpinValueWithIndex(selectIndex);
                if (index < 0) index = 0;
                if (index > 1) index = 1;
                bool value = (index == 1);
                if (systemData.reverseCameraHorizontal != value)
                {
                    systemData.reverseCameraHorizontal = value;
                    changedAudioSettings = true;
                }
                hasAudioSettings = true;
            }

            if (MenuItem.ActionType.AdjustVibration == selectAction)
            {
                int index = this.LayoutDrawer.GetSpinValueWithIndex(selectIndex);
                if (index < 0) index = 0;
                if (index > 1) index = 1;
                bool value = (index == 1);
                if (systemData.useVibration != value)
                {
                    systemData.useVibration = value;
                    changedAudioSettings = true;
                }
                hasAudioSettings = true;

                // When vibration is turned off, the peripheral vibration force is also set to 0 on
                // every call.
                if (!systemData.useVibration)
                    SharpZalvabexIO.Peripheral.setVibrationForce(0);
            }

            // While any setting control is selected, the previous manager re-reads the settings so
            // its own controls show the same values.
            if (hasAudioSettings && this.layoutManager.PreviousLayoutManager != null)
            {
                this.layoutManager.PreviousLayoutManager.InitializeConfigWithState();
            }
            // The cross-save dirty flag is set only when at least one stored value really changed.
            if (changedAudioSettings)
            {
                systemData.crossSaveIsDirty = true;
            }
        }

        /// <summary>
        /// Runs the action of the selected menu item. A null item becomes ActionType.None, which
        /// ExecAction does not handle, so Decide then returns true. It returns false when nothing
        /// is visible or animating, or when an action was handled.
        /// </summary>
        public virtual bool Decide()
        {
            if (!layoutManager.LayoutDrawer.IsAnytingVisible() && !layoutManager.LayoutDrawer.IsAnytingInOutAnimating())
                return false;

            MenuItem selectMenuItem = this.LayoutDrawer.GetSelectMenuItem();
            ActionType selectAction = (selectMenuItem != null)
                ? selectMenuItem.actionTypes : ActionType.None;

            // The DECIDE variable is written before the action runs, so a common event started by
            // the action can already read the chosen index.
            this.SetVariableValue(SetVariableSituation.DECIDE);
            if (this.ExecAction(selectAction, selectMenuItem))
                return false;

            return true;
        }

        /// <summary>
        /// By default the selected value is the drawer's select index; derived states can override
        /// it to report something else.
        /// </summary>
        public virtual double GetSelectedVariableValue()
        {
            return this.LayoutDrawer.GetSelectIndex();
        }

        /// <summary>
        /// A negative hover index means nothing is hovered, and SetVariableValueImpl writes that
        /// case as -1.
        /// </summary>
        public virtual double GetHoveringVariableValue()
        {
            return this.LayoutDrawer.GetHoveringIndex();
        }
        
        /// <summary>
        /// Empty in this base; the overview-level sort helpers below are what actions call.
        /// </summary>
        public virtual void AutoSort(MenuItem.SortTypes sortType)
        {
            // 派生クラスで定義される。
        }

        public void SortItem(MenuItem.SortTypes sortType)
        {
            this.GameMain.data.party.SortItem(sortType);
        }

        /// <summary>
        /// Every hero shown in the menu has its skills sorted with the game catalog, using the same
        /// sort type for all.
        /// </summary>
        public void SortSkill(MenuItem.SortTypes sortType)
        {
            foreach (Hero hero in this.GameMain.data.party.PlayersInMenu)
            {
                hero.SortSkill(this.GameMain.catalog, sortType);
            }
        }

        /// <summary>
        /// HOVER takes the hover value; SELECT, DECIDE and CANCEL all take the selected value.
        /// </summary>
        public void SetVariableValue(SetVariableSituation situation)
        {
            var value = (situation == SetVariableSituation.HOVER) ? this.GetHoveringVariableValue()
                : this.GetSelectedVariableValue();
            AbstractLayoutState.SetVariableValueImpl(situation, this.LayoutDrawer, this.GameMain.data.system, value);
        }

        /// <summary>
        /// SELECT writes to selectingVariableName, HOVER to hoveringVariableName, and DECIDE and
        /// CANCEL to variableName. An empty or null name skips the write. CANCEL and a negative
        /// HOVER write -1; otherwise the value is written, plus 1 when setVariableOneOrigin is on.
        /// For example, index 2 becomes 3, while hover -1 stays -1 rather than becoming 0.
        /// </summary>
        public static void SetVariableValueImpl(SetVariableSituation situation, LayoutDrawer layoutDrawer,
            SystemData system, double value)
        {
            string variableName;
            switch (situation)
            {
                case SetVariableSituation.SELECT:
                    variableName = layoutDrawer.selectingVariableName;
                    break;

                case SetVariableSituation.HOVER:
                    variableName = layoutDrawer.hoveringVariableName;
                    break;

                default:
                    variableName = layoutDrawer.variableName;
                    break;
            }
            if (!string.IsNullOrEmpty(variableName))
            {
                if (situation == SetVariableSituation.CANCEL)
                {
                    system.SetVariable(variableName, -1, Guid.Empty);
                    return;
                }
                else if (situation == SetVariableSituation.HOVER && value < 0)
                {
                    system.SetVariable(variableName, -1, Guid.Empty);
                    return;
                }
                system.SetVariable(variableName, value + (layoutDrawer.setVariableOneOrigin ? 1 : 0), Guid.Empty);
            }
        }

        /// <summary>
        /// Writes -1 to the hover variable. It does nothing when either argument is null or the
        /// hover variable name is empty.
        /// </summary>
        public static void ResetHoveringVariable(LayoutDrawer layoutDrawer, SystemData system)
        {
            if (layoutDrawer == null || system == null)
                return;

            if (String.IsNullOrEmpty(layoutDrawer.hoveringVariableName))
                return;

            system.SetVariable(layoutDrawer.hoveringVariableName, -1, Guid.Empty);
        }

        /// <summary>
        /// Only writes -1 to the decide variable and reports whether anything was visible or
        /// animating; it does not close or hide the layout itself.
        /// </summary>
        public virtual bool Cancel()
        {
            if (!layoutManager.LayoutDrawer.IsAnytingVisible() && !layoutManager.LayoutDrawer.IsAnytingInOutAnimating())
                return false;

            SetVariableValue(SetVariableSituation.CANCEL);

            return true;
        }

        /// <summary>
        /// True only while a tracked runner is in the Running state. No runner, or a runner that
        /// has stopped but has not yet been cleared by Update, gives false.
        /// </summary>
        public bool IsRunningEvent()
        {
            if (currentCommonEventScriptRunner == null)
                return false;

            if (currentCommonEventScriptRunner.state == ScriptRunner.ScriptState.Running)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Rebuilds content with the party type set to this layout's type. LayoutState points at
        /// this state only for the duration of the manager's rebuild and is then cleared. The end
        /// callback runs after the party type is restored, and the previous manager is refreshed
        /// last.
        /// </summary>
        public void UpdateGameContent()
        {
            GameMain.data.party.PartyType = this.layoutManager.PartyType;

            this.UpdateGameContentCallBack();

            GameContent.LayoutState = this;
            layoutManager.UpdateGameContent(this.skipBattleReplace);
            GameContent.LayoutState = null;

            GameMain.data.party.RestorePartyType();

            this.UpdateGameContentEndCallBack();

            if (this.layoutManager.PreviousLayoutManager != null)
            {
                this.layoutManager.PreviousLayoutManager.UpdateGameContentWithState();
            }
        }

        // GameContentを更新した際にUpdateGameContent関数の処理に引っかかった処理を呼び出す用。
        protected virtual void UpdateGameContentCallBack()
        {
        }

        // GameContentを更新した際にUpdateGameContent関数の終わりに呼び出される
        protected virtual void UpdateGameContentEndCallBack()
        {
        }

        /// <summary>
        /// Recomputes content sizes under this layout's party type, restores the party type, and
        /// then has the previous manager do the same.
        /// </summary>
        public void ConfigureContentProperty()
        {
            GameMain.data.party.PartyType = this.layoutManager.PartyType;

            this.ConfigureContentPropertyBase();
            this.ConfigureContentPropertyCallBack();

            GameMain.data.party.RestorePartyType();

            if (this.layoutManager.PreviousLayoutManager != null)
            {
                this.layoutManager.PreviousLayoutManager.ConfigureContentPropertyWithState();
            }
        }

        // GameContent作成程度の項目の変化を監視したい際に呼び出す。
        protected virtual void ConfigureContentPropertyCallBack()
        {
        }
        
        /// <summary>
        /// For each render object without a menu container, sets its content count from the kind of
        /// special text it shows: the player count of the cached save at SelectSaveIndex, or 0 when
        /// that slot has no data; the reserve count; or the menu party count. It then enables or
        /// disables every Save entry according to saveAvailable.
        /// </summary>
        private void ConfigureContentPropertyBase()
        {
            for (int i = 0; i < this.LayoutDrawer.RenderObjectsCount; ++i)
            {
                if (!this.LayoutDrawer.ContainLayoutType(MenuItem.LayoutType.MenuContainer, i))
                {
                    if (this.LayoutDrawer.ContainLayoutType(MenuItem.LayoutType.RenderContainer, i) && this.LayoutDrawer.ContainSpecialTextType(SpecialTextRenderer.SpecialTexts.SaveParty, i))
                    {
                        // The cached save at the selected slot also becomes GameContent.SaveData,
                        // so the save-party text draws that save's players.
                        var property = GameContent.GetGameDataCache(GameMain.catalog, SelectProperty.SelectSaveIndex);
                        if (property != null)
                        {
                            string date = property.saveDate;
                            DateTime saveData = (DateTime)property.saveDateTime;
                            GameContent.SaveData
                                = new AbstractRenderObject.GameContent.SaveProperty(date, property.data, saveData);
                            this.LayoutDrawer.ConfigureContentProperty(property.data.party.PlayerCount, i, true);
                        }
                        else
                        {
                            this.LayoutDrawer.ConfigureContentProperty(0, i, true);
                        }
                    }
                    else if (this.LayoutDrawer.ContainSpecialTextType(SpecialTextRenderer.SpecialTexts.Reserve, i))
                    {
                        this.LayoutDrawer.ConfigureContentProperty(this.GameMain.data.party.ReserveCount, i, true);
                    }
                    else if (this.LayoutDrawer.ContainSpecialTextType(SpecialTextRenderer.SpecialTexts.Party, i))
                    {
                        this.LayoutDrawer.ConfigureContentProperty(this.GameMain.data.party.PlayerCountInMenu, i, true);
                    }
                }
            }

            // Save entries are found through each render object's menu item, including its
            // children, and are switched through their parent menu container by their menu index.
            foreach (AbstractRenderObject ro in this.LayoutDrawer.GetRenderObjects())
            {
                MenuItem menuItem = ro.GetMenuItemWithChildren();
                if ((menuItem?.actionTypes ?? 0) == MenuItem.ActionType.Save)
                {
                    bool saveAvailable = Mellero.Engine.GameMain.instance.data.system.saveAvailable;
                    if (ro.Parent is MenuContainer parent)
                    {
                        int index = ro.MenuIndex;
                        parent.EnableSubContainerWithChildern(saveAvailable, index);
                        if (!saveAvailable)
                        {
                            var containerSelectItem = parent.GetSelectIndexWithChildern();
                            // Item2 reports whether a selection exists and Item1 gives its index.
                            // The cursor moves on only when it sits on the Save entry that was
                            // just disabled.
                            if (containerSelectItem.Item2 && containerSelectItem.Item1 == index)
                            {
                                parent.GoNextSubContainer();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the status as disabled, clears the sub-menu render statuses, lets the derived
        /// class fill in indices, and then adds or removes the Save entries' indices depending on
        /// saveAvailable before pushing the status to their parent containers. The previous manager
        /// is refreshed last.
        /// </summary>
        public void ChangeRenderStatus()
        {
            this.RenderStatus.disable = true;
            this.LayoutDrawer.ResetSubMenuContainerRenderStatus();
            this.ChangeRenderStatusCallBack();

            foreach (AbstractRenderObject ro in this.LayoutDrawer.GetRenderObjects())
            {
                MenuItem menuItem = ro.GetMenuItemWithChildren();
                if ((menuItem?.actionTypes ?? 0) == MenuItem.ActionType.Save)
                {
                    bool saveAvailable = Mellero.Engine.GameMain.instance.data.system.saveAvailable;
                    if (ro.Parent is MenuContainer parent)
                    {
                        int index = ro.MenuIndex;
                        if (saveAvailable)
                        {
                            // The Contains checks keep each index listed at most once, so repeated
                            // calls do not add duplicates.
                            if (this.RenderStatus.indices.Contains(index))
                                this.RenderStatus.indices.Remove(index);
                        }
                        else
                        {
                            if (!this.RenderStatus.indices.Contains(index))
                                this.RenderStatus.indices.Add(index);
                        }
                        parent.ChangeSubMenuContainerRenderStatus(this.RenderStatus, false);
                    }
                }
            }

            if (this.layoutManager.PreviousLayoutManager != null)
            {
                this.layoutManager.PreviousLayoutManager.ChangeRenderStatusWithState();
            }
        }

        protected virtual void ChangeRenderStatusCallBack()
        {
        }

        protected virtual void CreateItems()
        {
        }

        /// <summary>
        /// Opens the next layout and returns true; if opening fails it returns false with nothing
        /// else changed. The current manager is locked and either fully hidden, when the
        /// close-container option is set, or has only its container hidden. The next manager is
        /// then shown, initialized and updated once.
        /// </summary>
        protected bool OpenSelectLayout()
        {
            if (layoutManager.OpenSelectLayout(false))
            {
                Audio.PlaySound(this.GameMain.se.decide, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);

                this.layoutManager.Lock();

                if (this.LayoutDrawer.HasCloseContainerOption())
                {
                    // CloseWhenChildReturned makes BackToPrevious skip this manager later.
                    // ShouldLockControl is cleared only for the Hide call and then restored.
                    this.layoutManager.CloseWhenChildReturned = true;
                    bool shouldLockControl = this.layoutManager.ShouldLockControl;
                    this.layoutManager.ShouldLockControl = false;
                    this.layoutManager.Hide();
                    this.layoutManager.ShouldLockControl = shouldLockControl;
                }
                else
                {
                    this.layoutManager.CloseWhenChildReturned = false;
                    this.layoutManager.HideContainer();
                }
                // The next manager is marked AutoRelease before it is shown, and it is updated
                // once right away so it draws on the frame it opens.
                this.layoutManager.NextlayoutManager.AutoRelease = true;
                this.layoutManager.NextlayoutManager.Show();
                this.layoutManager.NextlayoutManager.InitializeLayoutState();
                this.layoutManager.NextlayoutManager.Update();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Hides this manager and every ancestor, unlocks each ancestor, and clears both return
        /// flags along the chain so no manager reopens or unlocks controls later.
        /// </summary>
        protected void HideAllLayout()
        {
            this.layoutManager.Hide();
            this.layoutManager.CloseWhenChildReturned = false;
            this.layoutManager.NeedsControlUnlockAfterClose = false;

            LayoutManager baseLayoutManager = this.layoutManager.PreviousLayoutManager;
            while (baseLayoutManager != null)
            {
                baseLayoutManager.UnLock();
                baseLayoutManager.Hide();
                baseLayoutManager.CloseWhenChildReturned = false;
                baseLayoutManager.NeedsControlUnlockAfterClose = false;
                baseLayoutManager = baseLayoutManager.PreviousLayoutManager;
            }
        }

        /// <summary>
        /// Hides this manager and walks up past ancestors flagged CloseWhenChildReturned, clearing
        /// the flag on each, then shows the container of the first unflagged one. For example, with
        /// A unflagged, B flagged and this C: C is hidden, B is skipped and A shows its container.
        /// If every ancestor was flagged, the last one skipped is told to unlock controls after it
        /// closes.
        /// </summary>
        protected void BackToPrevious()
        {
            this.layoutManager.Hide();

            LayoutManager prevLayoutManager = this.layoutManager.PreviousLayoutManager;
            LayoutManager prevLayoutManager2 = null;
            while (prevLayoutManager != null && prevLayoutManager.CloseWhenChildReturned)
            {
                prevLayoutManager.CloseWhenChildReturned = false;
                prevLayoutManager2 = prevLayoutManager;
                prevLayoutManager = prevLayoutManager.PreviousLayoutManager;

            }
            if (prevLayoutManager != null)
            {
                prevLayoutManager.ShowContainer();
            }
            else
            {
                if (prevLayoutManager2 != null)
                {
                    prevLayoutManager2.NeedsControlUnlockAfterClose = true;
                }
            }
        }

        /// <summary>
        /// Returns true when the action was handled, which makes Select and Decide return false; it
        /// returns false for None and any action not listed here.
        /// </summary>
        private bool ExecAction(MenuItem.ActionType action, MenuItem menuItem)
		{
            if (action == MenuItem.ActionType.CommonEvent)
            {
                // Starting a new common event forgets any runner already tracked and unlocks the
                // drawer it had locked.
                if (currentCommonEventScriptRunner != null)
                {
                    currentCommonEventScriptRunner = null;

                    if (this.LayoutDrawer.IsLocked())
                        this.LayoutDrawer.UnLock();
                }

                var eventController = GameMain.mapScene.isBattle ? GameMain.mapScene.battleSequenceManager.GetEventController() : GameMain.mapScene;
                currentCommonEventScriptRunner = eventController.ExecCommon(menuItem.commonEventId, true, "Execute From Layout");

                // The decide sound, the lock and the content refresh happen only on the map scene
                // and only when a runner was returned. The action still counts as handled when the
                // event did not start.
                if (currentCommonEventScriptRunner != null && Mellero.Engine.GameMain.instance.nowScene == Mellero.Engine.GameMain.Scenes.MAP)
                {
                    Audio.PlaySound(this.GameMain.se.decide, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);

                    if (currentCommonEventScriptRunner.state == ScriptRunner.ScriptState.Running)
                    {
                        // When all events are excluded, ExclusionAllEvents(null, false) is called
                        // and the flag is set, so that Update calls ExclusionAllEvents() again
                        // once this runner stops.
                        if (eventController.IsExcludedAllEvents())
                        {
                            eventController.ExclusionAllEvents(null, false);
                            isTemporaryUnlockCommonEventProcess = true;
                        }

                        // While the drawer is locked, Select does not write settings; Update
                        // unlocks it when the runner stops.
                        this.LayoutDrawer?.Lock();
                    }

                    this.UpdateGameContent();
                }

                return true;
            }
            else if (action == MenuItem.ActionType.ExecCommonAndExit)
            {
                if (Mellero.Engine.GameMain.instance.nowScene == Mellero.Engine.GameMain.Scenes.MAP)
                {
                    // 中途から実行する場合に除外項目が残り続けることに対する処理（イベント除外アイテム）
                    if (GameMain.mapScene.excludedScript?.curCommand?.type == FuncType.SLPT)
                    {
                        GameMain.mapScene.excludedScript = null;
                    }

                    var eventController = GameMain.mapScene.isBattle ? GameMain.mapScene.battleSequenceManager.GetEventController() : GameMain.mapScene;
                    var newRunner = eventController.ExecCommon(menuItem.commonEventId, true, "Execute From Layout");
                    // The whole layout chain is hidden only when the common event actually
                    // started; on other scenes nothing runs, but the action is still reported as
                    // handled.
                    if (newRunner != null)
                    {
                        Audio.PlaySound(this.GameMain.se.decide, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                        this.HideAllLayout();
                        this.UpdateGameContent();
                    }
                }
                return true;
            }
            else if (action == MenuItem.ActionType.Exit)
            {
                //closeSound
                Audio.PlaySound(this.GameMain.se.cancel, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                // Exit and CancelAndBack both return to the previous layout and differ only in the
                // sound they play.
                this.BackToPrevious();
                return true;
            }
            else if (action == ActionType.CancelAndBack)
            {
                //closeSound
                Audio.PlaySound(this.GameMain.se.decide, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                this.BackToPrevious();
                return true;
            }
            else if (action == ActionType.SortItem)
            {
                SortItem(menuItem.sortType);
                // After sorting, derived lists are rebuilt before content and render status are
                // refreshed, so indices point into the new order.
                this.CreateItems();
                this.UpdateGameContent();
                this.ChangeRenderStatus();
                Audio.PlaySound(this.GameMain.se.decide, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                return true;
            }
            else if (action == ActionType.SortSkill)
            {
                SortSkill(menuItem.sortType);
                this.CreateItems();
                this.UpdateGameContent();
                this.ChangeRenderStatus();
                Audio.PlaySound(this.GameMain.se.decide, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                return true;
            }
            else if (action == ActionType.GetDefaultConfig)
            {
                // Sliders are reset to their menu-item values and the system defaults are restored
                // first; InitializeConfigAll then pushes the restored settings to this layout's
                // controls, the previous layout's controls and the audio master.
                Audio.PlaySound(this.GameMain.se.item, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                this.InitializeSliderValue();
                GameMain.data.system.restoreDefaults();
                this.InitializeConfigAll();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rescales a value from one maximum to another, truncating the result and capping it at
        /// 100, with the source maximum floored at 1. For example, 3 of 7 mapped to 100 is
        /// (int)(100 * 0.4286) = 42.
        /// </summary>
        private int CalculateAudioVolume(float audioVolume, float maximumAudioVolume, float resultMaximumAudioVolume)
        {
            if (maximumAudioVolume < 1) maximumAudioVolume = 1;
            float tmpAudioV = audioVolume / maximumAudioVolume;
            return Math.Min(100, (int)(resultMaximumAudioVolume * tmpAudioV));
        }

        /// <summary>
        /// Takes the drawer's select index as the save slot. Only when the slot changes does it
        /// reload the cached save, which becomes null for an empty slot, and then recompute content
        /// sizes, content and render status.
        /// </summary>
        protected void SetSelectPropertyForSaveData()
        {
            int lastSaveIndex = SelectProperty.SelectSaveIndex;
            SelectProperty.SelectSaveIndex = this.LayoutDrawer.GetSelectIndex();
            if (lastSaveIndex != SelectProperty.SelectSaveIndex)
            {
                var property = GameContent.GetGameDataCache(GameMain.catalog, SelectProperty.SelectSaveIndex);
                GameContent.SaveData = null;
                if (property != null)
                {
                    string date = property.saveDate;
                    DateTime saveData = (DateTime)property.saveDateTime;
                    GameContent.SaveData
                        = new AbstractRenderObject.GameContent.SaveProperty(date, property.data, saveData);
                }
                this.ConfigureContentProperty();
                this.UpdateGameContent();
                this.ChangeRenderStatus();
            }
        }

        protected void SetSelectPropertyForItemDictionary()
        {
            var selectIndex = this.LayoutDrawer.GetSelectIndex();
            var oldItem = GameContent?.ItemStack?.item;

            // The selected dictionary item is wrapped in a new ItemStack; an index outside the
            // filtered list clears it.
            if (selectIndex >= 0 && this.items.FilteredItems.Count > selectIndex)
            {
                GameContent.ItemStack = new Party.ItemStack() { item = this.items.FilteredItems[selectIndex] };
            }
            else
            {
                GameContent.ItemStack = null;
            }

            // Item references are compared rather than stacks, so the new wrapper alone does not
            // trigger a refresh, only a different item does.
            if (oldItem != GameContent?.ItemStack?.item)
            {
                this.UpdateGameContent();
                this.ChangeRenderStatus();
            }
        }

        protected void SetSelectPropertyForSkillDictionary()
        {
            var selectIndex = this.LayoutDrawer.GetSelectIndex();
            var skill = GameContent.Skill;

            // An index outside the filtered skills clears the shown skill; a refresh happens only
            // when the skill reference changes.
            if (selectIndex >= 0 && this.items.FilteredSkills.Count > selectIndex)
            {
                GameContent.Skill = this.items.FilteredSkills[selectIndex];
            }
            else
            {
                GameContent.Skill = null;
            }

            if (skill != GameContent.Skill)
            {
                this.UpdateGameContent();
                this.ChangeRenderStatus();
            }
        }

        protected void SetSelectPropertyForCastDictionary()
        {
            var selectIndex = this.LayoutDrawer.GetSelectIndex();

            // Unlike the item and skill pickers, an out-of-range index keeps the previous
            // SelectCast instead of clearing it, and a change refreshes content but not render
            // status.
            if (this.items.FilteredCasts.Count > selectIndex && selectIndex >= 0)
                SelectProperty.SelectCast = this.items.FilteredCasts[selectIndex];

            var cast = GameContent.Cast;
            GameContent.Cast = SelectProperty.SelectCast;

            if (cast != GameContent.Cast)
            {
                this.UpdateGameContent();
            }
        }

        protected bool IsInParty(Hero target)
        {
            // Counts a hero as in the party if it is among the members or the raw reserve list.
            return GameMain.data.party.Members.Contains(target) || GameMain.data.party.ReservesRaw.Contains(target);
        }

        protected void SetSelectPropertyForCasts()
        {
            var selectIndex = this.LayoutDrawer.GetSelectIndex();
            // Falls back to the menu party list when no filtered hero list exists; an out-of-range
            // index keeps the previous SelectHero.
            List<Hero> names = items.FilteredHeros ?? GameMain.data.party.PlayersInMenu;
            if (selectIndex >= 0 && names.Count > selectIndex)
            {
                SelectProperty.SelectHero = names[selectIndex];
            }

            var hero = GameContent.Hero;
            GameContent.Hero = SelectProperty.SelectHero;

            if (hero != GameContent.Hero)
            {
                this.UpdateGameContent();
            }
        }

        protected void SetSelectPropertyForReserves()
        {
            var selectIndex = this.LayoutDrawer.GetSelectIndex();
            // Indexes the reserve list, keeping the previous SelectHero when the index is out of
            // range.
            if (selectIndex >= 0 && GameMain.data.party.ReserveCount > selectIndex)
                SelectProperty.SelectHero = GameMain.data.party.Reserves[selectIndex];

            var hero = GameContent.Hero;
            GameContent.Hero = SelectProperty.SelectHero;

            if (hero != GameContent.Hero)
            {
                this.UpdateGameContent();
            }
        }

        protected void SetSelectPropertyForItem()
        {
            var selectIndex = this.LayoutDrawer.GetSelectIndex();
            var oldItem = GameContent?.ItemStack?.item;

            // SelectItem is cleared when the index is out of range, and the content's item stack
            // always mirrors it.
            if (selectIndex >= 0 && this.items.FilteredItemStacks.Count > selectIndex)
            {
                SelectProperty.SelectItem = this.items.FilteredItemStacks[selectIndex];
            }
            else
            {
                SelectProperty.SelectItem = null;
            }

            GameContent.ItemStack = SelectProperty.SelectItem;

            if (oldItem != GameContent?.ItemStack?.item)
            {
                this.UpdateGameContent();
                this.ChangeRenderStatus();
            }
        }

        protected void SetSelectPropertyForSkill()
        {
            var selectIndex = this.LayoutDrawer.GetSelectIndex();
            // Nothing changes while no hero is selected; with a hero, an out-of-range index keeps
            // the previous SelectSkill.
            if (SelectProperty.SelectHero != null)
            {
                if (0 <= selectIndex && selectIndex < this.items.FilteredSkills.Count)
                    SelectProperty.SelectSkill = this.items.FilteredSkills[selectIndex];

                var skill = GameContent.Skill;
                GameContent.Skill = SelectProperty.SelectSkill;

                if (skill != GameContent.Skill)
                {
                    this.UpdateGameContent();
                    this.ChangeRenderStatus();
                }
            }
        }

        public virtual void SetBattleDisplay(bool isBattle)
        {
        }

        /// <summary>
        /// Consumes the static flags left by a skill effect. A common event that keeps the layout
        /// is adopted as the tracked runner and returns false so the menu stays open; any other
        /// common event, or a game over, hides every layout and returns true. It returns false when
        /// neither case applies.
        /// </summary>
        protected bool ProcessAfterSkillEffect()
        {
            if (ActionEffecter.IsCommonCalled)
            {
                // The flags are reset right away, so each skill effect is handled at most once.
                ActionEffecter.IsCommonCalled = false;
                if (ActionEffecter.IsCommonCalledKeepLayout)
                {
                    ActionEffecter.IsCommonCalledKeepLayout = false;

                    var runner = ActionEffecter.LastCommonRunner;
                    ActionEffecter.LastCommonRunner = null;

                    if (runner != null)
                    {
                        currentCommonEventScriptRunner = runner;

                        // The adopted runner locks the drawer only if it is still running. A
                        // runner that has already stopped is cleared by the next Update.
                        if (runner.state == ScriptRunner.ScriptState.Running)
                        {
                            var eventController = GameMain.mapScene.isBattle ? GameMain.mapScene.battleSequenceManager.GetEventController() : GameMain.mapScene;
                            if (eventController.IsExcludedAllEvents())
                            {
                                eventController.ExclusionAllEvents(null, false);
                                isTemporaryUnlockCommonEventProcess = true;
                            }

                            this.LayoutDrawer?.Lock();
                        }
                    }
                    return false;
                }

                // When the layout is not kept, the keep flag and the last runner are discarded
                // before the whole chain is hidden.
                ActionEffecter.IsCommonCalledKeepLayout = false;
                ActionEffecter.LastCommonRunner = null;
                this.HideAllLayout();
                return true;
            }

            if (this.GameMain.data.party.isGameOver())
            {
                // The DECIDE trigger is marked consumed for the WALK state before the game-over
                // sequence starts, and then every layout is hidden.
                Input.SetTriggerConsumed(Input.KeyStates.DECIDE, Input.GameState.WALK);
                this.GameMain.mapScene.DoGameOver();
                this.HideAllLayout();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Delegates to the two-argument overload with both flags false.
        /// </summary>
        public virtual IEnumerable<ActionType> GetAvailableLayoutActions()
        {
            return GetAvailableLayoutActions(false, false);
        }
    }
}
