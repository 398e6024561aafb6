/*
 * Draws a square mini-map of the current map around the hero, either from the live map scene or,
 * in preview, from the first map in the catalog. The constructor picks the map, loads the player
 * icon and converts the three terrain colours from settings. Each frame, UpdateCallback refreshes
 * the map and hero, then DrawCallback paints the terrain tiles, masks the unpainted margins, draws
 * the event icons and then the player icon on top. Terrain lookups go through a static cache keyed
 * by terrain attribute that every instance shares; it resets when the map changes or when
 * ClearCache is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Common.Resource;
using static Mellero.Common.Rom.MenuSettings;

namespace Mellero.Engine
{
	class MiniMapRenderer : AbstractRenderObject
	{
		const int RECT_THICKNESS = 2;
		const int PLAYER_SIZE = 8;

		GameMain gameMain;
		Catalog catalog;

		Map currentMap;
		MapCharacter currentHero;

		Icon.Ref playerIcon;
		Texture playerIconTexture;
		List<Icon.Ref> eventIcons;
		/// <summary>
		/// Textures loaded by GetEventImage, keyed by icon guid; a null value records a guid that
		/// did not resolve to a texture, so the catalog is not asked again.
		/// </summary>
		Dictionary<Guid, Texture> eventImages;

		Color mapMovableColor;
		Color mapNonMovableColor;
		Color mapInvisibleColor;

		/// <summary>
		/// Static, so it is shared by all mini-maps and outlives any one of them; it is only valid
		/// for the map whose guid is in sCachedMapGuid.
		/// </summary>
		static Dictionary<int, MapChip> sTerrainCache = new Dictionary<int, MapChip>();
		static Guid sCachedMapGuid = Guid.Empty;

		internal MiniMapRenderer(
			GameMain gameMain, Catalog catalog,
			AbstractRenderObject parent, int insertIndex,
			MenuItem menuItem,
			RenderProperty renderProperty, MenuItem.Origin origin,
			bool isPreview, bool isThumbnail)
			: base(menuItem, Guid.Empty, parent, insertIndex, renderProperty, isPreview, isThumbnail)
		{
			this.gameMain = gameMain;
			this.catalog = catalog;
			this.isPreview = isPreview;

			Position = Vector2.Zero;
			scale = Vector2.One;

			currentMap = null;

			// In preview, the first catalog map is shown and there is no hero, so drawing centres
			// on the middle of that map.
			if (isPreview)
			{
				var maps = catalog.getFilteredItemList(typeof(Map), true);
				if (maps.Count > 0) {
					var firstMap = catalog.getItemFromGuid(maps[0].guId) as Map;
					currentMap = firstMap;
				}
			}
			else
			{
				if (gameMain.mapScene != null) {
					var map = gameMain.mapScene.map;
					var hero = gameMain.mapScene.hero;
					// The live map is only taken when a hero exists; otherwise currentMap stays
					// null and DrawCallback draws nothing until UpdateCallback finds a map.
					if (hero != null) {
						if (map != null && currentMap != map) {
							currentMap = map;
						}
						currentHero = hero;
					}
				}
			}

			if (playerIconTexture == null)
			{
				playerIcon = catalog.getGameSettings(true).GraphicMapPlayerIconSprite;
				if (playerIcon != null)
				{
					Guid guid = playerIcon.guId;
					playerIconTexture = catalog.getItemFromGuid(guid) as Texture;
					if (playerIconTexture != null)
					{
						Graphics.LoadImage(playerIconTexture);
					}
				}
			}
			eventIcons = catalog.getGameSettings(true).GraphicEventIconSprites;
			eventImages = new Dictionary<Guid, Texture>();

			// Each colour is premultiplied by its alpha. For example, (200,100,50) at alpha 128
			// gives a rate of about 0.502, so the stored colour is (100,50,25,128).
			System.Drawing.Color color = catalog.getGameSettings(true).MapMovableColor;
			float alphaRate = color.A / 255.0f;
			mapMovableColor = new Color((byte)(color.R * alphaRate), (byte)(color.G * alphaRate), (byte)(color.B * alphaRate), color.A);
			color = catalog.getGameSettings(true).MapNonMovableColor;
			alphaRate = color.A / 255.0f;
			mapNonMovableColor = new Color((byte)(color.R * alphaRate), (byte)(color.G * alphaRate), (byte)(color.B * alphaRate), color.A);
			color = catalog.getGameSettings(true).MapInvisibleColor;
			alphaRate = color.A / 255.0f;
			mapInvisibleColor = new Color((byte)(color.R * alphaRate), (byte)(color.G * alphaRate), (byte)(color.B * alphaRate), color.A);
		}

		public override void SetPositionForPreview(Vector2 position)
		{
			// The preview position passed in is ignored, and the item stays at the origin.
			Position = Vector2.Zero;
		}

		public override void Release()
		{
			if (playerIconTexture != null)
			{
				// Only the player icon is unloaded here; the event textures in eventImages are
				// left as they are.
				Graphics.UnloadImage(playerIconTexture);
				playerIconTexture = null;
			}
			playerIcon = null;

			base.Release();
		}

		protected override void UpdateCallback()
		{
			// Preview keeps the map chosen in the constructor, so it only needs the live scene
			// when not previewing.
			if (!isPreview)
			{
				if (gameMain.mapScene == null) {
					return;
				}
				var map = gameMain.mapScene.map;
				var hero = gameMain.mapScene.hero;
				if (map != null && currentMap != map) {
					currentMap = map;
				}
				if (hero != null) {
					currentHero = hero;
				}
			}
		}

		protected override bool DrawCallback()
		{
			// Position and size are floored so that the integer rectangles drawn below line up
			// with whole pixels.
			var drawPosition = GetRenderPosition();
			drawPosition = new Vector2((float)Math.Floor(drawPosition.X), (float)Math.Floor(drawPosition.Y));
			var drawScale = GetScaledSize();
			drawScale = new Vector2((float)Math.Floor(drawScale.X), (float)Math.Floor(drawScale.Y));
			var alpha = GetRenderAlpha();

			if (currentMap == null)
			{
				return false;
			}

			// A map without an entry in the party's map properties is not drawn at all.
			if (!isPreview &&
				!gameMain.data.party.MapProperties.ContainsKey(currentMap.guId))
			{
				return false;
			}

			var heroPosition = new Vector2(currentMap.Width * 0.5f, currentMap.Height * 0.5f);
			if (currentHero != null)
			{
				// The map plane uses pos.X and pos.Z; pos.Y is height.
				heroPosition = new Vector2(currentHero.pos.X, currentHero.pos.Z);
			}

			//特殊マップの場合でも、常に勇者の周囲を表示するようにキャラクター中心で計算
			int heroX = (int)heroPosition.X;
			int heroY = (int)heroPosition.Y;

			// This is the fractional part of the hero's position. For example, a hero at (10.4,
			// 5.7) gives tile (10, 5) and offset (0.4, 0.7), which scrolls every tile smoothly by
			// a fraction of a tile.
			Vector2 offset = new Vector2(heroPosition.X, heroPosition.Y) - new Vector2(heroX, heroY);

			bool isVisible =
				gameMain.data.party.IsMapChipVisible(currentMap, heroX, heroY);
			var terrainSize = new Vector2(catalog.getGameSettings(true).terrainSize, catalog.getGameSettings(true).terrainSize);
			// This is the widget centre moved back by half a tile; each tile is placed from here
			// by its distance in tiles from the hero's tile.
			var cornerPosition = drawPosition + drawScale * 0.5f -
				terrainSize * 0.5f;
			var globalOffset = new Vector2(offset.X * terrainSize.X, offset.Y * terrainSize.X);
			Rectangle displayRange = currentMap.GetCalculatedDisplayRange();
			var useAutoMapping = catalog.getGameSettings(true).UseAutoMapping;

			{
				int? drawnLeft = null;
				int? drawnRight = null;
				int? drawnTop = null;
				int? drawnBottom = null;
				// Terrain attribute numbers belong to one map, so the shared cache is emptied when
				// the map changes.
				if (currentMap.guId != sCachedMapGuid)
				{
					sTerrainCache.Clear();
					sCachedMapGuid = currentMap.guId;
				}

				// These bounds cover the tiles that fit in half the widget on each side of the
				// hero, clamped to the map. For example, with a width of 160, a tile size of 16
				// and a hero X of 10.4, the columns run from 5 up to (not including) 16.
				int renderX0 = (int)Math.Max(0, heroPosition.X - drawScale.X / terrainSize.X / 2);
				int renderY0 = (int)Math.Max(0, heroPosition.Y - drawScale.Y / terrainSize.Y / 2 - 0.5f);
				int renderX1 = (int)Math.Min(currentMap.Width, heroPosition.X + drawScale.X / terrainSize.X / 2 +1);
				int renderY1 = (int)Math.Min(currentMap.Height, heroPosition.Y + drawScale.Y / terrainSize.Y / 2 +0.5f);
				for (int x = renderX0; x < renderX1; x++)
				{
					for (int y = renderY0; y < renderY1; y++)
					{
						int terrainAttrib = currentMap.getTerrainAttrib(x, y);

						MapChip terrainInfo = null;
						if (sTerrainCache.ContainsKey(terrainAttrib))
						{
							terrainInfo = sTerrainCache[terrainAttrib];
						}
						else
						{
							// Preview has no map scene, so the chip guid is read from the map's
							// chip list; a null result is also cached.
							if (isPreview)
							{
								Guid guid = currentMap.getChipList()[terrainAttrib];
								terrainInfo = catalog.getItemFromGuid<MapChip>(guid);
							}
							else
							{
								if (gameMain.mapScene == null || gameMain.mapScene.mapDrawer == null) {
									// Without a map drawer, this leaves only the current column's
									// loop, and nothing is cached for that attribute.
									break;
								}
								terrainInfo = gameMain.mapScene.mapDrawer.getTerrainInfo(terrainAttrib);
							}
							sTerrainCache[terrainAttrib] = terrainInfo;
						}
						if (terrainInfo != null)
						{
							var targetScale = terrainSize;
							Color color = mapMovableColor;
							var mapX = x;
							var mapY = y;

							var dx = mapX - heroX;
							var dy = mapY - heroY;

							// This converts the tile offset from the hero into pixels and
							// subtracts the hero's fractional offset, with a fixed shift of half a
							// tile in X and a full tile in Y.
							var targetPosition = cornerPosition - globalOffset +
								new Vector2(dx * terrainSize.X, dy * terrainSize.X) +
								new Vector2(terrainSize.X * 0.5f, terrainSize.Y);

							if (!terrainInfo.walkable)
							{
								color = mapNonMovableColor;
							}
							// Later checks override earlier ones: blocked tiles use the
							// non-movable colour, but tiles not yet revealed under auto-mapping,
							// or outside the map's display range, use the invisible colour.
							if (!isPreview && useAutoMapping && !gameMain.data.party.IsMapChipVisible(currentMap, mapX, mapY))
							{
								color = mapInvisibleColor;
							}
							if (displayRange.X > mapX || displayRange.Y > mapY)
							{
								color = mapInvisibleColor;
							}
							if (mapX >= displayRange.Right || mapY >= displayRange.Bottom)
							{
								color = mapInvisibleColor;
							}

							//MapChipTerrainOnlyDrawerのDraw参考

							if (drawPosition.X > targetPosition.X)
							{
								targetScale.X = terrainSize.X - (drawPosition.X - targetPosition.X);
								targetPosition.X = drawPosition.X;
							}

							if (targetPosition.X + terrainSize.X >= drawPosition.X + drawScale.X)
							{
								targetScale.X = terrainSize.X - (targetPosition.X + terrainSize.X - (drawPosition.X + drawScale.X));
							}

							if (drawPosition.Y > targetPosition.Y)
							{
								targetScale.Y = terrainSize.Y - (drawPosition.Y - targetPosition.Y);
								targetPosition.Y = drawPosition.Y;
							}

							if (targetPosition.Y + terrainSize.Y >= drawPosition.Y + drawScale.Y)
							{
								targetScale.Y = terrainSize.Y - (targetPosition.Y + terrainSize.Y - (drawPosition.Y + drawScale.Y));
							}

							// This starts a bounding box of the painted tiles with the first tile
							// drawn, and the checks below grow it.
							if (!drawnLeft.HasValue)
							{
								drawnLeft = (int)targetPosition.X;
								drawnRight = (int)targetPosition.X + (int)targetScale.X;
								drawnTop = (int)targetPosition.Y;
								drawnBottom = (int)targetPosition.Y + (int)targetScale.Y;
							}

							if (drawnLeft.Value > (int)targetPosition.X)
							{
								drawnLeft = (int)targetPosition.X;
							}
							if (drawnRight < (int)targetPosition.X + (int)targetScale.X)
							{
								drawnRight = (int)targetPosition.X + (int)targetScale.X;
							}
							if (drawnTop > (int)targetPosition.Y)
							{
								drawnTop = (int)targetPosition.Y;
							}
							if (drawnBottom < (int)targetPosition.Y + (int)targetScale.Y)
							{
								drawnBottom = (int)targetPosition.Y + (int)targetScale.Y;
							}

							Graphics.DrawFillRect(
								(int)targetPosition.X,
								(int)targetPosition.Y,
								(int)targetScale.X,
								(int)targetScale.Y,
								color.R, color.G, color.B, color.A);
						}
					}
				}
				// The widget areas outside the painted tiles' box are filled with the invisible
				// colour: full-height strips to the left and right, then top and bottom strips
				// between them. Each strip is skipped when it has no area.
				if (drawnLeft.HasValue)
				{
					var width = drawnLeft.Value - (int)drawPosition.X;
					var height = (int)drawScale.Y;
					if (width > 0 && height > 0)
					{
						Graphics.DrawFillRect((int)drawPosition.X, (int)drawPosition.Y,
							width, height, mapInvisibleColor.R, mapInvisibleColor.G, mapInvisibleColor.B, mapInvisibleColor.A);
					}
					width = (int)drawPosition.X + (int)drawScale.X - drawnRight.Value;
					if (width > 0 && height > 0)
					{
						Graphics.DrawFillRect(drawnRight.Value, (int)drawPosition.Y, width, height,
							mapInvisibleColor.R, mapInvisibleColor.G, mapInvisibleColor.B, mapInvisibleColor.A);
					}
					width = drawnRight.Value - drawnLeft.Value;
					height = drawnTop.Value - (int)drawPosition.Y;
					if (width > 0 && height > 0)
					{
						Graphics.DrawFillRect(drawnLeft.Value, (int)drawPosition.Y, width, height,
							mapInvisibleColor.R, mapInvisibleColor.G, mapInvisibleColor.B, mapInvisibleColor.A);
					}
					height = (int)drawPosition.Y + (int)drawScale.Y - drawnBottom.Value;
					if (width > 0 && height > 0)
					{
						Graphics.DrawFillRect(drawnLeft.Value, drawnBottom.Value, width, height,
							mapInvisibleColor.R, mapInvisibleColor.G, mapInvisibleColor.B, mapInvisibleColor.A);
					}
				}
			}

			if (!isPreview && gameMain.mapScene != null)
			{
				// Events are sorted by row-major tile index (tx + Width × ty) and then by height,
				// so events further down the map and higher up are drawn later, on top.
				var items = gameMain.mapScene.mapCharList
					.Where(x => {
						return x.IsEvent;
					})
					.OrderBy(x =>
					{
						int tx = (int)x.pos.X;
						int ty = (int)x.pos.Z;
						return tx + currentMap.Width * ty;
					})
					.ThenBy(x => x.pos.Y);
				// This clips the event icons to the widget rectangle; it must be popped after the
				// loop.
				Graphics.getSpriteBatch().pushClip(SharpZalvabexMath.Matrix4.identity(), (int)drawPosition.X, (int)drawPosition.Y, (int)drawScale.X, (int)drawScale.Y, false);
				foreach (var mapCharacter in items)
				{
					Event.Sheet sheet = mapCharacter.getCurrentSheet();
					if (sheet != null)
					{
						Tuple<Texture, Icon.Ref> eventImageAndRect = GetEventImage(sheet.mapIconImageID);
						if (eventImageAndRect != null && eventImageAndRect.Item1 != null)
						{
							int x = (int)mapCharacter.pos.X;
							int y = (int)mapCharacter.pos.Z;
							// Under auto-mapping, an event shows only if its tile has been
							// revealed or the party has already hit that event.
							if (isPreview || !useAutoMapping ||
								gameMain.data.party.IsMapChipVisible(currentMap, x, y) ||
								gameMain.data.party.HittedEvent(currentMap, mapCharacter.guId))
							{
								int dx = x - heroX;
								int dy = y - heroY;


								//drawChipImageの倍率表現が小数に対応しきれていない為、直接計算する式に差し替え
								Vector2 resizedTargetSize = new Vector2(Graphics.GetDivWidth(eventImageAndRect.Item1), Graphics.GetDivHeight(eventImageAndRect.Item1));
								Vector2 baseTileSize = terrainSize;
								// Icons larger than a tile are centred on it. For example, a
								// 24-pixel icon on 16-pixel tiles moves 4 pixels left and up.
								Vector2 scaleDiff = resizedTargetSize - baseTileSize;
								var targetPosition = cornerPosition - globalOffset +
									new Vector2(dx * terrainSize.X, dy * terrainSize.X) +
									new Vector2(terrainSize.X * 0.5f, terrainSize.Y) -
									scaleDiff * 0.5f;

								Graphics.DrawChipImageSpecifiedSize(eventImageAndRect.Item1,
									(int)targetPosition.X, (int)targetPosition.Y,
									(int)eventImageAndRect.Item2.x, (int)eventImageAndRect.Item2.y,
									(int)resizedTargetSize.X, (int)resizedTargetSize.Y,
									Color.White.R, Color.White.G, Color.White.B, Color.White.A);
							}
						}
					}
				}
				Graphics.getSpriteBatch().popClip();
			}

			if (playerIconTexture != null)
			{
				var drawSize = new Vector2(Graphics.GetDivWidth(playerIconTexture), Graphics.GetDivHeight(playerIconTexture));

				//小数倍率も含めてTileに対してサイズ間違いするので、直接計算に
				var scaleReference = drawSize;
				// This scales the icon so that its longer side equals one tile. For example, a
				// 32×16 icon with 16-pixel tiles gives a rate of 0.5 and a size of 16×8.
				float maxLen = Math.Max(scaleReference.X, scaleReference.Y);
				float maxRate = terrainSize.X / maxLen;
				scaleReference = (drawSize * maxRate);

				// The icon is centred horizontally on the widget centre; vertically it starts at
				// the centre.
				Vector2 playerTileCenter = drawPosition + drawScale * 0.5f + new Vector2(scaleReference.X * -0.5f, 0);

				float rotation = 0.0f;
				if (gameMain.catalog.getGameSettings(true).rotateMiniMapPlayerIcon
					&& currentHero != null)
				{
					// When the setting is on, the icon turns with the hero's Y rotation, negated.
					rotation = -currentHero.getRotation().Y;
				}

				Graphics.DrawChipImageSpecifiedSize(playerIconTexture,
					(int)playerTileCenter.X, (int)playerTileCenter.Y,
					(int)playerIcon.x, (int)playerIcon.y,
					(int)scaleReference.X, (int)scaleReference.Y,
					rotation,
					Color.White.R, Color.White.G, Color.White.B, Color.White.A);
			}

			return false;
		}


		protected override void ResetLayoutProperties()
		{
			Size = MenuItem.size;
		}

		/// <summary>
		/// Returns null when the ID is -1, past the end of the list, or when the entry is null or
		/// has an empty guid. Otherwise, it loads and caches the texture the first time a guid is
		/// seen, and pairs it with the icon reference, whose x and y give the chip coordinates.
		/// </summary>
		Tuple<Texture, Icon.Ref> GetEventImage(int eventImageID)
		{
			if (eventImageID == -1) {
				return null;
			}
			if (eventIcons == null) {
				return null;
			}
			if (eventImageID >= eventIcons.Count) {
				return null;
			}
			if (eventIcons[eventImageID] == null) {
				return null;
			}
			Guid guid = eventIcons[eventImageID].guId;
			if (guid == Guid.Empty) {
				return null;
			}
			if (!eventImages.ContainsKey(guid))
			{
				Texture texture = catalog.getItemFromGuid(guid) as Texture;
				if (texture != null)
				{
					Graphics.LoadImage(texture);
				}
				eventImages.Add(guid, texture);
			}
			return new Tuple<Texture, Icon.Ref>(eventImages[guid], eventIcons[eventImageID]);
		}

		/// <summary>
		/// Resets the terrain cache shared by all instances, so the next draw looks up terrain
		/// again even on the same map.
		/// </summary>
		internal static void ClearCache()
		{
			sCachedMapGuid = Guid.Empty;
			sTerrainCache.Clear();
		}
	}
}
