using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.GameContentParser;

namespace Mellero.Engine.GameContentCreatorSub
{
    /// <summary>
    /// Content that the running battle system supplies before the general getters are asked.
    /// The project's battle system (BattleSequenceDummy) supplies none of its own, so every
    /// tag goes on to GameContentGetter.
    /// </summary>
    public class BattleContentGetterBase
    {
        // Textures already loaded for menu drawing, shared by every getter.
        public static Dictionary<Texture, bool> CachedImageDic = new Dictionary<Texture, bool>();

        static readonly BattleContentGetterBase sInstance = new BattleContentGetterBase();

        public static BattleContentGetterBase Get()
        {
            return sInstance;
        }

        // The text for content, or null when the battle system has none for it.
        internal string GetContent(CachedResult.Content content, AbstractRenderObject.GameContent gameContent, ref bool needChangeSize,
                                   GameMain gameMain, Catalog catalog, bool isPreview, GameContentCreator owner,
                                   GameContentCreator.RenderContent result, ref StatusUpDown refStatusUpDown)
        {
            return null;
        }

        // Whether the battle system set the slider's value.
        internal bool GetSliderValue(CachedResult.Content content, AbstractRenderObject.GameContent gameContent, GameMain gameMain, int menuIndex, SliderRenderer owner)
        {
            return false;
        }

        // The items a battle lets the party use, or null when it does not narrow them.
        internal List<NItem> GetBattleUsableItems()
        {
            return null;
        }
    }
}
