/*
 * Wraps one window or rectangle renderer (menuRenderObject) in a menu layout node, forwarding
 * size, visibility, animation, clipping and use-state to it while still behaving as a sprite
 * object with its own children. ResetProperty rebuilds that inner renderer from the MenuItem
 * settings and, when use3d is set, also builds an offscreen surface, a material, a plane and
 * possibly a sub game view, so the container's content is drawn into a texture shown on a rotated
 * plane. Each frame, UpdateCallback updates the inner renderer, copies its visibility, refreshes
 * the touch rectangle and evaluates children for empty text. DrawCallback then may push a mask and
 * redirect the sprite batch to the surface, and AfterDrawCallback undoes only what DrawCallback
 * set up that frame. Hiding caused by other menus is tracked in isHiding, which also feeds the
 * switch-based visibility check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using SharpBrimeTix;
using SharpZalvabexMath;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;

using Vector2 = Microsoft.Xna.Framework.Vector2;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = SharpBrimeTix.Color;
using Matrix4 = SharpZalvabexMath.Matrix4;

namespace Mellero.Engine
{
    public class RenderContainer : SpriteRenderObject
    {

        /// <summary>
        /// Static counter shared by every instance, starting at 4000; each new container takes the
        /// next value in its field initializer.
        /// </summary>
        private static uint uiDispId = 4000;

        /// <summary>
        /// Fixed at construction, e.g. the first container gets 4000 and the second 4001;
        /// Initialize3d gives this id to both the plane and the game view it creates.
        /// </summary>
        private uint curDispId = uiDispId++;

        /// <summary>
        /// Created in ResetProperty and released and nulled in Release; most members dereference it
        /// without a null check, so they rely on ResetProperty having run and Release not yet.
        /// </summary>
        public AbstractRenderObject menuRenderObject;

        /// <summary>
        /// Set by HideContainer and cleared by Show, ShowContainer and ResetProperty; while true,
        /// IsVisibleBySwitchEx returns false.
        /// </summary>
        bool isHiding;
        /// <summary>
        /// Recomputed every UpdateCallback and read by DrawCallback to skip drawing.
        /// </summary>
        bool areChildrenEmptyText;

        // 以下3dメニュー用にゲームとは別レイヤーで描画するための変数群。
        GameMain.SpriteSurface surface;
        /// <summary>
        /// Holds the sprite batch that was active before DrawCallback switched to the surface, so
        /// AfterDrawCallback can put it back.
        /// </summary>
        SharpBrimeTix.SpriteBatch sbBackup;
        SharpBrimeTix.Material mtl;
        SharpBrimeTix.Plane plane;
        SharpBrimeTix.GameView gv;
        /// <summary>
        /// Set to true only when Initialize3d created gv itself; it gates both removing gv in
        /// Dispose3d and drawing its capture in AfterDrawCallback.
        /// </summary>
        bool isGvOwner;
        /// <summary>
        /// Four quad corners indexed i * 2 + j, where i picks the left or right edge and j the
        /// bottom or top.
        /// </summary>
        SharpBrimeTix.VertexPositionTextureColor[] vt;

        /// <summary>
        /// These two flags record what DrawCallback actually set up this frame, so
        /// AfterDrawCallback pops and restores exactly that, even after an early return.
        /// </summary>
        private bool pushedMaskThisFrame = false;
        private bool activatedSurfaceThisFrame = false;

        /// <summary>
        /// After the base constructor copies the MenuItem layout values, ResetProperty builds the
        /// inner renderer and the 3D resources.
        /// </summary>
        internal RenderContainer( GameMain gameMain, Catalog catalog, AbstractRenderObject parent, int insertIndex, MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail ) : base( gameMain, catalog, menuItem.guid, parent, insertIndex, menuItem.drawable, menuItem.pos, Vector2.Zero, menuItem.size, menuItem.scale, 1 , menuItem, isPreview, isThumbnail )
        {
            ResetProperty();
        }

        public override void SetPositionForPreview( Vector2 position )
        {
            // The base call runs first, then defaultPosition is overwritten with the raw preview
            // position.
            base.SetPositionForPreview( position );

            // コンテナウインドウだけ原点を左上からずらしているので、defaultPositionも補正する
            defaultPosition = position;
        }

        public override void SetSize( Vector2 size )
        {
            base.SetSize( size );

            // Keeps the inner window the same size as the container, so its frame and clip
            // rectangle follow resizes.
            menuRenderObject.SetSize( size );
        }

        public override bool NeedDrawingOrigin()
        {
            return true;
        }

        /// <summary>
        /// Offsets the top-left render position by a fraction of the scaled size chosen by the
        /// origin, e.g. position (100,50), size (200,80) and Center give (200,90); any origin not
        /// listed keeps the render position.
        /// </summary>
        public override Vector2 GetOriginPosition()
        {
            Vector2 position = GetRenderPosition();
            Vector2 size = GetScaledSize();

            switch ( MenuItem.origin )
            {
                case MenuSettings.MenuItem.Origin.TopCenter:
                    position.X += size.X * 0.5f;
                    break;
                case MenuSettings.MenuItem.Origin.TopRight:
                    position.X += size.X;
                    break;
                case MenuSettings.MenuItem.Origin.Left:
                    position.Y += size.Y * 0.5f;
                    break;
                case MenuSettings.MenuItem.Origin.Center:
                    position.X += size.X * 0.5f;
                    position.Y += size.Y * 0.5f;
                    break;
                case MenuSettings.MenuItem.Origin.Right:
                    position.X += size.X;
                    position.Y += size.Y * 0.5f;
                    break;
                case MenuSettings.MenuItem.Origin.BottomLeft:
                    position.Y += size.Y;
                    break;
                case MenuSettings.MenuItem.Origin.BottomCenter:
                    position.X += size.X * 0.5f;
                    position.Y += size.Y;
                    break;
                case MenuSettings.MenuItem.Origin.BottomRight:
                    position.X += size.X;
                    position.Y += size.Y;
                    break;
            }

            return position;
        }

        public override LayoutObjectType GetRenderObjectType()
        {
            return LayoutObjectType.RenderContainer;
        }

        public override bool ContainsRenderContent()
        {
            // The container counts as having content if either the inner renderer or the base
            // object does.
            return menuRenderObject.ContainsRenderContent() || base.ContainsRenderContent();
        }

        public override void ChangeAnimationState( AnimationState animationState )
        {
            // Null-conditional because this can still be called after Release has cleared the
            // inner renderer.
            menuRenderObject?.ChangeAnimationState( animationState );
            base.ChangeAnimationState( animationState );
        }

        public override void UpdateTouchCollider( Vector2 addtionalContainerSize )
        {
            Vector2 leftTopPos = GetRenderPosition();
            Vector2 size = GetScaledSize();

            // In preview the collider grows around its centre, e.g. size (200,80) with extra
            // (20,10) moves the top-left by (-10,-5) and gives size (220,90); children receive the
            // same extra size.
            if ( isPreview )
            {
                leftTopPos -= addtionalContainerSize * 0.5f;
                size += addtionalContainerSize;
            }

            touchRectCollider.SetPositinAndLength( leftTopPos, size );

            foreach ( AbstractRenderObject child in Children )
            {
                child.UpdateTouchCollider( addtionalContainerSize );
            }
        }

        public override void Release()
        {
            // The inner renderer and the 3D resources are released before the base object.
            menuRenderObject.Release();
            menuRenderObject = null;
            Dispose3d();

            base.Release();
        }

        public override void Show()
        {
            menuRenderObject.Show();
            isHiding = false;
            base.Show();
        }

        public override void ShowWithNotAnimation()
        {
            menuRenderObject.ShowWithNotAnimation();

            base.ShowWithNotAnimation();
        }

        public override void ShowContainer()
        {
            // Acts only when HideContainer hid this container, so a plain ShowContainer does not
            // replay the show animation.
            if( isHiding )
            {
                isHiding = false;
                Show();

                // Keeps the parent's visibility pass from overriding the inner renderer's state
                // while it animates back in.
                menuRenderObject.SkipUpdateVisibleFromParent = true;

                // コンテナインスタンス自身がまだ表示されていない場合は、Layout情報から表示できるか判定する
                if ( IsVisible == false && menuRenderObject.IsVisible )
                {
                    IsVisible = true;
                }
            }

            base.ShowContainer();
        }

        public override void Hide()
        {
            menuRenderObject.Hide();

            base.Hide();
        }

        public override void HideWithNotAnimation()
        {
            menuRenderObject.HideWithNotAnimation();

            base.HideWithNotAnimation();
        }

        // containerの上に他のcontainerが出た事による非表示
        public override void HideContainer()
        {
            // Hides only when the MenuItem opts in and it is not already hidden, so repeated calls
            // do not restart the hide animation.
            if( MenuItem.hidMyselfWhenOhterMenuOpen && !isHiding )
            {
                isHiding = true;
                Hide();

                menuRenderObject.SkipUpdateVisibleFromParent = true;
            }

            base.HideContainer();
        }

        public override Rectangle GetClipRectangle( Rectangle? currentClipRectAngle )
        {
            // Starts from the inner renderer's own clip, intersects it with any incoming
            // rectangle, then, when clippingWithParent is set, lets the parent narrow it further
            // up the chain.
            Rectangle rectangle = menuRenderObject.GetClipRectangle( null );
            if ( currentClipRectAngle != null )
            {
                currentClipRectAngle = CreateIntersectRectangle( (Rectangle)currentClipRectAngle, rectangle );
            }
            else
            {
                currentClipRectAngle = rectangle;
            }

            if ( MenuItem.clippingWithParent && Parent != null )
            {
                return Parent.GetClipRectangle( currentClipRectAngle );
            }
            else
            {
                return (Rectangle)currentClipRectAngle;
            }
        }
        public override bool GetClipRectangleSolo( out Rectangle val )
        {
            // Unlike GetClipRectangle, ignores parents and incoming rectangles and always reports
            // a rectangle.
            val = menuRenderObject.GetClipRectangle( null );
            return true;
        }

        public override Rectangle GetChildClipRectangle()
        {
            // Falls back to the container's own render rectangle once Release has nulled the inner
            // renderer.
            if( menuRenderObject == null )
            {
                return GetRendererRectangle();
            }
            return menuRenderObject.GetChildClipRectangle();
        }

        public override bool IsClipChildren()
        {
            // parameter側に制御は無し
            return true;
        }

        public override bool IsClippingWithParent()
        {
            // A null MenuItem yields false here and in IsClippingSelf; IsClipRecursive has no such
            // check.
            return MenuItem?.clippingWithParent ?? false;
        }

        public override bool IsClippingSelf()
        {
            return MenuItem?.useClipping ?? false;
        }

        public override bool IsClipRecursive()
        {
            return MenuItem.clippingWithParent;
        }

        public override Vector2 GetWindowPadding()
        {
            // Only a WindowRenderer supplies padding; with a RectRenderer inside, the base value
            // is used.
            WindowRenderer windowRendere = menuRenderObject as WindowRenderer;
            if ( windowRendere != null )
            {
                return windowRendere.GetWindowPadding();
            }

            return base.GetWindowPadding();
        }

        public override Vector2 GetWindowRenderSize( Vector2 size )
        {
            WindowRenderer windowRendere = menuRenderObject as WindowRenderer;
            if ( windowRendere != null )
            {
                return windowRendere.GetWindowRenderSize( size );
            }

            return base.GetWindowRenderSize( size );
        }

        public override bool ContainLayoutType( MenuSettings.MenuItem.LayoutType menuType )
        {
            if ( menuType == MenuSettings.MenuItem.LayoutType.RenderContainer )
            {
                return true;
            }

            return base.ContainLayoutType( menuType );
        }

        public override void ConfigureContentProperty( int maximumContent )
        {
            // With a count of -1, or in preview, drawable is left as it is; otherwise the
            // container draws only if its index is below the count, e.g. a count of 3 keeps
            // indexes 0 to 2 and hides 3, and the visibility switch also allows it.
            if ( maximumContent > -1 && isPreview == false )
            {
                drawable = ( ( maximumContent > MenuItem.containerIndex ) && IsVisibleBySwitchEx() );
            }

            base.ConfigureContentProperty( maximumContent );
        }

        public override void ConfigureContentProperty( int maximumContent, bool updateRenderPanel )
        {
            // Applies the same index and switch rule as the single-argument overload before
            // passing updateRenderPanel on.
            if ( maximumContent > -1 && isPreview == false )
            {
                drawable = ( ( maximumContent > MenuItem.containerIndex ) && IsVisibleBySwitchEx() );
            }

            base.ConfigureContentProperty( maximumContent, updateRenderPanel );
        }

        public override void SkipContentRendering( bool skip )
        {
            SkipDrawMySelf = skip;
            base.SkipContentRendering( skip );
        }

        public override void GetTextContentType( List<TextContentType> result )
        {
            List<TextContentType> retValue = new List<TextContentType>();

            // Children report into a private list first so that only this container's entries are
            // rewritten before being appended to result.
            base.GetTextContentType( retValue );

            // container ON-OFFされても、empty text判定はずっと動かす
            if ( !drawable )
            {
                // While the container is not drawable, its real text is reported as EMPTY_TEXT, so
                // callers treat a switched-off container as having no text.
                for ( int i = 0; i < retValue.Count; i++ )
                {
                    if ( retValue[i] == TextContentType.TEXT_OR_SPECIAL_TEXT )
                    {
                        // 不要と判断したものは含めない様にする
                        retValue[i] = TextContentType.EMPTY_TEXT;
                    }
                }
            }

            result.AddRange( retValue );
        }

        public override TagPositions GetTagPosition()
        {
            //containerにタグが付いている場合は、containerで上書き
            if ( !string.IsNullOrEmpty( MenuItem.positionAnchorTag ) )
            {
                // ここで使うのは左上起点の値のみ
                foreach ( TagPositions tp in Enum.GetValues( typeof( TagPositions ) ) )
                {
                    // Exact match of the tag against enum member names; the first match wins,
                    // otherwise the base value is used.
                    if ( MenuItem.positionAnchorTag == tp.ToString() )
                    {
                        return tp;
                    }
                }
            }

            return base.GetTagPosition();
        }

        public override TagTelop GetTagTelop()
        {
            //containerにタグが付いている場合は、containerで上書き
            if ( !string.IsNullOrEmpty( MenuItem.positionAnchorTag ) )
            {
                foreach ( TagTelop tt in Enum.GetValues( typeof( TagTelop ) ) )
                {
                    // Substring match, so a tag that contains a TagTelop name selects it; if
                    // several names are contained, enum order decides.
                    if ( MenuItem.positionAnchorTag.Contains( tt.ToString() ) )
                    {
                        return tt;
                    }
                }
            }

            return base.GetTagTelop();
        }

        public override void EnableMessageSprite( bool enable )
        {
            //containerにタグが付いている場合は、containerで上書き( アプリケーションによる制御のためflagをそのまま上書き )
            if ( !string.IsNullOrEmpty( MenuItem.positionAnchorTag ) )
            {
                // Only the exact tag "MessageSprite" lets enable drive drawable directly; the base
                // handling runs either way.
                if ( MenuItem.positionAnchorTag == "MessageSprite" )
                {
                    drawable = enable;
                }
            }
            base.EnableMessageSprite( enable );
        }

        public override void EnableCanUse( bool enable )
        {
            base.EnableCanUse( enable );
            // Forwards canUse as updated by the base call, not the raw enable argument.
            menuRenderObject.EnableCanUse( canUse );
        }

        internal int GetChildrenRenderPanelCount()
        {
            int retValue = 0;
            // Counts only direct children that are image or text panels; panels nested deeper are
            // not counted.
            foreach( AbstractRenderObject child in Children )
            {
                if ( child is ImagePanel || child is TextPanel )
                {
                    retValue++;
                }
            }
            return retValue;
        }

        public override AbstractRenderObject Copy( AbstractRenderObject parent )
        {
            // The copy is built from the same MenuItem and appended under the given parent; its
            // constructor rebuilds the inner renderer, so runtime state such as isHiding is not
            // carried over.
            RenderContainer retValue = new RenderContainer( gameMain, catalog, parent, -1, MenuItem, isPreview, isThumbnail );
            foreach ( AbstractRenderObject child in Children )
            {
                child.Copy( retValue );
            }

            return retValue;
        }

        protected override void UpdateCallback()
        {
            base.UpdateCallback();

            // containerはアニメーションオブジェクトのため、終了判定をしなければならない
            // UpdateCallbackが存在しているので、都度都度行うようにした
            menuRenderObject.Update();
            // Container visibility mirrors the inner renderer, so the end of its appear or
            // disappear animation decides whether the container is visible.
            IsVisible = menuRenderObject.IsVisible;

            Rectangle rectAngle = GetClipRectangle( null );
            // The touch rectangle is replaced every frame by the effective clip rectangle.
            touchRectCollider.Rectangle = rectAngle;

            areChildrenEmptyText = false;

            List<TextContentType> children = GetChildrenTextContentType();
            // Children {EMPTY_TEXT, EMPTY_TEXT} give true, {EMPTY_TEXT, TEXT_OR_SPECIAL_TEXT} give
            // false, and no text entries at all give false.
            bool containEmptyText = children.Contains( TextContentType.EMPTY_TEXT );
            bool containText = children.Contains( TextContentType.TEXT_OR_SPECIAL_TEXT );
            if ( containEmptyText && !containText )
            {
                areChildrenEmptyText = true;
            }

            //positionAnchorTagよりも後に処理しないと正しく動かない
            if ( MenuItem.visibilitySwitch.HasEntry() )
            {
                // switchを参照してる場合は、switchの状態によって IsVisibleBySwitch を変更する

                ApplyDrawableWithAnimation( IsVisibleBySwitchEx() );
            }
        }

        protected override bool DrawCallback()
        {
            pushedMaskThisFrame = false;
            activatedSurfaceThisFrame = false;
            // The mask is pushed before any early return, and the flag makes sure
            // AfterDrawCallback pops it.
            if ( MenuItem.maskTexture != Guid.Empty )
            {
                PushMask( GetRendererRectangle(), MenuItem.maskTexture );
                pushedMaskThisFrame = true;
            }

            if ( surface != null )
            {
                // The camera looks through a view placed 10 units along z and inverted, with the
                // owner's field of view, the screen aspect and a depth range of 0.1 to 100.
                int width = Catalog.sInstance.getGameSettings().screenWidth;
                int height = Catalog.sInstance.getGameSettings().screenHeight;
                float fov = owner.fov();
                float scale3d = getScale3D();
                SharpZalvabexMath.Matrix4 view = Matrix4.translate( 0, 0, 10 );
                float aspect = (float)width / (float)height;
                Matrix4 cameraMtx = Matrix4.perspectiveFOV( fov, aspect, 0.1f, 100 );
                gv.setCamera( cameraMtx, Matrix4.inverse( view ) );

                // Rebuilt each frame so the quad follows the current Size, e.g. Size (200,100)
                // with scale 1 gives corners (0,-100), (0,0), (200,-100), (200,0).
                for ( int i = 0; i < 2; i++ )
                {
                    for ( int j = 0; j < 2; j++ )
                    {
                        vt[i * 2 + j].pos.x = i * Size.X * scale3d;
                        vt[i * 2 + j].pos.y = ( j - 1 ) * Size.Y * scale3d;
                    }
                }
                plane.setVertices( vt );
                // Moves the screen position into centred, y-up coordinates, e.g. a 1280x720 screen
                // and Position (140,60) give (-500,300), then rotates by Y, X and Z degrees
                // converted to radians.
                plane.setPosture( Matrix4.translate( ( -width / 2 + Position.X ) * scale3d, ( height / 2 - Position.Y ) * scale3d, 0 ) * Matrix4.rotateY( MenuItem.rotate.Y / 180 * (float)Math.PI ) * Matrix4.rotateX( MenuItem.rotate.X / 180 * (float)Math.PI ) * Matrix4.rotateZ( MenuItem.rotate.Z / 180 * (float)Math.PI ) );
                sbBackup = Graphics.getSpriteBatch();
                surface.SetActiveSpriteBatch();
                // A viewport at minus Position makes content drawn at the container's screen
                // position land at the surface origin.
                Graphics.SetViewport( (int)( -Position.X ), (int)( -Position.Y ), (int)Size.X, (int)Size.Y );
                activatedSurfaceThisFrame = true;
            }

            // These early returns come after the surface switch and mask push; AfterDrawCallback
            // still undoes both.
            if ( drawable == false )
            {
                // call AfterDrawCallback
                return false;
            }

            if ( IsVisible == false )
            {
                // call AfterDrawCallback
                return false;
            }

            // When the MenuItem asks for it and all child text is empty, the inner renderer is not
            // drawn, and this is the only path that returns true.
            if( MenuItem.hidMyselfWhenChildrenHasEmptyText && areChildrenEmptyText )
            {
                // call AfterDrawCallback
                return true;
            }

            bool isClipping = IsClippingSelf();
            // Without self clipping, a full-screen clip lets the inner renderer escape any clip
            // already on the stack; the matching pop keeps the stack balanced.
            if ( isClipping == false )
            {
                AbstractRenderObject.PushFullScreenClip();
            }

            menuRenderObject.Draw();

            if ( isClipping == false )
            {
                AbstractRenderObject.PopClip();
            }

            // call AfterDrawCallback
            return false;
        }

        protected override void AfterDrawCallback()
        {
            if ( activatedSurfaceThisFrame )
            {
                // The sprite batch and the full-screen viewport are restored before the captured
                // view is drawn, so the capture lands on the normal screen.
                Graphics.replaceSpriteBatch( sbBackup );
                Graphics.SetViewport( 0, 0, Graphics.ScreenWidth, Graphics.ScreenHeight );
                // Only the container that created the game view draws its capture.
                if ( isGvOwner )
                {
                    using ( SharpBrimeTix.Texture tex = gv.getCaptureColorTexture() )
                    {
                        Graphics.DrawImage( tex, 0, 0, 1 );
                    }
                }
            }
            if ( pushedMaskThisFrame )
            {
                // The mask is popped after the surface is restored, the reverse of the order
                // DrawCallback set them up.
                PopMask();
            }
            activatedSurfaceThisFrame = false;
            pushedMaskThisFrame = false;
        }

        protected override void ResetLayoutProperties()
        {
            base.ResetLayoutProperties();

            alpha = defaultAlpha;
            // Besides resetting alpha and sprite settings, this rebuilds the inner renderer and
            // the 3D resources through ResetProperty before resetting the children.
            ResetSpriteProperty( MenuItem.origin, MenuItem.animationSpriteId, MenuItem.appearAnimationMotionId, MenuItem.disappearAnimationMotionId, MenuItem.drawAnimationMotionId, Guid.Empty, Guid.Empty );
            ResetProperty();

            ResetChildLayoutProperties();
        }

        private void ResetProperty()
        {
            // Releases any earlier inner renderer so repeated resets replace it instead of
            // stacking a second one.
            if (menuRenderObject != null)
            {
                menuRenderObject.Release();
                menuRenderObject = null;
            }

            isHiding = false;
            MenuIndex = MenuItem.containerIndex;
            RenderProperty renderProperty = new RenderProperty( drawable, Vector2.Zero, Vector2.Zero, Size, Vector2.One, MenuItem.GetWindowColor(), alpha );
            // useAsRect selects a plain RectRenderer; otherwise a WindowRenderer is built with the
            // window data and icon cell position.
            if ( MenuItem.useAsRect )
            {
                menuRenderObject = new RectRenderer( gameMain, catalog, null, -1, renderProperty, MenuItem.useAddWindowColor, null, isPreview, true );
            }
            else
            {
                menuRenderObject = new WindowRenderer( gameMain, catalog, null, -1, renderProperty, MenuItem.useAddWindowColor, MenuItem.window, null, isPreview, true );
                ( menuRenderObject as WindowRenderer ).SetIconCellPosition( MenuItem.iconCellX, MenuItem.iconCellY );
            }
            // Giving the inner renderer this container as its parent lets its clip and visibility
            // queries resolve through it.
            menuRenderObject.Parent = this;
            areChildrenEmptyText = false;
            if( Parent != null )
            {
                // The depth is set only when the container has a parent, one more than that
                // parent's depth.
                menuRenderObject.Depth = Parent.Depth + 1;
            }

            // With a visibility switch, the initial drawable follows the switch instead of the
            // layout value.
            if ( MenuItem.visibilitySwitch.HasEntry() )
            {
                // switchを参照してる場合は、switchの状態によって 初期 IsVisible を変更する
                drawable = IsVisibleBySwitchEx();
            }

            // Disposing first means a reset recreates the surface and plane at the current Size
            // instead of leaking the old ones.
            Dispose3d();
            Initialize3d();
        }

        // 3dメニュー用にゲームとは別レイヤーで描画するための変数群を初期化。
        void Initialize3d()
        {
            // Without use3d nothing is created and surface stays null, so DrawCallback never takes
            // the 3D path.
            if( MenuItem.use3d )
            {
                int width = Catalog.sInstance.getGameSettings().screenWidth;
                int height = Catalog.sInstance.getGameSettings().screenHeight;
                float scale3d = getScale3D();
                mtl = new SharpBrimeTix.Material( false, "map_nolit_alpha_nosrgb", Guid.Empty );
                // The surface matches the container size, and its texture becomes the material's
                // DifMap, so whatever is drawn into the surface appears on the plane.
                surface = new GameMain.SpriteSurface( GameMain.instance.gameView, (int)Size.X, (int)Size.Y );
                using ( SharpBrimeTix.Texture tex = surface.GetTexture() )
                {
                    mtl.setTexture( "DifMap", tex );
                }
                // Culling is off so the plane stays visible when rotated to show its back.
                mtl.setCullType( SharpBrimeTix.CULLTYPE.NONE );
                plane = new SharpBrimeTix.Plane( mtl );
                plane.setDisplayID( curDispId );
                // A game view is created only when none exists; isGvOwner marks that this
                // container created it.
                if ( gv == null )
                {
                    gv = new SharpBrimeTix.GameView();
                    GameMain.instance.gameView.addSubGameView( gv, SharpBrimeTix.SubGameViewDrawTrigger.SYSTEM );
                    gv.setShadowMapScale( 0.1f );
                    gv.enableDynamicResolution( false );
                    ThumbnailManager.SetNormalBaseRenderingEnviroment( gv );
                    // A fully transparent background and zero light colours are used, so only the
                    // textured plane shows in the capture.
                    Color color = new Color( 0, 0, 0, 0 );
                    gv.setBackGroundColor( color );
                    gv.setAmbientLight( color );
                    gv.setDirectionalLightColor( color );
                    gv.setViewportSize( width, height );
                    gv.setDisplayID( curDispId );
                    // A full-screen capture frame, which AfterDrawCallback draws over the screen.
                    gv.addCaptureFrame( width, height );
                    isGvOwner = true;
                }
                vt = new SharpBrimeTix.VertexPositionTextureColor[4];
                for ( int i = 0; i < 2; i++ )
                {
                    for ( int j = 0; j < 2; j++ )
                    {
                        vt[i * 2 + j].pos.x = i * Size.X * scale3d;
                        vt[i * 2 + j].pos.y = ( j - 1 ) * Size.Y * scale3d;
                        vt[i * 2 + j].pos.z = 0;
                        // Texture coordinates equal (i, j), so each corner samples the matching
                        // corner of the surface texture.
                        vt[i * 2 + j].tc = new SharpZalvabexMath.Vector2( i, j );
                        vt[i * 2 + j].color = SharpBrimeTix.Color.Gray;
                    }
                }
                plane.setVertices( vt );
            }
        }

        /// <summary>
        /// Scale grows with field of view, e.g. fov 36 gives 1 and fov 72 gives 2.
        /// </summary>
        float getScale3D()
        {
            return owner.fov() / 36;
        }

        // 3dメニュー用にゲームとは別レイヤーで描画するための変数群を解放。
        void Dispose3d()
        {
            // Keyed on surface, so this does nothing when the 3D path was never set up; the game
            // view is removed only by its creator.
            if( surface != null )
            {
                surface.Release();
                surface.Dispose();
                surface = null;
                mtl.Dispose();
                mtl = null;
                plane.Dispose();
                plane = null;
                if ( isGvOwner )
                {
                    GameMain.instance.gameView.removeSubGameView( gv );
                    gv = null;
                }
            }
        }

        /// <summary>
        /// Without a switch the result is always true; with one, it needs the switch state, the
        /// owner's root visibility (true when there is no owner) and no hiding by another menu.
        /// </summary>
        private bool IsVisibleBySwitchEx()
        {
            if ( MenuItem.visibilitySwitch.HasEntry() == false )
            {
                return true;
            }

            if ( IsVisibleBySwitch )
            {
                if ( ( owner?.rootVisibility ?? true ) && !isHiding )
                {
                    return true;
                }
            }

            return false;
        }
    }
}
