/*
 * Holds the static lookup data of DataConverter: single GUID constants, GUID sets built from them,
 * GUID-to-name tables for sounds and particles, and collections that start empty or null. Every
 * field is static, so all DataConverter instances share them. Static field initializers in one
 * file run in textual order, so each set or table that reads another field is declared after the
 * fields it reads: the flatten set, the pinned-height set and the particle table. The name tables
 * are filled by collection initializers, so a repeated key would throw while the type initializes
 * and leave DataConverter unusable. The one method, createMapDictionary, walks a catalog's maps
 * once, grouping them by map number and reporting the highest number seen.
 */
using System;
using System.Collections.Generic;
using Mellero.Common.Rom;

namespace Mellero.Engine {
	public partial class DataConverter {
		/// <summary>
		/// A single fixed GUID held as a static readonly value and parsed once when the type
		/// initializes. Guid comparisons are by value, so any Guid with the same 128 bits matches
		/// it.
		/// </summary>
		private static readonly System.Guid GRANBOOM_GAME_SETTINGS_GUID
			= new System.Guid("fcd30960-d1d8-41a6-b7f9-9f7aec391342");

		/// <summary>
		/// Four GUIDs in a fixed order. The readonly modifier fixes only the array reference, so
		/// its elements could still be overwritten in place. Any use by position relies on this
		/// order and on the valid indices 0 to 3.
		/// </summary>
		private static readonly System.Guid[] sGranboomFloorSwitchGraphicGuids = new System.Guid[]
		{
			new System.Guid("287fd8bd-eca0-463f-b90b-87fd4685d2cf"),
			new System.Guid("4cba0825-af02-4266-9a5c-fa7fc54dca97"),
			new System.Guid("708db15f-452a-4373-b998-905658881d85"),
			new System.Guid("418e6a32-f119-4d14-94ff-ba1037832dd8"),
		};

		/// <summary>
		/// First of the three GUIDs gathered into SGB_BATTLE_MAP_FLATTEN_TARGETS below. It must
		/// stay declared above that set, because a static readonly Guid read before its own
		/// initializer runs is still Guid.Empty.
		/// </summary>
		private static readonly System.Guid SGB_BATTLE_MAP_RUINS
			= new System.Guid("e312dec3-04fb-491b-af89-e1570dab6460");
		/// <summary>
		/// Second member of the flatten set, under the same declare-before-use rule as the field
		/// above.
		/// </summary>
		private static readonly System.Guid SGB_BATTLE_MAP_RUINS_BOSSROOM
			= new System.Guid("6d2e2dd5-099e-4743-9098-350acfcdc541");
		/// <summary>
		/// Third member of the flatten set. Together with the two above, it is also copied into
		/// SGB_BATTLE_MAP_PIN_ORIGINAL_HEIGHT_TARGETS.
		/// </summary>
		private static readonly System.Guid SGB_BATTLE_MAP_LABYRINTH
			= new System.Guid("583e5d5c-2f45-4561-a85a-57ab8b90164f");
		/// <summary>
		/// Set of the three GUIDs above, giving constant-time Contains checks. Adding a GUID that
		/// is already present is silently ignored, so repeating one here would not raise the count.
		/// The pinned-height set copies this set's contents rather than referencing it, so this set
		/// must be initialized first.
		/// </summary>
		private static readonly System.Collections.Generic.HashSet<System.Guid> SGB_BATTLE_MAP_FLATTEN_TARGETS
			= new System.Collections.Generic.HashSet<System.Guid>
			{
				SGB_BATTLE_MAP_RUINS,
				SGB_BATTLE_MAP_RUINS_BOSSROOM,
				SGB_BATTLE_MAP_LABYRINTH,
			};

		/// <summary>
		/// Belongs to the pinned-height set but not to the flatten set, which makes it the only
		/// member that differs between the two.
		/// </summary>
		private static readonly System.Guid SGB_BATTLE_MAP_FORTRESS
			= new System.Guid("8be48803-c7f9-45d1-847e-e8dc3a5ccd81");
		/// <summary>
		/// This GUID and the next one are members of neither set above.
		/// </summary>
		private static readonly System.Guid SGB_STONE_BRIDGE_W4
			= new System.Guid("e0eeeca8-a2e2-4b52-849c-54374464b0f7");
		/// <summary>
		/// Companion value to the W4 GUID above, and likewise outside both sets.
		/// </summary>
		private static readonly System.Guid SGB_STONE_BRIDGE_W6
			= new System.Guid("88045931-ee9c-4448-9d10-cb6e0cc5aa1f");
		/// <summary>
		/// Built by the HashSet copy constructor from the flatten set, then given
		/// SGB_BATTLE_MAP_FORTRESS by the collection initializer, so it holds four GUIDs: every
		/// flatten target plus the fortress. The elements are copied at initialization, so a later
		/// change to the flatten set would not show up here. A new flatten target that also needs
		/// this set must therefore be listed in both.
		/// </summary>
		private static readonly System.Collections.Generic.HashSet<System.Guid> SGB_BATTLE_MAP_PIN_ORIGINAL_HEIGHT_TARGETS
			= new System.Collections.Generic.HashSet<System.Guid>(SGB_BATTLE_MAP_FLATTEN_TARGETS)
			{
				SGB_BATTLE_MAP_FORTRESS,
			};

