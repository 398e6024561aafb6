/*
 * Produces the display text for shop-related content slots, switching on the content's type. In
 * preview mode each case reads the catalog's filtered NItem list, clamping the slot index into
 * range or falling back to a fixed placeholder string when the list is empty. Otherwise it reads
 * the shop item entry at that index from the game content's ShopItemProperties. The image and
 * extended description cases deliver their output through side effects (a thumbnail on result, a
 * message entry) rather than the returned string.
 */
using System;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using static Mellero.Engine.AbstractRenderObject;
using static Mellero.Common.Rom.GameContentParser;

namespace Mellero.Engine.GameContentGetter
{
	/// <summary>
	/// Content getter for shop screens; all state it reads (content, index, gameContent, catalog,
	/// result, owner) is declared outside this class.
	/// </summary>
	class ShopContentGetter : AbstractContentGetter
	{
		/// <summary>
		/// Passes every argument unchanged to the base constructor; this class adds no state of its
		/// own.
		/// </summary>
		internal ShopContentGetter( GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail ) :
			base( gameMain, catalog, dictionaryProperty, isPreview, isThumbnail )
		{
		}

		/// <summary>
		/// The ref flags are never written in this override, so callers keep whatever values they
		/// passed in.
		/// </summary>
		protected override string GetContent( ref bool needChangeSize, ref bool forceEmptyText, ref StatusUpDown refStatusUpDown )
		{
			List<GameContent.ShopItemProperty> shopItemProperties = gameContent?.ShopItemProperties;

			switch (content.type)
			{
				default:												// None
					return "";

				case ContentType.ShopItemName:							// アイテム名
					{
						if (isPreview)
						{
							var items = catalog.getFilteredItemList( typeof( NItem ), true );
							if (items.Count > 0)
							{
								// Clamps the slot index into the list, e.g. index 5 with 3 items
								// gives Min(5,2)=2, and index -1 gives Max(0,-1)=0.
								int tIndex = Math.Min( index, items.Count - 1 );
								tIndex = Math.Max( 0, tIndex );

								return items[tIndex].name;
							}
							else
							{
								return "ShopItemName";
							}
						}
						else
						{
							// An index that fails this check breaks out and yields the empty
							// string at the end.
							if (shopItemProperties.IsValidIndex( index ))
							{
								return shopItemProperties[index].Item.name;
							}
						}
					}
					break;

				case ContentType.ShopItemImage:							// アイテムサムネイル
					{
						if (isPreview)
						{
							var items = catalog.getFilteredItemList( typeof( NItem ), true );
							// Unlike the other cases, this writes the clamped value back into
							// index itself; with an empty list Min gives -1, Max lifts it to 0,
							// and the Count check below then picks the placeholder.
							index = Math.Min( index, items.Count - 1 );
							index = Math.Max( 0, index );

							if (items.Count > index)
							{
								// The thumbnail is set on result, and the case then breaks, so the
								// returned text is empty.
								this.owner.SetItemIconThumbnail( result, items[index] as NItem );
							}
							else
							{
								return "ShopItemImage";
							}
						}
						else
						{
							if (shopItemProperties.IsValidIndex( index ))
							{
								NItem item = shopItemProperties[index].Item;
								this.owner.SetItemIconThumbnail( result, item );
							}

							// When result reports no included content, its DrawText is blanked so
							// no leftover text shows in place of an icon.
							if (!result.IsContentIncluded())
							{
								result.DrawText = "";
							}
						}
					}
					break;

				case ContentType.ShopItemPrice:                         // アイテム価格
					if (isPreview)
					{
						// Preview shows the slot index as the price, so each row displays a
						// different number.
						return index.ToString();
					}
					else
					{
						if (shopItemProperties.IsValidIndex( index ))
						{
							var itemPrice = shopItemProperties[index].Price;
							return itemPrice.ToString();
						}
					}
					break;

				case ContentType.ShopQuantity:							// 売却数
					if (isPreview)
					{
						return "1";
					}
					else
					{
						// Both branches return, so this case needs no break; it yields null rather
						// than text when gameContent is null.
						return gameContent?.ShopQuantity.ToString();
					}

				case ContentType.ShopItemDescription:                   // アイテム説明
					{
						if (isPreview)
						{
							var items = catalog.getFilteredItemList( typeof( NItem ), true );
							if (items.Count > 0)
							{
								int tIndex = Math.Min( index, items.Count - 1 );
								tIndex = Math.Max( 0, tIndex );

								return ((NItem)items[tIndex]).description;
							}
							else
							{
								return "ShopItemDes";
							}
						}
						else
						{
							if (shopItemProperties.IsValidIndex( index ))
							{
								return shopItemProperties[index].Item.description;
							}
						}
					}
					break;

				case ContentType.ShopItemDescriptionX:                  // アイテム説明X
					{
						// Attribute 0 of the content chooses which flavor text GetFlavorText
						// returns.
						int opt = content.GetAttrValue( 0 );

						if (isPreview)
						{
							{
								var list = catalog.getFilteredItemList( typeof( NItem ), true );
								string itemFlavorText = null;

								if (list.Count > 0)
                                {
									int tIndex = Util.Clamp( index, 0, list.Count - 1 );

									itemFlavorText = (list[tIndex] as NItem)?.GetFlavorText( opt );
								}

								// The placeholder covers three cases: an empty list, an entry that
								// is not an NItem, or a null flavor text.
								return itemFlavorText ?? "ShopItemDescX";
							}
						}
						else
						{
							if (shopItemProperties.IsValidIndex( index ) && shopItemProperties[index].Item != null)
							{
								string flavorText = shopItemProperties[index].Item.GetFlavorText( opt );

								if (flavorText != null)
								{
									// In live mode the text is not returned but handed to
									// CreateMessageEntry, and the method then returns the empty
									// string.
									CreateMessageEntry( flavorText );
								}
							}
						}
					}
					break;

				case ContentType.ShopItemStatus:						// アイテムステータス
					{
						if (isPreview)
						{
							var items = catalog.getFilteredItemList( typeof( NItem ), true );
							if (items.Count > 0)
							{
								int tIndex = Math.Max( 0, Math.Min( index, items.Count - 1 ) );

								return GetItemStatus( catalog, items[tIndex] as NItem );
							}
							else
							{
								return "ShopItemEquipmentStatus";
							}
						}
						else
						{
							if (shopItemProperties.IsValidIndex( index ))
							{
								NItem item = shopItemProperties[index].Item;

								return GetItemStatus( catalog, item );

							}
						}
					}
					break;

				case ContentType.ShopItemCategory:						// アイテムカテゴリー
					{
						if (isPreview)
						{
							var items = catalog.getFilteredItemList( typeof( NItem ), true );
							if (items.Count > 0)
							{
								int tIndex = Math.Min( index, items.Count - 1 );
								tIndex = Math.Max( 0, tIndex );

								NItem item = items[tIndex] as NItem;

								// If the item has no category name, expendable items of either
								// kind fall back to the glossary's expendable label; other items
								// return the empty or null name as is.
								string itemCategoryName = item.GetCategoryName( catalog.getGameSettings( true ).glossary );

								if (string.IsNullOrEmpty( itemCategoryName ))
								{
									if (item.IsExpandable)
									{
										itemCategoryName = gameMain.catalog.getGameSettings( true ).glossary.expendableItem;
									}
									else if (item.IsExpandableWithSkill)
									{
										itemCategoryName = gameMain.catalog.getGameSettings( true ).glossary.expendableItem;
									}
								}

								return itemCategoryName;
							}
							else
							{
								return "ShopItemCategory";
							}
						}
						else
						{
							if (shopItemProperties.IsValidIndex( index ))
							{
								NItem item = shopItemProperties[index].Item;

								string itemCategoryName = item.GetCategoryName( catalog.getGameSettings( true ).glossary );

								if (string.IsNullOrEmpty( itemCategoryName ))
								{
									if (item.IsExpandable)
									{
										itemCategoryName = gameMain.catalog.getGameSettings( true ).glossary.expendableItem;
									}
									else if (item.IsExpandableWithSkill)
									{
										itemCategoryName = gameMain.catalog.getGameSettings( true ).glossary.expendableItem;
									}
								}

								return itemCategoryName;
							}
						}
					}
					break;

				case ContentType.ShopItemPossessionNum:					// 所持数
					{
						if (isPreview)
						{
							var items = catalog.getFilteredItemList( typeof( NItem ), true );
							if (items.Count > 0)
							{
								int tIndex = Math.Min( index, items.Count - 1 );
								tIndex = Math.Max( 0, tIndex );

								// Preview uses the clamped index as a dummy owned count.
								return tIndex.ToString();
							}
							else
							{
								return "ShopItemNum";
							}
						}
						else
						{
							if (shopItemProperties.IsValidIndex( index ))
							{
								NItem item = shopItemProperties[index].Item;

								// The owned count comes from the party's item tally for this
								// item's guId.
								int num = gameMain.data.party.GetItemNum( item.guId, false, true );
								return num.ToString();
							}
						}
					}
					break;

				case ContentType.ShopItemMaxPossessionNum:				// 最大所持数
					{
						if (isPreview)
						{
							var items = catalog.getFilteredItemList( typeof( NItem ), true );
							if (items.Count > 0)
							{
								// Same clamping as the other preview cases, e.g. index 7 with 4
								// items gives 3.
								int tIndex = Clamp( index, 0, items.Count - 1 );

								return tIndex.ToString();
							}
							else
							{
								return "ShopItemMaxNum";
							}
						}
						else
						{
							if (shopItemProperties.IsValidIndex( index ))
							{
								return shopItemProperties[index].Item.maxNum.ToString();
							}
						}
						break;
					}
				case ContentType.ShopItemSellingPrice:					// アイテム売却価格
					if (isPreview)
					{
						return index.ToString();
					}
					else
					{
						if (shopItemProperties.IsValidIndex( index ))
						{
							// Selling price is half the listed price, e.g. a price of 100 shows
							// 50.
							var itemPrice = shopItemProperties[index].Price / 2;
							return itemPrice.ToString();
						}
					}
					break;

				case ContentType.ShopItemStockCount:                    // 在庫数
					if (isPreview)
					{
						return index.ToString();
					}
					else
					{
						// A negative stock value leaves the field blank rather than showing the
						// number.
						if (shopItemProperties.IsValidIndex( index ) && shopItemProperties[index].Stock >= 0)
						{
							return shopItemProperties[index].Stock.ToString();
						}
					}
					break;
			}
			// Every case that breaks instead of returning, including invalid indexes, ends here
			// with an empty string.
			return "";
		}
	}
}
