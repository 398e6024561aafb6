using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Common.GameData
{
    /// <summary>
    /// The player's side: the heroes in the party and in reserve, the bag, the money, and what the
    /// party has found and seen.
    /// </summary>
    public class Party
    {
        public class ItemStack
        {
            public NItem item;
            public int num;
        }

        // What the party has seen of a map: the explored chips and the events it touched.
        public class MapProperty
        {
            public HashSet<int> visibleChips = new HashSet<int>();
            public HashSet<Guid> hittedEvents = new HashSet<Guid>();
        }

        public List<Hero> members = new List<Hero>();
        public List<Hero> reserves = new List<Hero>();
        public Hero Trainer;
        public List<ItemStack> Items = new List<ItemStack>();
        // Every item the party has had, with the most it has held at once.
        public Dictionary<Guid, int> ItemDict = new Dictionary<Guid, int>();
        // Items the player has not looked at yet are false.
        public Dictionary<Guid, bool> SelectedItems = new Dictionary<Guid, bool>();
        public List<Guid> FoundSkills = new List<Guid>();
        public List<Guid> FoundCasts = new List<Guid>();
        public Dictionary<Guid, MapProperty> MapProperties = new Dictionary<Guid, MapProperty>();
        public int money;
        public float stepDistance;
        public float Scale = 1;
        public int maxDisplayMemberCount = 4;
        [JsonIgnore]
        public LayoutProperties.LayoutNode.PartyTypes PartyType = LayoutProperties.LayoutNode.PartyTypes.PLAYERS_DONT_SELECT;

        [JsonConstructor]
        Party() { }

        // The party a new game starts with: the start heroes, items and money of the game settings.
        public Party(Catalog catalog)
        {
            var gs = catalog.getGameSettings();
            foreach (var cast in gs.party.Select(x => catalog.getItemFromGuid<Cast>(x)).Where(x => x != null))
                AddMember(createHeroFromRom(catalog, this, cast));
            foreach (var cast in gs.reserves.Select(x => catalog.getItemFromGuid<Cast>(x)).Where(x => x != null))
                AddReserve(createHeroFromRom(catalog, this, cast));
            foreach (var stack in gs.items)
                AddItem(stack.item, stack.num, false);
            money = gs.money;
        }

        public List<Hero> Members => members;
        public List<Hero> Players => members;
        public List<Hero> Reserves => reserves;
        public List<Hero> ReservesRaw => reserves;
        // The heroes a menu lists: the whole party on PARTY screens, else the players.
        public List<Hero> PlayersInMenu => PartyType == LayoutProperties.LayoutNode.PartyTypes.PARTY ? members.Concat(reserves).ToList() : members;
        public int Steps => (int)stepDistance;
        public int MemberCount => members.Count;
        public int PlayerCount => members.Count;
        public int ReserveCount => reserves.Count;
        public int PlayerCountInMenu => PlayersInMenu.Count;

        void AddMember(Hero hero)
        {
            SetPlayer(hero, members.Count);
        }

        public Hero GetMember(int index)
        {
            return Misc.IsValidIndex(members, index) ? members[index] : null;
        }

        public Hero GetMember(Guid castGuid)
        {
            return members.FirstOrDefault(x => x.rom.guId == castGuid);
        }

        public Hero GetPlayer(int index)
        {
            return Misc.IsValidIndex(Players, index) ? Players[index] : null;
        }

        public Hero GetPlayerInMenu(int index = 0)
        {
            var list = PlayersInMenu;
            return Misc.IsValidIndex(list, index) ? list[index] : null;
        }

        // The heroes on the field who are not knocked out.
        public int AliveMemberCount => members.Count(x => !x.IsDeadCondition());

        public bool CanAddPlayer()
        {
            return members.Count < maxDisplayMemberCount;
        }

        // The reserve holds as many heroes as the game's care center.
        public bool CanAddReserve()
        {
            return reserves.Count < (Catalog.sInstance?.getGameSettings().careCenterMaxCount ?? 0);
        }

        public void AddPlayer(Hero hero)
        {
            AddMember(hero);
        }

        public void AddReserve(Hero hero)
        {
            reserves.Add(hero);
        }

        public void RemovePlayer(Hero hero)
        {
            members.Remove(hero);
        }

        // releaseEquipments puts what the hero wears back into the bag.
        public void RemoveReserve(Hero hero, bool releaseEquipments)
        {
            reserves.Remove(hero);
            if (releaseEquipments)
                foreach (var item in hero.equipments.Where(x => x != null))
                    AddItem(item.guId, 1);
        }

        // Puts the hero at index of the players (at the end when index is past it).
        public void SetPlayer(Hero hero, int index)
        {
            if (index < members.Count)
                members[index] = hero;
            else
                members.Add(hero);
            if (!FoundCasts.Contains(hero.rom.guId))
                FoundCasts.Add(hero.rom.guId);
            // The party has what the hero brings: its skills and the equipment it wears.
            foreach (var skill in hero.skills.Where(x => !FoundSkills.Contains(x.guId)))
                FoundSkills.Add(skill.guId);
            foreach (var item in hero.equipments.Where(x => x != null && !ItemDict.ContainsKey(x.guId)))
                ItemDict[item.guId] = 1;
        }

        public void SetReserve(Hero hero, int index)
        {
            if (index < reserves.Count)
                reserves[index] = hero;
            else
                reserves.Add(hero);
        }

        public void RestorePartyType()
        {
            PartyType = LayoutProperties.LayoutNode.PartyTypes.PLAYERS_DONT_SELECT;
        }

        public bool ExistMember(Guid castGuid)
        {
            return members.Any(x => x.rom.guId == castGuid);
        }

        public bool ExistInReserve(Guid castGuid)
        {
            return reserves.Any(x => x.rom.guId == castGuid);
        }

        // All heroes on the field are down.
        public bool isGameOver()
        {
            return members.All(x => x.IsDeadCondition());
        }

        public string getHeroName(int index)
        {
            var hero = GetMember(index);
            return hero?.name ?? hero?.rom.name ?? "";
        }

        // Walking speed and encounters in percent of the normal; no condition changes them.
        public int CalcConditionWalkSpeedRate()
        {
            return 100;
        }

        public int CalcConditionEncountPercent()
        {
            return 100;
        }

        public int CalcConditionEncountRate()
        {
            return 100;
        }

        // Whether the leader's graphic changed since the last call (the hero is drawn anew then).
        public bool verifyJoint(Catalog catalog)
        {
            var graphic = getMemberGraphic(0);
            if (graphic == verifiedJoint)
                return false;
            verifiedJoint = graphic;
            return true;
        }

        [JsonIgnore]
        Guid verifiedJoint;

        public string getHeroName(Guid castGuid)
        {
            var hero = members.Concat(reserves).FirstOrDefault(x => x.rom.guId == castGuid);
            return hero?.name ?? hero?.rom.name ?? Catalog.sInstance?.getItemFromGuid(castGuid)?.name ?? "";
        }

        public Guid getHeroGraphic(Hero hero)
        {
            return hero?.rom.graphic ?? Guid.Empty;
        }

        public Icon.Ref getHeroIcon(Hero hero)
        {
            return hero?.rom.icon;
        }

        public Guid getMemberGraphic(int index)
        {
            return getHeroGraphic(GetMember(index));
        }

        public Guid getPlayerGraphic(int index)
        {
            return getHeroGraphic(GetPlayer(index));
        }

        public Guid getOtherGraphic(int index)
        {
            return getHeroGraphic(Misc.IsValidIndex(reserves, index) ? reserves[index] : null);
        }

        public Icon.Ref getMemberIcon(int index)
        {
            return getHeroIcon(GetMember(index));
        }

        public Icon.Ref getOtherIcon(int index)
        {
            return getHeroIcon(Misc.IsValidIndex(reserves, index) ? reserves[index] : null);
        }

        public Texture getMemberFaceResource(int index)
        {
            return GetMember(index)?.rom.getFaceResource(Catalog.sInstance);
        }

        public Texture getPlayerFaceResource(int index)
        {
            return GetPlayer(index)?.rom.getFaceResource(Catalog.sInstance);
        }

        // Money

        public int GetMoney()
        {
            return money;
        }

        public void AddMoney(int value)
        {
            money = Math.Max(0, money + value);
        }

        public void SubtractMoney(int value)
        {
            AddMoney(-value);
        }

        // Items

        // How many the bag holds; firstStackOnly counts the stack new ones would join, includeEquipped
        // also counts what the heroes wear.
        public int GetItemNum(Guid item, bool firstStackOnly = false, bool includeEquipped = false)
        {
            var stacks = Items.Where(x => x.item.guId == item);
            int num = firstStackOnly ? stacks.FirstOrDefault()?.num ?? 0 : stacks.Sum(x => x.num);
            if (includeEquipped)
                num += members.Concat(reserves).Sum(x => x.equipments.Count(e => e?.guId == item));
            return num;
        }

        // Adds num (or takes away when negative) of an item; stacks that reach 0 leave the bag.
        public void AddItem(Guid item, int num, bool markNew = true, bool markFound = true)
        {
            var rom = Catalog.sInstance?.getItemFromGuid<NItem>(item);
            if (rom != null)
                SetItemNum(item, GetItemNum(item) + num, markNew, markFound);
        }

        public void SetItemNum(Guid item, int num, bool markNew = true, bool markFound = true)
        {
            var stack = Items.FirstOrDefault(x => x.item.guId == item);
            if (num <= 0)
            {
                Items.RemoveAll(x => x.item.guId == item);
                return;
            }
            if (stack == null)
            {
                var rom = Catalog.sInstance.getItemFromGuid<NItem>(item);
                stack = new ItemStack { item = rom };
                Items.Add(stack);
                if (markNew)
                    SelectedItems[item] = false;
            }
            stack.num = num;
            if (markFound)
                ItemDict[item] = Math.Max(num, ItemDict.TryGetValue(item, out var most) ? most : 0);
        }

        // The stacks the bag has room for, out of the game's inventoryMaxCount.
        public int checkInventoryEmptyNum()
        {
            return (Catalog.sInstance?.getGameSettings().inventoryMaxCount ?? 999) - Items.Count;
        }

        // Puts the bag in catalog order (sortType names no other order).
        public void SortItem(MenuSettings.MenuItem.SortTypes sortType)
        {
            var order = Catalog.sInstance.getIndexedItemList<NItem>().ToDictionary(x => x.Item1, x => x.Item2);
            Items = Items.OrderBy(x => order.TryGetValue(x.item, out var index) ? index : int.MaxValue).ToList();
        }

        public void RemoveItem(ItemStack stack)
        {
            Items.Remove(stack);
        }

        public bool isOKToConsumptionItem(Guid item, int amount)
        {
            return item == Guid.Empty || GetItemNum(item) >= amount;
        }

        // Map exploration

        static int chipKey(int x, int y)
        {
            return (y << 16) | (x & 0xFFFF);
        }

        MapProperty getMapProperty(Map map)
        {
            if (!MapProperties.TryGetValue(map.guId, out var property))
                MapProperties[map.guId] = property = new MapProperty();
            return property;
        }

        public bool IsMapChipVisible(Map map, int x, int y)
        {
            return MapProperties.TryGetValue(map.guId, out var property) && property.visibleChips.Contains(chipKey(x, y));
        }

        public void SaveMapChipVisibles(Map map, int x, int y)
        {
            getMapProperty(map).visibleChips.Add(chipKey(x, y));
        }

        public bool HittedEvent(Map map, Guid eventGuid)
        {
            return MapProperties.TryGetValue(map.guId, out var property) && property.hittedEvents.Contains(eventGuid);
        }

        public void SaveHittedEventGuids(Map map, Guid eventGuid)
        {
            getMapProperty(map).hittedEvents.Add(eventGuid);
        }

        public void AddSteps(float distance)
        {
            stepDistance += distance;
        }

        // Experience

        // Total experience to reach level index + 2 at a growth rate.
        public static int GetExp(int growthRate, int index)
        {
            int level = index + 2;
            return growthRate * (level - 1) * level / 2;
        }

        public static void InitializeLevelUpExpList(int growthRate, List<int> list)
        {
            list.Clear();
            int maxLevel = Catalog.sInstance?.getGameSettings()?.MaxLevel ?? 99;
            for (int i = 0; i < maxLevel - 1; i++)
                list.Add(GetExp(growthRate, i));
        }

        public static Hero createHeroFromRom(Catalog catalog, Party party, Cast cast)
        {
            return new Hero(catalog, cast, cast.level);
        }

        // A hero that only lends a cast its statuses (an enemy on the map), worked out under gs.
        public static Hero createAjustStatusHeroFromRom(Catalog catalog, Party party, Cast cast, GameSettings gs)
        {
            return createHeroFromRom(catalog, party, cast);
        }
    }
}