		/// <summary>
		/// Starts empty. The readonly modifier fixes only the reference, so the set's contents can
		/// change at run time. Because the set is static, those contents are shared by every
		/// DataConverter and carry over from one use to the next unless cleared.
		/// </summary>
		private static readonly System.Collections.Generic.HashSet<System.Guid> sSgbBattleMapGuids
			= new System.Collections.Generic.HashSet<System.Guid>();
		/// <summary>
		/// Two-level table, keyed first by GUID and then by an (x, y) value tuple, leading to an
		/// int. Value tuples compare by field values, so a lookup with a freshly built (3, 5) finds
		/// an entry stored under (3, 5). Like the set above, it starts empty and its contents are
		/// shared across instances.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.Dictionary<(int x, int y), int>> sSgbBattleMapOriginalHeight
			= new System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.Dictionary<(int x, int y), int>>();

		/// <summary>
		/// A lone GUID constant, parsed once at type initialization and compared by value.
		/// </summary>
		private static readonly System.Guid SGB_MAP_TRANSPARENCY_GUARD_EVENT_GUID
			= new System.Guid("5c9b0d3a-1e42-4f6b-9a7c-8d2e5f0a1b3c");

		/// <summary>
		/// Unlike the other tables, this field is not readonly and is initialized to null, so the
		/// whole dictionary can be assigned later. Any read before that assignment sees null, so
		/// reads have to test for null rather than for an empty dictionary.
		/// </summary>
		private static System.Collections.Generic.Dictionary<System.Guid, Mellero.Common.Resource.MapObject> sSgbSystemCollision = null;

		/// <summary>
		/// GUID-to-int table that starts empty. Because it is static, its entries are shared by
		/// every instance and persist between uses of the class.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<System.Guid, int> sSgbHeightConvFactor
			= new System.Collections.Generic.Dictionary<System.Guid, int>();

