/*
 * Defines the shared base for a scene's in-game menu controller: subclasses supply all window
 * behaviour (title, save, item menu, shop, inn, messages, dialogue, telops, choices, toasts, event
 * layouts) plus per-frame update and draw for field and battle. The base keeps the owning scene in
 * Parent and builds the character image arrays in Res from the party that Parent.owner.data holds,
 * resolving graphics through Parent.owner.catalog. Parent must be assigned before
 * loadDefaultWindowResources runs, and that call must come before either RefreshPartyChr overload
 * is used through Res.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Common.GameData;

namespace Mellero.Engine
{
    /// <summary>
    /// The in-game menu windows a scene owns (MapScene.menuWindow). Parent is the owning scene.
    /// </summary>
    public abstract class MenuControllerBase
    {
        public enum WindowTypes
        {
            NONE = -1,
        }

        public class ImageInstance
        {
            public Common.Resource.GfxResourceBase graphic;
            public Common.Resource.Texture image;
        }

        public class Resources
        {
            public ImageInstance[] partyChars;
            public ImageInstance[] partyCharsInMenu;
            public ImageInstance[] reserveChars;
        }

        /// <summary>
        /// Every image-building method reaches the party and the catalog through Parent.owner, so a
        /// null Parent makes them throw.
        /// </summary>
        public SceneBase Parent;
        public Resources Res;
        public bool DecidedStayingAtInn;

        internal abstract void Initialize();
        protected abstract void Release();
        /// <summary>
        /// Lets engine code inside the assembly trigger the subclass cleanup, since Release itself
        /// is protected.
        /// </summary>
        internal void finalize()
        {
            Release();
        }

        internal abstract void Update();
        internal abstract void UpdateBattle();
        internal abstract void Draw();
        internal abstract void DrawBattle();

        /// <summary>
        /// Starts the party and reserve images the menus show for the current party.
        /// </summary>
        internal void loadDefaultWindowResources(GameSettings settings)
        {
            // A new Resources object replaces any earlier one, so arrays built for a previous
            // party are not kept.
            Res = new Resources();
            // This must follow the assignment above, because the parameterless overload writes
            // into Res.partyChars and Res.partyCharsInMenu.
            RefreshPartyChr();
            Res.reserveChars = RefreshReserveChr(Parent.owner.data.party, Res.reserveChars);
        }

        /// <summary>
        /// Returns a new array built from party.Players, with one entry per player in list order.
        /// </summary>
        public ImageInstance[] RefreshPartyChr(Party party, ImageInstance[] chars)
        {
            return CreateImageInstances(party.Players);
        }

        public ImageInstance[] RefreshReserveChr(Party party, ImageInstance[] chars)
        {
            return CreateImageInstances(party.Reserves);
        }

        /// <summary>
        /// Builds partyChars from Players and partyCharsInMenu from PlayersInMenu. The arrays are
        /// snapshots made by ToArray, so they do not follow later party changes until this method
        /// runs again. Reserve images are refreshed separately through RefreshReserveChr.
        /// </summary>
        public void RefreshPartyChr()
        {
            var party = Parent.owner.data.party;
            Res.partyChars = RefreshPartyChr(party, Res.partyChars);
            Res.partyCharsInMenu = CreateImageInstances(party.PlayersInMenu);
        }

        // One image per hero, in list order: the cast's graphic and its face image.
        ImageInstance[] CreateImageInstances(List<Hero> heroes)
        {
            // For each hero, the graphic is looked up by the Guid in hero.rom.Graphic and the face
            // comes from hero.rom.getFaceResource. For example, three heroes give a three-entry
            // array in the same order, and an empty list gives an empty array.
            var catalog = Parent.owner.catalog;
            return heroes.Select(hero => new ImageInstance()
            {
                graphic = catalog.getItemFromGuid<Common.Resource.GfxResourceBase>(hero.rom.Graphic),
                image = hero.rom.getFaceResource(catalog),
            }).ToArray();
        }

        public abstract void ResetLayout(LayoutProperties.LayoutNode.UsageInGame usage);
        public abstract void Show();
        public abstract void ShowSaveScreen();
        public abstract void ShowTitleScreen();
        public abstract void HideTitleScreen();
        public abstract void ShowItemMenuScreen(Guid? layout);
        public abstract void ShowShop(Guid layoutGuid, NItem[] items, int[] prices);
        public abstract void ShowShop(Guid layoutGuid, List<AbstractRenderObject.GameContent.ShopItemProperty> items);
        public abstract int ShowMessage(string message, int winAlign, WindowTypes winType, Guid sender);
        public abstract void CloseMessage();
        public abstract int ShowDialogue(string message, int winAlign, WindowTypes winType, Guid sender);
        internal abstract Tuple<Vector2, Vector2> GetDialougueFacePositions();
        internal abstract (bool left, bool right) CanUseDialogueCharacter();
        internal abstract void SetKeepMessageAndDialugue(bool keepWinodw);
        internal abstract void ShowTelop(string message, int winAlign, WindowTypes winType, AbstractRenderObject.GameContent.TelopProperty telopProperty, Guid sender);
        internal abstract void ShowInn(int innPrice, int winAlign);
        internal abstract void ShowChoices(string[] strs, int winAlign, bool cancellable, int initialSelectIndex = 0, bool[] enableState = null);
        internal abstract int GetChoicesResult();
        internal abstract void ShowItemTrash(LayoutStateItemTrash.TrashMode trashMode, Guid newItemGuid, int newItemNum);
        internal abstract void ShowToast(string text);
        internal abstract void UpdateToast();
        internal abstract void DrawToast();
        internal abstract void ShowEventLayout(Guid layoutGuid, LayoutProperties.LayoutNode.UsageInGame usage);
        /// <summary>
        /// The body is empty, so a subclass that does not override this method makes the call do
        /// nothing.
        /// </summary>
        internal virtual void HideFreeLayout(Guid layoutGuid, bool hideAll, bool immediate)
        {
        }
        internal abstract MessageReader.MessageEntry.MessageParts DequeueDialogueCommand();
        /// <summary>
        /// Like the other isVisible queries below, this is abstract. Callers get whatever window
        /// state the concrete controller reports.
        /// </summary>
        public abstract bool IsClosing();
        public abstract bool isVisible();
        public abstract bool isVisibleTitle();
        public abstract bool isVisibleSave();
        public abstract bool isVisibleItemMenu();
        public abstract bool isVisibleMainMenu();
        public abstract bool isVisibleShop();
        public abstract bool isVisibleInn();
        public abstract bool isVisibleMessage();
        public abstract bool isVisibleDialogue();
        internal abstract bool isQueuedMessage(int id);
        internal abstract bool isQueuedDialogue(int id);
        public abstract bool isVisibleTelop();
        public abstract bool isVisibleChoices();
        public abstract bool isVisiblItemTrash();
        public abstract bool isVisiblToast();
        public abstract bool isVisibleEvent(Guid guid);
        public abstract void AdjustBalloonRect(int x, int y, bool isDialogue = false);
        public abstract string GetCurrentMessage();
        public abstract void PushMessage(string text);
    }
}
