/*
 * Shows floating damage and heal numbers over map characters. AddDamageDisplay queues an entry
 * with its color and a random offset, and Draw renders every queued entry each frame. Each number
 * shrinks from zoomedScale to damageScale over zoomTime, follows its character until that
 * character is destroyed, and is dropped once its age passes drawTime. Age grows only inside Draw,
 * so entries do not expire while Draw is not called.
 */
using Microsoft.Xna.Framework;
using SharpBrimeTix;
using System;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.Rom;

namespace Mellero.Engine
{

	public class FieldBattleViewer
	{

		public Microsoft.Xna.Framework.Color damageColor, criticalDamageColor;
		public SharpBrimeTix.Font font;
		public MapScene owner;
		public float zoomedScale = 2.0f;
		public float damageScale = 1.0f;
		public float zoomTime = 0.1f;
		public float drawTime = 1.0f;

		//ダメージ数
		public List<DamageEntry> entries = new List<DamageEntry>();

		public FieldBattleViewer(MapScene mapScene, Catalog catalog)
		{
			this.owner = mapScene;

			var gameSettings = catalog.getGameSettings(true);
			damageColor = gameSettings.GetCastStatusParamInfo("mhp").ConsumptionDamageColor;
			criticalDamageColor = gameSettings.GetCriticalColor();

			font = Graphics.LoadFont(Graphics.sInstance.mLayoutFont, gameSettings.systemGraphics.mapBattleDamageFont);
		}

		public void Clear()
		{
			entries.Clear();
		}

		public virtual void Draw()
		{
			foreach (DamageEntry entry in entries)
			{
				float scale = damageScale;
				if (entry.totalElapsed < zoomTime)
				{
					float r = entry.totalElapsed / zoomTime;
					// Linear blend from zoomed to normal size; e.g. zoomTime 0.1 and elapsed 0.05
					// give r 0.5, so scale = 0.5*1 + 0.5*2 = 1.5.
					scale = r * damageScale + (1f - r) * zoomedScale;
				}
				if (entry.target?.isDestroyed == true)
				{
					//キャラクターが破壊されていたら、最後の位置を設定して追跡を止める
					entry.target = null;
				}
				if(entry.target != null)
				{
					//キャラクターが破壊されるまではキャラクターを追う
					entry.lastPos = MapScene.GetCharacterPos(entry.target, MapScene.EffectPosType.Body);
				}
				MapScene.GetScreenPos(entry.lastPos, out var x, out var y, owner.CurrentPP, owner.CurrentVV);

				var size = Graphics.MeasureString(font, entry.num.ToString());

				// Subtracting half the scaled text size centres the number on the character's
				// screen point plus the entry's offset.
				Graphics.DrawString(font, entry.num.ToString(), new Vector2(x, y) + entry.pos - size * scale / 2f, entry.color, scale);

				// Time is added after drawing, so an entry's first frame is drawn at full
				// zoomedScale.
				entry.totalElapsed += GameMain.getElapsedTime();
			}

			//指定時間を超えてしまったダメージは配列から消す
			entries.RemoveAll(x => x.totalElapsed > drawTime);
		}

		public virtual void AddDamageDisplay(MapCharacter inTargetMapChr, Vector2 vector2, int value, bool damage, StatusParamInfo inInfo, bool critical = false)
		{
			var entry = new DamageEntry
			{
				target = inTargetMapChr,
				pos = new Microsoft.Xna.Framework.Vector2(owner.GetRandom(16, -16), owner.GetRandom(16, -16)),
				num = Math.Abs(value),
				lastPos = MapScene.GetCharacterPos(inTargetMapChr, MapScene.EffectPosType.Body)
			};
			if (critical)
			{
				entry.color = criticalDamageColor;
			}
			else if (inInfo == null)
			{
				entry.color = damageColor;
			}
			else
			{
				//ダメージかつ値が0の場合は色を変える
				entry.color = (value > 0 || damage && value == 0) ? inInfo.ConsumptionDamageColor : inInfo.ConsumptionHealColor;
			}
			entries.Add(entry);
		}
		public virtual void AddDamageDisplay(MapCharacter inTargetMapChr, Vector2 vector2, int value, bool damage, bool critical = false)
		{
			// With no info passed, a non-critical entry falls back to damageColor.
			AddDamageDisplay(inTargetMapChr, vector2, value, damage, null, critical);
		}

		public virtual void Release()
		{
		}

		//出現して行くダメージ数
		public class DamageEntry
		{
			public MapCharacter target = null;
			public Microsoft.Xna.Framework.Vector2 pos;
			public SharpZalvabexMath.Vector3 lastPos;
			public int num;
			public float totalElapsed;
			public Microsoft.Xna.Framework.Color color;
		}
	}
}