		/// <summary>
		/// Maps sound GUIDs to asset names whose prefixes sort them into BGM, ME, BGS and SE
		/// groups. The collection initializer calls Add for each pair, so listing a GUID twice
		/// would throw ArgumentException during static initialization. That surfaces as
		/// TypeInitializationException on the first use of DataConverter; names may repeat, but
		/// keys may not. The indexer throws KeyNotFoundException for an absent GUID, so a GUID that
		/// may be missing needs TryGetValue or ContainsKey.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<System.Guid, string> sSgb1SoundGuidToSP1Name = new System.Collections.Generic.Dictionary<System.Guid, string>()
		{
			{ new System.Guid("e5225d85-6c63-4364-9274-8d26454e36ee"), "BGM_Battle_08" },
			{ new System.Guid("68b298af-d302-4794-ae01-5f2546969135"), "BGM_Battle_09" },
			{ new System.Guid("39ea4db9-0aaf-4358-9cee-4c8a696159df"), "BGM_Bossbattle_01" },
			{ new System.Guid("5f5a9e8d-0394-4337-a214-aec69c932989"), "BGM_City_Today_03" },
			{ new System.Guid("810cc83f-e0bc-4f26-99bd-4c69c19d00cd"), "BGM_Forest_Deep_01" },
			{ new System.Guid("f83225eb-b4f3-4325-bbd9-30cc4584234d"), "BGM_Downtown_01" },
			{ new System.Guid("baa528dd-2f7a-43c3-ac34-1c67be3ab461"), "BGM_Dungeon_Fire_04" },
			{ new System.Guid("35a67459-2898-43a9-a907-da04b38fb7ee"), "BGM_Dungeon_Water_Ice_01" },
			{ new System.Guid("52e11667-ce43-401e-82c2-c1d822d3aa33"), "BGM_Final_Boss_01" },
			{ new System.Guid("b922ac6a-d309-4338-bb9c-c6fe36dea763"), "BGM_Military_Fortress_01" },
			{ new System.Guid("4125dacf-e042-45d9-8877-e157a04e3004"), "BGM_Saint_Church_04" },
			{ new System.Guid("b0f98bbd-83bd-4070-bb66-cb3f631df3ba"), "BGM_Sky_01" },
			{ new System.Guid("14f40f26-373f-429a-8565-3c1d17ee365d"), "BGM_Slum_01" },
			{ new System.Guid("d4cf24d5-9743-4427-9854-86ea780bc2aa"), "BGM_Space_Opera_01" },
			{ new System.Guid("ee92df94-3ab0-4250-b94d-a51dcf3845d7"), "BGM_Countryside_06" },
			{ new System.Guid("6d19cd36-0800-4c3b-8574-3d96d994d775"), "BGM_City_Twilight_01" },
			{ new System.Guid("6bc391cf-37aa-4610-b62b-663238eed792"), "ME_Fanfare_03" },
			{ new System.Guid("e155f250-9111-495b-9555-afad596086ee"), "ME_Fanfare_04" },
			{ new System.Guid("3e7cb9b9-9168-440c-9193-57c8994509ef"), "ME_Gameover_03" },
			{ new System.Guid("cfd7f49b-053f-42d0-b2a7-45fe690a9be0"), "ME_Item_Get_03" },
			{ new System.Guid("875b2564-b86b-425b-a81e-96e284a63900"), "ME_Lodging_03" },
			{ new System.Guid("c9e433ab-a76f-470b-99bc-d628de66b7d1"), "ME_Mysterious_02" },
			{ new System.Guid("010b0a67-2cde-4ea5-9ef3-d84f56035a71"), "BGS_Bell_01" },
			{ new System.Guid("941c3d13-2dff-4ce7-9785-4453db448f22"), "BGS_Bonfire_01" },
			{ new System.Guid("454108a5-a102-454f-a1dc-3cd9c22f416b"), "BGS_Cave_01" },
			{ new System.Guid("3c829b68-c688-4224-9352-5bcfb5043c67"), "BGS_Cave_02" },
			{ new System.Guid("1c6f13d0-1450-4516-9435-196d1054108a"), "BGS_Cave_03" },
			{ new System.Guid("7082c81b-c0bb-4752-8f5b-bd4b523bd733"), "BGS_Cave_04" },
			{ new System.Guid("18197895-b22e-4f11-b006-c422a4720147"), "BGS_Clock_01" },
			{ new System.Guid("0484e3da-0f25-495b-b684-e2fa456bfe33"), "BGS_Clock_02" },
			{ new System.Guid("a582db45-fe61-41d0-8cd5-654e18c5f1fa"), "BGS_Clock_03" },
			{ new System.Guid("6d78ec57-3ff2-4e36-ab8f-a0a57822ae61"), "BGS_Darkness_01" },
			{ new System.Guid("8435fbe5-1703-4fe1-953b-e6e44a9dde01"), "BGS_Dimension_01" },
			{ new System.Guid("5a9c5544-7d09-47a9-8d12-93613576d1c2"), "BGS_Hellfire_01" },
			{ new System.Guid("5bc9567a-b4d4-4ccb-a002-0d2434fbdb17"), "BGS_Nightforest_01" },
			{ new System.Guid("dfc0baf3-8ff5-4d3c-870f-c0de968fd47e"), "BGS_Ocean_01" },
			{ new System.Guid("eda0b517-846e-4317-b042-f7644b8a4c14"), "BGS_Ocean_02" },
			{ new System.Guid("b4d80957-b05d-44f1-a0d7-ac1cbfb1a962"), "BGS_Rain_01" },
			{ new System.Guid("28c57a6a-0475-4e0c-a47c-e3d2f00a7c6e"), "BGS_Rain_02" },
			{ new System.Guid("1f3707f4-f1dd-46f7-908d-6c16f6c48cc1"), "BGS_Rain_03" },
			{ new System.Guid("33761f3a-6ef8-44ab-9228-38f5ee28d289"), "BGS_River_01" },
			{ new System.Guid("7f70dec6-b8f5-41d8-897c-3dfc345e0119"), "BGS_Steamengine_02" },
			{ new System.Guid("d0b7bd34-fa68-4a0a-be57-03134fe0416c"), "BGS_Thunder_01" },
			{ new System.Guid("c40b5099-22c6-4597-811e-e733dda0dc8c"), "BGS_Village_01" },
			{ new System.Guid("55602ea4-2478-48d5-80d0-f70da28ce1a9"), "BGS_Waterfall_01" },
			{ new System.Guid("c74108aa-6765-44ed-886c-82b91fdaa57e"), "BGS_Wind_02" },
			{ new System.Guid("9a3e8861-5503-4fbe-9bf0-ac45bcf6b704"), "BGS_Wind_03" },
			{ new System.Guid("975e0d38-679c-4616-916d-97d87e971ae9"), "BGS_Zombie_01" },
			{ new System.Guid("6982d9e3-6143-4fad-ae1d-4f62e663b6de"), "SE_magic_Absorb_02" },
			{ new System.Guid("e9ffacde-66ca-47fc-bd71-7352765fdffe"), "SE_Alarmclock_01" },
			{ new System.Guid("4e51a621-bed9-4b31-a160-ebfa2d92b02e"), "SE_Alert_01" },
			{ new System.Guid("c639534f-aba6-4d80-964e-cef8851274c6"), "SE_Applause_02" },
			{ new System.Guid("f77b0ce4-c30b-414b-ab23-3068b49fae95"), "SE_Beast_01" },
			{ new System.Guid("413acbde-4eab-4713-84e3-912d082be892"), "SE_Beast_02" },
			{ new System.Guid("3288de56-9fd2-4a06-ba21-61435e390469"), "SE_Beast_03" },
			{ new System.Guid("b9221cd9-79ab-4b0c-8961-48244ae592e6"), "SE_Bell_01" },
			{ new System.Guid("0a6470ee-13e0-4e08-a641-57bb1d1a1d9b"), "SE_Bell_02" },
			{ new System.Guid("fbc7256c-9093-47b7-a887-9c75cfb227df"), "SE_Blacksmith_01" },
			{ new System.Guid("0ba1b93c-b160-4480-96c4-464cf0c18df7"), "SE_magic_Bolt_04" },
			{ new System.Guid("eb0623c4-9458-4d55-ab71-ae09060c8fd7"), "SE_magic_Bolt_05" },
			{ new System.Guid("44fcc355-5dee-49af-a86d-1c1ad79813f4"), "SE_magic_Bolt_06" },
			{ new System.Guid("a4cbffb7-8cd6-4404-9e99-8be1c8cdcc91"), "SE_magic_Bolt_All_02" },
			{ new System.Guid("dc8eec3b-c736-473c-9cc6-23e85680c89f"), "SE_magic_Bolt_Hit_01" },
			{ new System.Guid("7c2054a0-b55c-4c1b-a403-fe1ee538dd60"), "SE_magic_Bolt_Slash_01" },
			{ new System.Guid("a027af89-9927-44c8-a28e-91407adb8cc8"), "SE_Book_01" },
			{ new System.Guid("baaa94df-c970-4914-9e21-aca8c603b445"), "SE_magic_Breath_01" },
			{ new System.Guid("85565232-c3f0-462f-9933-0777e7fcc224"), "SE_Burn_01" },
			{ new System.Guid("0e33b99c-dfff-4fe2-9d34-b7369dd5561e"), "SE_Cancel_03" },
			{ new System.Guid("a5eebc99-ec79-43d8-b6d5-f3130c3fe7e1"), "SE_Cancel_04" },
			{ new System.Guid("d5db73c5-5ed4-49c0-89dc-8b322196f234"), "SE_Cancel_05" },
			{ new System.Guid("b223e63b-36f1-4a67-9d6d-1189f1fe34f5"), "SE_Cancel_06" },
			{ new System.Guid("84ebd624-4216-4181-aef4-9d13e174c79a"), "SE_Cat_01" },
			{ new System.Guid("bc72e8b0-26b6-4dba-8f51-02ac487bd347"), "SE_Chest_02" },
			{ new System.Guid("ee81f920-3a8d-4f4b-8c21-4886d03beb28"), "SE_Chicken_01" },
			{ new System.Guid("a54aaf0b-e197-4411-af6c-082b82eb70ca"), "SE_hit_Claws_02" },
			{ new System.Guid("41c48271-a4dc-4b77-af6b-b903d53d5cc1"), "SE_Coin_01" },
			{ new System.Guid("5111864a-4b32-49c0-bc68-d7f27de4e95c"), "SE_magic_Confuse_02" },
			{ new System.Guid("b4fbd680-46a1-4488-bee1-0ae4f76bf722"), "SE_magic_Continuous_Hit_01" },
			{ new System.Guid("a12702e0-971a-44e8-b6ed-064e8fc364d7"), "SE_magic_Continuous_Slash_01" },
			{ new System.Guid("3fb6c236-4556-4295-87da-6ef614f16d19"), "SE_hit_Crossbow_01" },
			{ new System.Guid("4143e608-86d9-4278-85f8-602e8a110bab"), "SE_Cursor_03" },
			{ new System.Guid("a02c410d-0207-4cf8-ba40-e4be09f9288d"), "SE_Cursor_04" },
			{ new System.Guid("b61f76fc-78bb-4405-a454-3e0c6ffdb7bf"), "SE_Cursor_05" },
			{ new System.Guid("b53c4955-9970-4656-9a3d-d4a68419d7e1"), "SE_magic_Dark_02" },
			{ new System.Guid("5007f14f-c6b1-44df-9b83-25a505632d36"), "SE_magic_Dark_All_02" },
			{ new System.Guid("d59c5b90-7f63-437f-b2ca-3aecc950bdb7"), "SE_magic_Death_02" },
			{ new System.Guid("e758c796-cee2-4bb1-9cb5-5ec41478d30d"), "SE_Decide_03" },
			{ new System.Guid("18c5f2e6-7894-4eae-9ce2-1ba0e657a325"), "SE_Decide_04" },
			{ new System.Guid("96d38cfc-48ff-4026-87bc-16ff75271ee8"), "SE_Decide_05" },
			{ new System.Guid("d57deff0-e53b-4bb5-b6fd-195dbc82f0f9"), "SE_magic_Defense_02" },
			{ new System.Guid("2e107825-1fa6-4d75-9358-fb75087a3744"), "SE_Delete_Letter_03" },
			{ new System.Guid("690d73ef-0aae-4755-bb53-1f95e46a22b7"), "SE_Devil_01" },
			{ new System.Guid("39166f4a-2068-4bfa-9ad5-a29ed7a4a144"), "SE_Devil_02" },
			{ new System.Guid("ad84f981-cffd-47b2-ba9f-2bc414f99323"), "SE_Dog_01" },
			{ new System.Guid("a02ca77d-beac-4eaa-a5fc-5385c352d6e9"), "SE_Dog_02" },
			{ new System.Guid("4cebff7f-294f-43cd-982e-4b4954839755"), "SE_Door_08" },
			{ new System.Guid("9632439f-c63e-4937-b0d5-0e7ed16f6529"), "SE_Door_09" },
			{ new System.Guid("9fe73941-4017-4ef0-8579-91c3438af3e5"), "SE_Door_06" },
			{ new System.Guid("036c517f-6a4a-48e8-8dbf-3490b4b9e540"), "SE_Door_07" },
			{ new System.Guid("27d3c0e8-c78d-46e8-8abf-d9bf09e9200a"), "SE_Drawer_01" },
			{ new System.Guid("37cd4781-c440-4a8a-8f1c-4e7ea0aded60"), "SE_magic_Earth_02" },
			{ new System.Guid("f272cdd3-948e-477c-9074-3fa0c5cfdaa6"), "SE_magic_Earth_All_02" },
			{ new System.Guid("949a6c3b-5e94-4082-853b-a6826f257429"), "SE_magic_Explosion_02" },
			{ new System.Guid("267ec392-5eba-46b7-bdaf-e5b88ab98ae5"), "SE_magic_Explosion_All_02" },
			{ new System.Guid("5776aa76-e413-4520-9082-185c9304c665"), "SE_Falldown_01" },
			{ new System.Guid("f507216e-ba8c-4f14-98e3-a80992a3f974"), "SE_Falldown_02" },
			{ new System.Guid("caeab6d1-5243-4c50-9bad-5a17d15953eb"), "SE_hit_Fangs_02" },
			{ new System.Guid("eba28906-a375-48a3-9c3e-434f76b447b5"), "SE_magic_Fire_05" },
			{ new System.Guid("1a54321c-18d6-4427-bd7e-b22316d095e8"), "SE_magic_Fire_06" },
			{ new System.Guid("0527c59d-3293-46ce-b6d4-ba18c3a63b56"), "SE_magic_Fire_07" },
			{ new System.Guid("4f6c7329-8344-48fb-87de-32aa056e5d7c"), "SE_magic_Fire_All_02" },
			{ new System.Guid("28f044d5-5481-45db-ae5c-cd2f0f949a7b"), "SE_magic_Fire_Hit_01" },
			{ new System.Guid("af0f6205-4fbd-436a-9847-a23252b4f82e"), "SE_magic_Fire_Slash_01" },
			{ new System.Guid("a860a8f7-dd1a-4ed8-bbf3-6737615142b6"), "SE_Glass_01" },
			{ new System.Guid("421cba3a-6307-4b7f-b806-7ae51c1d3916"), "SE_Glass_02" },
			{ new System.Guid("0102bf9b-4cb2-4b77-b50d-94e5e80be797"), "SE_Good_01" },
			{ new System.Guid("e6183b59-f782-4b71-8a72-8f6ced0ba70d"), "SE_Gun_01" },
			{ new System.Guid("783d1093-1c81-4b68-a551-64e018628843"), "SE_hit_Hard_Strike_01" },
			{ new System.Guid("2247d88b-8f0a-4204-bcf7-951835afae74"), "SE_Hatchet_01" },
			{ new System.Guid("10765ebe-6ac9-4f39-8779-3583d3bc2ff8"), "SE_Heartbeat_01" },
			{ new System.Guid("855e936a-f835-445e-9f21-60890c37d8ad"), "SE_Heavydoor_01" },
			{ new System.Guid("f7820887-1abc-468b-b37a-689a1da03cd8"), "SE_Heavydoor_02" },
			{ new System.Guid("7493750b-4934-432b-a357-58340da2972f"), "SE_Heavyrock_01" },
			{ new System.Guid("5ac1fcdf-cc6c-42dc-b683-1c73280154dd"), "SE_Horror_01" },
			{ new System.Guid("c61a64a7-5b07-4771-a110-3d117dd649c2"), "SE_Horror_03" },
			{ new System.Guid("3ae7a501-f84d-4fcf-ae57-2301d9c60873"), "SE_magic_Ice_04" },
			{ new System.Guid("91696221-9620-4e38-84d4-e7c6d031cd8a"), "SE_magic_Ice_05" },
			{ new System.Guid("cdedde55-c9a4-448e-a03a-2912ac385d85"), "SE_magic_Ice_06" },
			{ new System.Guid("ae761605-a556-4ada-b80e-30e1bcf5c3cb"), "SE_magic_Ice_Hit_01" },
			{ new System.Guid("6e031b06-3a2a-4c99-8017-412ee5a65d8d"), "SE_magic_Ice_Slash_01" },
			{ new System.Guid("00bad5c0-fdd8-4b2f-a3d9-dc67666bef38"), "SE_Impact_01" },
			{ new System.Guid("5a011ffd-afe0-4d11-8205-fef5c8cd032d"), "SE_Input_01" },
			{ new System.Guid("697e782b-5ceb-40d3-8803-ce77573c7b3d"), "SE_Item_Use_03" },
			{ new System.Guid("35c7a6de-fd2c-4314-bcb9-e1064c6ce3b8"), "SE_Landslides_01" },
			{ new System.Guid("d7ea47f3-fe68-455f-b0c3-f9d4dc2f0c10"), "SE_magic_Laser_01" },
			{ new System.Guid("f5774414-4283-4b21-a7d4-1e3f5fc052b1"), "SE_magic_Light_01" },
			{ new System.Guid("0fa55d4b-4ec7-4225-a190-2967d659a1b9"), "SE_magic_Light_All_01" },
			{ new System.Guid("22966949-c287-48e9-b6d7-db0df16a74a2"), "SE_hit_Light_Strike_01" },
			{ new System.Guid("ad14322e-0679-430c-b3c0-a6e36c185cf0"), "SE_hit_Medium_Hit_01" },
			{ new System.Guid("52893259-dc36-4ad7-9a04-715252067c60"), "SE_hit_Medium_Slash_01" },
			{ new System.Guid("b636fc37-3cd0-4c8d-a37c-5a1ead999abb"), "SE_magic_Meteo_01" },
			{ new System.Guid("86178d81-0d7a-4ee4-8a1b-1d9bb1cb5c54"), "SE_Move_02" },
			{ new System.Guid("74b4ba25-e3c8-41f8-aa18-17f53f55f4ce"), "SE_Move_03" },
			{ new System.Guid("3747580b-580f-410d-821f-134b998a18a7"), "SE_NG_01" },
			{ new System.Guid("53fd1007-24d0-4e33-a91b-05e21a30b02e"), "SE_magic_Paralyze_02" },
			{ new System.Guid("cb4cebaf-4689-472b-835e-d7ff94d71bad"), "SE_magic_Poison_02" },
			{ new System.Guid("59a70f0e-942e-4618-b3a6-f86ff7406ee8"), "SE_magic_Poison_All_02" },
			{ new System.Guid("cfe12330-bd6e-4e98-88b7-2d9104448bd7"), "SE_hit_Rapid_Slash_01" },
			{ new System.Guid("5f1b2f5a-e7b9-4f01-aa8d-b302df404153"), "SE_magic_Recover_01" },
			{ new System.Guid("b34e2c38-3ae7-47d0-b6d3-baf45b266c8d"), "SE_magic_Recover_02" },
			{ new System.Guid("ebf6a50c-547a-4609-bc68-3e23d3a0c847"), "SE_magic_Recover_03" },
			{ new System.Guid("3848663c-ce3d-4e30-83ad-af8acbe413fa"), "SE_magic_Resurrection_01" },
			{ new System.Guid("6e8ffd1c-d42a-4f66-982d-410d98b8fceb"), "SE_Reverberation_01" },
			{ new System.Guid("aca6b33b-fd98-4ca4-ad96-a831dc06a1dd"), "SE_magic_Silence_02" },
			{ new System.Guid("6bb18591-246e-4159-95ca-e7202072e75b"), "SE_hit_Slash_05" },
			{ new System.Guid("a1bae4d3-416b-4339-817a-44db8824cf01"), "SE_hit_Slash_04" },
			{ new System.Guid("298963b5-e469-44cf-8f78-8352c3a83170"), "SE_magic_Sleep_02" },
			{ new System.Guid("a57ce03a-284f-4b3d-8471-443ba059288c"), "SE_magic_Spirit_Blast_01" },
			{ new System.Guid("ab3d3f56-3c9e-46d1-9214-c3a037da53d1"), "SE_magic_Spirit_Blast_02" },
			{ new System.Guid("72a7d3e2-3e0f-47f2-b240-b444f64356a5"), "SE_hit_Stab_01" },
			{ new System.Guid("e90244cd-3141-415e-a763-13a342682c75"), "SE_magic_Status_Down_03" },
			{ new System.Guid("b93f116d-8197-48c5-928c-57b971e95134"), "SE_magic_Status_Up_03" },
			{ new System.Guid("47ec960a-a220-4bbc-919f-ff84579f3f16"), "SE_hit_Strong_Hit_01" },
			{ new System.Guid("e5f3066e-c195-4872-9550-6a368a984485"), "SE_hit_Strong_Slash_01" },
			{ new System.Guid("d4139204-17cd-4451-9cf1-3a6d974c950a"), "SE_Switch_01" },
			{ new System.Guid("58de9597-5131-4d94-92a6-6127610a6384"), "SE_hit_Sword_01" },
			{ new System.Guid("977d3513-5254-404d-99c6-e32ec0cb1d20"), "SE_hit_Sword_02" },
			{ new System.Guid("7a3d5cac-b79b-4ca8-943a-a97459d460b3"), "SE_Walk_01" },
			{ new System.Guid("167f2198-0f6c-45f7-92ba-8a2804a520df"), "SE_Warp_01" },
			{ new System.Guid("918d2e87-90f5-4e3e-a34e-1ae3702abc07"), "SE_Warp_02" },
			{ new System.Guid("5284a061-2c44-4313-999e-a5f705174dae"), "SE_magic_Water_02" },
			{ new System.Guid("092b53d4-bfb9-4f59-9d99-320c84e6772e"), "SE_magic_Water_All_02" },
			{ new System.Guid("5375f311-4562-4ef2-8318-cd105aeacc28"), "SE_hit_Weak_Hit_01" },
			{ new System.Guid("966cf751-3917-4be7-9038-df0af30778a4"), "SE_hit_Weak_Slash_01" },
			{ new System.Guid("e7f4b919-87b6-4155-8399-c2062dddcfea"), "SE_magic_Wind_02" },
			{ new System.Guid("75e33a96-390f-4068-b29a-4d4b5b24c2a7"), "SE_magic_Wind_All_02" },
			{ new System.Guid("be9e33ce-8282-49a6-86ef-238fc63b7c54"), "SE_Zip_01" },
		};

