using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.GameData;
using Mellero.Common.Resource;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// An item. What it is follows from the parts it has: weapon (a weapon), equipable (an
    /// equipment), expendable (used for its own effect), expendableWithSkill (used as a skill).
    /// An item with none of them is a valuable.
    /// </summary>
    public class NItem : RomItem, IDatabaseItem
    {
        // The slot an equipment goes in; weapons go in HAND1.
        public enum EquipPos
        {
            HAND1,
            Shield,
            Head,
            BODY,
            Cloth,
            Accessorie,
            Ring,
        }

        public class Weapon
        {
            public int attack;
            public int attrAttack;
            public Guid attackAttribute;
            public float range = 1;
        }

        public class Equipable
        {
            public int maxHitpoint;
            public int maxMagicpoint;
            public int defense;
            public int magic;
            public int speed;
            public int evasion;
            public int dexterity;
            public int critical;
        }

        // The old-style values count only while EffectParamSettings.UseOldEffectParam is set.
        public class Expendable
        {
            public int hitpoint;
            public int hitpointPercent;
            public int magicpoint;
            public int magicpointPercent;
            public Guid commonExec;
            public bool availableInField = true;
            public List<Guid> EditRecoveryList = new List<Guid>();

            // No effect of its own: nothing healed, no condition lifted.
            public bool isEmptyEffect()
            {
                return hitpoint == 0 && hitpointPercent == 0 && magicpoint == 0 && magicpointPercent == 0 && EditRecoveryList.Count == 0;
            }

            public List<Hero.ConditionInfo> RecoveryList => EditRecoveryList.Select(x => new Hero.ConditionInfo { condition = x, value = 1 }).ToList();

            // Whether using the item lifts a knocked-out condition, i.e. revives.
            public bool HasRecoveryDeadCondition(Catalog catalog)
            {
                return EditRecoveryList.Any(x => (catalog.getItemFromGuid(x) as Condition)?.IsDeadCondition ?? false);
            }
        }

        public class ExpendableWithSkill
        {
            public Guid skill;
            public bool availableInField = true;
            public bool availableInBattle = true;
        }

        public string description = "";
        [Localizable(LocalizableTargetKind.IndexedCollection, 1)]
        public FlavorTexts flavorTexts = new FlavorTexts();
        public Icon.Ref icon = new Icon.Ref();
        public Guid model;
        public int price;
        public int maxNum = 99;
        public bool Consumption = true;
        public EquipPos equipType;
        public Weapon weapon;
        public Equipable equipable;
        public Expendable expendable;
        public ExpendableWithSkill expendableWithSkill;
        public EffectParamSettings EffectParamSettings = new EffectParamSettings();
        public Guid WeaponDataMotionGuid;
        public string WeaponDataMotion = "";
        public Guid scriptOnNew;
        public bool useEnhance;
        public Guid baseItemGuid;
        public bool UsePictBook = true;
        public Guid pictBookItem;
        public Guid srcGuid;

        public NItem() { }

        // An item of an old ROM version; the new item takes its Guid.
        public NItem(Mellero.Engine.DataConverter.Item item)
        {
            guId = srcGuid = item.guId;
            name = item.name;
            description = item.description;
            icon = item.icon;
            price = item.price;
        }

        public string Description => description;
        public Icon.Ref Icon => icon;
        public int Price => price;
        public bool UseEnhance => useEnhance;
        public Guid PictBookItem => pictBookItem;
        // The event of the item (its reaction script).
        public Guid EventRef => scriptOnNew;
        public bool IsSellable => price > 0;

        public bool IsWeapon => weapon != null;
        public bool IsArmor => weapon == null && equipable != null;
        public bool IsExpandable => expendable != null;
        public bool IsExpandableWithSkill => expendableWithSkill != null;
        public bool Expendable_AvailableInField => expendable?.availableInField ?? false;
        public bool ExpendableWithSkill_AvailableInBattle => expendableWithSkill?.availableInBattle ?? false;

        // The item an enhanced item was made from.
        public NItem baseItem => Catalog.sInstance?.getItemFromGuid<NItem>(baseItemGuid);

        public int Attack => weapon?.attack ?? 0;
        public Guid AttackAttribute => weapon?.attackAttribute ?? Guid.Empty;
        public float Range => weapon?.range ?? 0;
        public int MaxHitpoint => equipable?.maxHitpoint ?? 0;
        public int MaxMagicpoint => equipable?.maxMagicpoint ?? 0;
        public int Defense => equipable?.defense ?? 0;
        public int Magic => equipable?.magic ?? 0;
        public int Speed => equipable?.speed ?? 0;
        public int Evasion => equipable?.evasion ?? 0;
        public int Critical => equipable?.critical ?? 0;
        public int Hitpoint => expendable?.hitpoint ?? 0;
        public int HitpointPercent => expendable?.hitpointPercent ?? 0;
        public int Magicpoint => expendable?.magicpoint ?? 0;
        public int MagicpointPercent => expendable?.magicpointPercent ?? 0;

        public int Dexterity
        {
            get { return equipable?.dexterity ?? 0; }
            set
            {
                if (equipable != null)
                    equipable.dexterity = value;
            }
        }

        public string GetFlavorText(int index)
        {
            return flavorTexts[index];
        }

        public string GetCategoryName(GameSettings.Glossary glossary)
        {
            if (IsWeapon)
                return glossary.weapon;
            if (IsArmor)
            {
                switch (equipType)
                {
                    case EquipPos.Shield: return glossary.shield;
                    case EquipPos.Head: return glossary.head;
                    case EquipPos.Accessorie: return glossary.accessory;
                    default: return glossary.armor;
                }
            }
            return Expendable_AvailableInField || ExpendableWithSkill_AvailableInBattle ? glossary.expendableItem : glossary.valuableItem;
        }

        // The equipment slot of the item, as an index of the game's equipment slots.
        public int GetEquipParamIndex()
        {
            return IsWeapon ? (int)EquipPos.HAND1 : (int)equipType;
        }

        // Filters on the item's own properties; tag kinds that do not concern items pass.
        public bool IsMatchSystemTags(FilterTagProperty filter)
        {
            switch (filter.TagType)
            {
                case FilterTagProperty.TagTypes.AvailableField:
                    return Expendable_AvailableInField != filter.IsMinusTag;
                case FilterTagProperty.TagTypes.AvailableBattle:
                    return ExpendableWithSkill_AvailableInBattle != filter.IsMinusTag;
                default:
                    return true;
            }
        }

        // Items from before the effect list keep their own old-style values.
        public void InitializeEffectParamSettings(GameSettings gs)
        {
            EffectParamSettings.UseOldEffectParam = true;
        }
    }
}
