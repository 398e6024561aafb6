/*
 * Keeps the game's layout nodes in one list and finds them by usage. FindAllLayoutsWithUsage
 * filters UserLayoutNodes in list order, and GetLayoutWithUsage picks from that result, preferring
 * a node marked UseInGame. LayoutNode bundles one screen's MenuSettings with flags, filter tags,
 * variable names and texture ids. CopyFrom overwrites a node with a deep copy of another by
 * sending it through JSON and back.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// The layouts of the game: one node per screen, each holding its menu items. The player has no
    /// built-in layouts, so every node is the user's.
    /// </summary>
    public class LayoutProperties : RomItem
    {
        public class LayoutNode
        {
            public enum UsageInGame
            {
                None, Unknown, Root, Menu, ItemMenu, EquipmentItem, Shop, Message, Dialogue, Choices, ItemTrash, Toast, Telop,
                Inn, Title, TitleCover, LoadSelect, FREE_LAYOUT, ALBUM, BattleCommand, BattleStatus, Cast, Close,
                CloseFromShop, Config, Drawer, EquipmentSelectCategory, EquipmentSelectItem, EquipmentTarget, ExitConfirmation,
                GameOver, Hud, InputBinding, ItemDictionary, ItemEnhanceSelect, ItemListForUnit, ItemSelectDirect, ItemTarget,
                ItemVariationSelect, MENU_SORT, MESSAGE_SELECT, Member, PARTY_LIST, Quit, RECIPE_PRODUCT, SHOP_SELL_KEY_ITEM,
                SaveAsk, SaveSelect0, ShopBuy, ShopBuyQuantity, ShopSelect, ShopSell, ShopSellQuantity, SkillDictionary,
                SkillSelect, SkillSelectUser, SkillTarget, Status, StringInput, TitleGameEndConfirm, TrashItem, TrashItemAsk,
                WINDOW
            }
            public enum NodeTypes { ListSelect, Dialog }
            public enum DrawLayers { UPPER = 1 }
            public enum MessageWaitTypes { EventLayoutPriority = 1 }
            public enum PartyTypes { PLAYERS_DONT_SELECT, PARTY }

            /// <summary>
            /// Each new node gets its own id, which MenuSettings.ConvertItemTrashAction stores as a
            /// menu item's openMenuGuid.
            /// </summary>
            public System.Guid Guid = System.Guid.NewGuid();
            public string Name = "";
            public UsageInGame Usage;
            public bool UseInGame;
            public NodeTypes NodeType;
            public int NodeIndex;
            /// <summary>
            /// Each node holds its own menu tree, and CopyFrom gives the node a freshly
            /// deserialized MenuSettings rather than src's instance.
            /// </summary>
            public MenuSettings MenuSettings = new MenuSettings();
            public string FilteringTag = "", CastFilteringTag = "", SkillFilteringTag = "";
            public bool SuspendEvents, ShouldLockControl, CanHideWithCancel, LockCamera, AutoSort, ShouldSave;
            public int DrawOrder;
            public DrawLayers DrawLayer;
            public MessageWaitTypes MessageWaitType;
            public PartyTypes PartyType;
            public MenuSettings.MenuItem.SortTypes SortType;
            public System.Guid BGM, BGS;
            public string VariableName = "", SelectingVariableName = "", HoveringVariableName = "";
            public bool SetVariableOneOrigin, SetContainerNumber;
            public System.Guid InputDecideTextureGuid, InputCancelTextureGuid, InputDeleteTextureGuid;
            public System.Guid InputType0TextureGuid, InputType1TextureGuid, InputType2TextureGuid, InputType3TextureGuid;

            // Takes a deep copy of every field of src.
            public void CopyFrom(LayoutNode src)
            {
                // Serializing src and reading it back builds a new object graph, so the lists and
                // MenuSettings in the copy are not shared with src.
                var copy = JsonConvert.DeserializeObject<LayoutNode>(JsonConvert.SerializeObject(src, RomItem.sJsonSettings), RomItem.sJsonSettings);
                // The values are copied field by field onto this because the method cannot replace
                // the object itself. GetFields() returns the public fields, and every field of the
                // node is public.
                foreach (var field in typeof(LayoutNode).GetFields())
                    field.SetValue(this, field.GetValue(copy));
            }
        }

        public List<LayoutNode> UserLayoutNodes = new List<LayoutNode>();
        public Dictionary<LayoutNode.UsageInGame, Folder> dicRootFolder = new Dictionary<LayoutNode.UsageInGame, Folder>();

        public IEnumerable<LayoutNode> AllLayoutNodes => UserLayoutNodes;

        public List<LayoutNode> FindAllLayoutsWithUsage(LayoutNode.UsageInGame usage)
        {
            // Builds a new list on each call, in UserLayoutNodes order, and it is empty when no
            // node has the usage.
            return AllLayoutNodes.Where(x => x.Usage == usage).ToList();
        }

        // The node for a use: the first one used in game, else the first one.
        public LayoutNode GetLayoutWithUsage(LayoutNode.UsageInGame usage)
        {
            var nodes = FindAllLayoutsWithUsage(usage);
            // For nodes A (UseInGame false) and B (true) with the same usage, B is returned. With
            // neither marked, A is returned, and with no node of that usage, null.
            return nodes.FirstOrDefault(x => x.UseInGame) ?? nodes.FirstOrDefault();
        }
    }
}