		/// <summary>
		/// Second sound table with the same shape and name prefixes, kept apart from the one above.
		/// Which table a GUID is looked up in decides which name it gets, and the same
		/// duplicate-key rule applies at type initialization.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<System.Guid, string> sSgb1SoundGuidToSysResName = new System.Collections.Generic.Dictionary<System.Guid, string>()
		{
			{ new System.Guid("6e474549-ba0e-41b3-b94a-f358858f7a1b"), "BGM_Graveyard_Ruin_01" },
			{ new System.Guid("cf9e06e7-d720-4068-9a9e-ecbc6b2275ed"), "BGM_Newworld_01" },
			{ new System.Guid("b4af539b-556b-4a2a-a963-26a11ad42b62"), "ME_Comical_01" },
			{ new System.Guid("5e9e8af4-5df2-41e7-b989-3e737c074a99"), "ME_Shock_01" },
			{ new System.Guid("6842055c-9c7a-45d2-9ce8-5d5a7617b7cb"), "SE_Breakbarrel_01" },
			{ new System.Guid("82b5e3c9-4573-4978-a152-a585eb0cb6bb"), "SE_Chest_01" },
			{ new System.Guid("da7368de-5ff9-4434-92de-f8745bff9eb2"), "SE_Chest_03" },
			{ new System.Guid("87ab3987-4c17-47cf-9302-a9f36232edef"), "SE_Door_01" },
			{ new System.Guid("51bc50e7-728f-45a9-a8f4-7e0ce2cf6a52"), "SE_Door_04" },
			{ new System.Guid("ff684996-fe6a-4d2f-91f7-6fd375e40c90"), "SE_Door_05" },
			{ new System.Guid("5e71fce2-a69b-4183-b237-e49eec52fb8b"), "SE_Door_02" },
			{ new System.Guid("afb491da-d5dd-4264-9ed9-a669c167d51f"), "SE_Door_03" },
			{ new System.Guid("d5d16187-07f6-4a44-bc80-9279124d8ead"), "SE_Horror_02" },
			{ new System.Guid("7e9c5ef2-49a1-440d-b6d6-0a835ff2bd55"), "SE_magic_Ice_All_02" },
			{ new System.Guid("9bedcfe3-2b23-45ed-af58-d4edad1ad5ef"), "SE_Move_01" },
			{ new System.Guid("a36ee3ce-a2de-4129-8848-8778a17d6c42"), "SE_Walk_02" },
			{ new System.Guid("8391004e-7c72-424c-b3ce-4d200687c1ce"), "SE_Walk_03" }
		};

		/// <summary>
		/// Kept as a named field because the particle table below uses it as a key. It has to be
		/// declared above that table, or the entry would be stored under Guid.Empty while this
		/// field still held its default.
		/// </summary>
		private static readonly System.Guid sSgb1LightWallGuid = new System.Guid("98bda63b-b92a-4108-bdf9-e32f214ea47f");

		/// <summary>
		/// Maps particle GUIDs to effect names in 22 pairs. The numbers inside the names do not
		/// follow the listing order, and a Dictionary keeps no insertion-order guarantee for
		/// lookups, so an entry's position here has no effect. A repeated key fails type
		/// initialization just as in the sound tables.
		/// </summary>
		private static readonly Dictionary<Guid, string> sSgb1ParticleGuidToEffectPack1Name = new Dictionary<Guid, string>()
		{
			{ new System.Guid("3718fb4b-0239-4f0e-8cbb-cbb61ed8fdd5"), "sb_ef_field000_Rain" },
			{ new System.Guid("09d1f957-e8f3-49b0-a809-7ce859630eef"), "sb_ef_field001_Snow" },
			{ new System.Guid("363324ac-dee6-4d2c-b210-805de9d2e20a"), "sb_ef_field002_Fire" },
			{ new System.Guid("e8234a57-62e5-4756-b75e-9a2f138a8a92"), "sb_ef_field003_Smoke" },
			{ new System.Guid("5d68568e-04a6-4ec7-b0ec-58d7b07212e9"), "sb_ef_field007_Glow_a" },
			{ new System.Guid("9e66523b-ba93-4334-be72-828175d3830d"), "sb_ef_field004_Spark" },
			{ new System.Guid("7d96143d-f104-4c2b-a7d2-9ff84fa9da2d"), "sb_ef_field005_PoisonGas" },
			{ new System.Guid("01a02683-13da-4ab4-90d4-e5ae3b006323"), "sb_ef_field006_LightSpot" },
			{ new System.Guid("432c0e3d-af3b-40ea-b758-f325c2e35d51"), "sb_ef_field008_Glow_b" },
			{ new System.Guid("ecff74c2-ffa1-465c-9244-2daa20279f99"), "sb_ef_field013_Storm" },
			{ new System.Guid("24bfe083-19b9-4b73-abbe-f28344924f55"), "sb_ef_field014_Thunder" },
			{ new System.Guid("e2511ba6-e371-4b0b-a309-d4c1c1bc85d6"), "sb_ef_field016_Paper" },
			{ new System.Guid("9df395d7-934a-4809-ab64-4771e341a046"), "sb_ef_field017_FireWork" },
			{ new System.Guid("26aecbcd-770f-4136-8f79-0648e7a61824"), "sb_ef_field018_Mist" },
			{ new System.Guid("55883916-f789-44a8-82f4-e2dcda578c03"), "sb_ef_field019_ColdWind" },
			{ new System.Guid("b1007336-4abc-4755-8e65-8c477c23aedf"), "sb_ef_field020_DarkFire" },
			{ new System.Guid("f9b2ea7f-47b3-44b9-9a8e-4168666c9080"), "sb_ef_field015_Thunder_single" },
			{ new System.Guid("6aaad12f-c904-46a4-868d-707dede7c7ac"), "sb_ef_field021_GlowPanel" },
			{ sSgb1LightWallGuid, "sb_ef_field022_LightWall" },
			{ new System.Guid("ea71a594-cc75-4fce-aef0-764a51143b4a"), "sb_ef_field009_Glow_c" },
			{ new System.Guid("e34b3677-5c3d-492d-bac5-6c82e38ac663"), "sb_ef_field023_SmallFire" },
			{ new System.Guid("5f8c111b-7c15-4cad-874f-9300d773639e"), "sb_ef_field010_Glow_d" },
		};

		/// <summary>
		/// A separate GUID that is not a key in the particle table above, so looking it up there
		/// finds nothing.
		/// </summary>
		private static readonly System.Guid sSgb1LightWallRotateGuid = new System.Guid("0ef9a8a9-e093-45e0-8282-d99492ca0ae7");

		/// <summary>
		/// Groups every Map returned by the catalog's getFilteredItemList by MapNumber and returns
		/// the groups, while reporting the largest MapNumber through maxMapNumber. For maps
		/// numbered 4, 2, 4 in that order, the result is {4: [first, third], 2: [second]} and
		/// maxMapNumber is 4. An empty list gives an empty dictionary and -1. Within a group, maps
		/// keep the order the catalog returned them in. Numbers may be sparse, so a key between 0
		/// and maxMapNumber is not guaranteed to exist.
		/// </summary>
		private static Dictionary<int, List<Map>> createMapDictionary(out int maxMapNumber, Common.Catalog catalog) {
			// Set first because an out parameter must be assigned on every path. The value -1 is
			// the result when the catalog yields no maps, and also when every map number is below
			// -1.
			maxMapNumber = -1;

			var mapsByNumber = new Dictionary<int, List<Map>>();

			// A single pass computes both the maximum and the grouping, so the two always describe
			// the same set of maps.
			foreach (Map map in catalog.getFilteredItemList<Map>()) {
				// Strict less-than, so a repeated number leaves the maximum unchanged. Starting
				// from -1 means the first map numbered 0 or more replaces it, as 4 does on the
				// first step of the example above.
				if (maxMapNumber < map.MapNumber) {
					maxMapNumber = map.MapNumber;
				}

				// Creates the list the first time a given number appears, so the Add below always
				// has a list to append to. Without this step the indexer would throw
				// KeyNotFoundException.
				if (!mapsByNumber.ContainsKey(map.MapNumber)) {
					mapsByNumber.Add(map.MapNumber, new List<Map>());
				}

				// Appends rather than replaces, so two maps sharing a number both end up in the
				// same list instead of the later one overwriting the earlier.
				mapsByNumber[map.MapNumber].Add(map);
			}

			// The dictionary is created fresh on each call and is not kept in any static field, so
			// the caller owns it and repeated calls share no state.
			return mapsByNumber;
		}
	}
}
