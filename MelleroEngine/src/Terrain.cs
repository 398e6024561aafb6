/*
 * Splits a map into square clusters of cells, one MapClusterBuilder each, and drives their render
 * geometry, selection geometry and collisions. setRom must come before init, because init sizes
 * the cluster grid from that map and builds the chip textures and both materials. A per-cell
 * selection mask (maskColorMap) is mirrored into masktexture, which both materials bind as
 * "MaskMap". Chip pattern animation runs on one shared background thread fed by a queue, and every
 * path that releases or rebuilds the chip textures first waits for this terrain's pending
 * animation step. The class also exports the map as PNG and FBX, registers chip indices, computes
 * the draw area and scrolls the vertex data by one cell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using FBXExporter;
using SharpBrimeTix;
using SharpZalvabexPhysics;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Map = Mellero.Common.Rom.Map;
using Rectangle = SharpZalvabexMath.Rectangle;
using Texture = SharpBrimeTix.Texture;

namespace Mellero.Engine
{
	public class Terrain
	{
		/// <summary>
		/// init replaces this with data.clusterSize, and all cell-to-cluster index math divides by
		/// it.
		/// </summary>
		public int mClusterSize = 16;	//クラスタの一辺の長さ
		private MapClusterBuilder[,] mClusters;
		/// <summary>
		/// Cluster counts along x (mHcount) and z (mDcount), rounded up by init: width 40 with size
		/// 16 gives (40+15)/16 = 3.
		/// </summary>
		private int mHcount;
		private int mDcount;
		/// <summary>
		/// setRom assigns the same map to data and mapRom; init and scroll read data, the other
		/// methods read mapRom.
		/// </summary>
		private Map data;

		private SharpBrimeTix.Material material;
		private MaterialInstance materialInstance;

		private Material selectionMtl;				//地形選択で使う。
		private MaterialInstance selectionMtlInstance;

		public SharpZalvabexPhysics.PhysicsBase physics;

		public ChipSetInfo chipSetInfo = new ChipSetInfo();

		public Texture mapColTexture;
		public Texture mapNrmTexture;
		public Texture mapMskTexture;

		public Texture masktexture;	// MapMaskTexture

		private Shader terrainShader;

		private float elapsedTime;

		private MapData owner;
		private Map mapRom;

		public event onTerrainUpdate terrainUpdate;
		public event onTerrainSelectionChange terrainSelectionChange;

		private uint displayID;
		private bool topViewOnly;

		public bool geomUpdatable = true;

		/// <summary>
		/// Cells holding COLOR_EVENT_RANGE are kept by setTerrainSelectionColor; only clearing,
		/// deselectTerrain and setEventRangeColor overwrite them.
		/// </summary>
		public const uint COLOR_CLEAR = 0xff000000;
		public const uint COLOR_EVENT_RANGE = 0x89000088;

		/// <summary>
		/// Bound to the chip textures that exist when it is created, so it is replaced every time
		/// those textures are rebuilt.
		/// </summary>
		private ChipAnimTask chipAnimTask;



		// 全体の行数を返す
		public int getClusterHCount()
		{
			return mHcount;
		}

		// 全体の列数を返す
		public int getClusterDCount()
		{
			return mDcount;
		}

		// クラスタビルダーを返す
		public MapClusterBuilder getClusterBuilder(int x, int z)
		{
			// Returns null for an index at or past the cluster counts.
			if (x < mHcount && z < mDcount){
				return mClusters[x, z];
			}
			return null;
		}

		// Area Selection Shader
		private uint[,] maskColorMap = new uint[0,0];
		/// <summary>
		/// Static and shared by every Terrain; init uses it to index selectionShaders, so it must
		/// be 0 or 1 when init runs.
		/// </summary>
		public static int SelectionShaderNo;
		private string[] selectionShaders = {
			"terrainselection",
			"terrainselection2"
		};

		// 物理情報を設定
		public void setPhysics(SharpZalvabexPhysics.PhysicsBase p)
		{
			physics = p;

			// Cell [0,0] is checked as the sign that init has filled the grid; before that only
			// the field is set, and init passes it to each new builder.
			if (mClusters != null && mClusters[0, 0] != null)
			{
				for (int z = 0; z < mClusters.GetLength(1); ++z)
				{
					for (int x = 0; x < mClusters.GetLength(0); ++x)
					{
						mClusters[x, z].setPhysics(p);
					}
				}
			}
		}

		public Texture getTerrainSelectionTexture()
		{
			return masktexture;
		}


		/// <summary>
		/// Only loads the shader; setRom and then init must follow before the terrain can be drawn.
		/// </summary>
		public Terrain(MapData d)
		{
			terrainShader = Shader.load("terrain");
			owner = d;
		}

		public void setRom(Map rom, uint displayID, bool toponly)
		{
			mapRom = data = rom;
			this.displayID = displayID;
			topViewOnly = toponly;

			// Initialize selection mask
			if (rom != null) {
				// The mask is rebuilt only when the size changes, so a same-sized map keeps its
				// selection colors; going from 64x64 to 80x64 recreates and clears it.
				if (rom.Width != maskColorMap.GetLength(0)
					|| rom.Height != maskColorMap.GetLength(1)) {
					if (masktexture!=null) {
						masktexture.Release();
					}
					masktexture = new Texture();
					masktexture.create(rom.Width, rom.Height, false, TEXTUREFFORMAT.TEXTUREFORMAT_A8R8G8B8_32);
					masktexture.enableWrite();

					maskColorMap = new uint[rom.Width, rom.Height];
					// Before init the materials are null; init then binds masktexture itself.
					if (material != null)
					{
						material.setTexture("MaskMap", masktexture);
					}
					if (selectionMtl != null)
					{
						selectionMtl.setTexture("MaskMap", masktexture);
					}

					clearTerrainSelection();
				}
			}
		}

		/// <summary>
		/// Releases only the shader, mask texture and chip set; cluster geometry, materials and
		/// chip textures are freed by reset.
		/// </summary>
		public void destroy()
		{
			if (terrainShader != null) {
				terrainShader.Release();
			}
			if (masktexture != null) {
				masktexture.Release();
			}
			if (chipSetInfo != null)
			{
				chipSetInfo.Release();
			}
			terrainShader = null;
			masktexture = null;
			chipSetInfo = null;
		}

		/// <summary>
		/// Expands the edited rectangle by one cell on each side so clusters sharing an edge with
		/// it are rebuilt too. Example with size 16: x=16, w=4 becomes x=15, w=5, then w=6;
		/// clusters 0 through (15+6)/16 = 1 are refreshed.
		/// </summary>
		public void updateUndoGeometry(int x, int z, int w, int h)
		{
			if (x > 0)
			{
				x -= 1;
				w += 1;
			}
			if (z > 0)
			{
				z -= 1;
				h += 1;
			}
			w += 1;
			h += 1;

			int startx = x / mClusterSize;
			int startz = z / mClusterSize;
			int xcnt = (x + w) / mClusterSize;
			int zcnt = (z + h) / mClusterSize;
			// The end index is clamped to the last cluster; the range is inclusive.
			xcnt = xcnt < mClusters.GetLength(0) ? xcnt : mClusters.GetLength(0) - 1;
			zcnt = zcnt < mClusters.GetLength(1) ? zcnt : mClusters.GetLength(1) - 1;	//事前に右端と下端だけは増やしてるので動くはず

			for (int dz = startz; dz <= zcnt; ++dz)
			{
				for (int dx = startx; dx <= xcnt; ++dx)
				{
					owner.callUpdateGeometry(mClusters[dx, dz]);
				}
			}
		}	
		

		/// <summary>
		/// Builds the chip textures, the terrain and selection materials, and the cluster grid.
		/// Each cluster gets two geometry instances over the same geomCluster, one per material.
		/// </summary>
		public void init(bool delayedSmoothing)
		{
			using (new SharpZalvabexBase.PerformanceMeter.AutoPeriod("Terrain init"))
			{
				mClusterSize = (int)data.clusterSize;
				mHcount = (data.Width + mClusterSize - 1) / mClusterSize;
				mDcount = (data.Height + mClusterSize - 1) / mClusterSize;

				// Two steps per cluster: this loop reports one "Terrain" step each, and update()
				// reports one "Geometry" step each.
				owner.reportMaxProgress(mHcount * mDcount * 2); // geometry and texture
				chipSetInfo.setUnit(this.data.textureResolution);
				chipSetInfo.build(this.data, out mapColTexture, out mapNrmTexture, out mapMskTexture, false);
				chipAnimTask = new ChipAnimTask(chipSetInfo, mapColTexture, mapNrmTexture, mapMskTexture);

				material = new Material(false, "terrain", Guid.Empty);
				materialInstance = new MaterialInstance(material);

				material.setTexture("DifMap", mapColTexture);
				material.setTexture("NrmMap", mapNrmTexture);
				material.setTexture("MskMap", mapMskTexture);
				material.setTexture("MaskMap", masktexture);
				material.setReceiveDecal(this.data.receiveDecal);

				// 地形選択で使う。
				selectionMtl = new Material(false, selectionShaders[SelectionShaderNo], Guid.Empty);
				selectionMtlInstance = new MaterialInstance(this.selectionMtl);
				selectionMtl.setTexture("MaskMap", masktexture);

				mClusters = new MapClusterBuilder[mHcount, mDcount];
				for (int x = 0; x < mHcount; ++x)
				{
					for (int z = 0; z < mDcount; ++z)
					{
						mClusters[x, z] = new MapClusterBuilder(x, z, owner, data, topViewOnly, (uint)mClusterSize, physics, delayedSmoothing);

						owner.reportProgress("Terrain");

						mClusters[x, z].geometryInstance = new GeometryInstance(mClusters[x, z].geomCluster, materialInstance);
						mClusters[x, z].geometryInstance.setDisplayID(displayID);
						mClusters[x, z].geometryInstance.setPickupID(0);
						mClusters[x, z].geometryInstance.useVAO(false);

						// 地形選択で使う。
						mClusters[x, z].selectionGeometry = new GeometryInstance(mClusters[x, z].geomCluster, selectionMtlInstance);
						mClusters[x, z].selectionGeometry.setDisplayID(displayID);
						mClusters[x, z].selectionGeometry.setPickupID(0);
						mClusters[x, z].selectionGeometry.useVAO(false);
					}
				}

				if (owner.progressListener != null)
				{
					// Gives up the rest of the time slice when a progress listener is attached.
					Thread.Sleep(1);
				}
			}
		}

		/// <summary>
		/// MinY and MaxY are static on MapClusterBuilder, so they apply to every builder created
		/// afterwards, not only these; they are set first because init constructs the builders.
		/// </summary>
		public void initForSlice(bool delayedSmoothing, int minY, int maxY)
		{
			MapClusterBuilder.MinY = minY;
			MapClusterBuilder.MaxY = maxY;
			init(delayedSmoothing);
		}

		/// <summary>
		/// Invalidate the geometry of all clusters
		/// </summary>
		public void invalidateAll()
		{
			foreach (MapClusterBuilder builder in this.mClusters)
			{
				builder.geomInvalidate();
			}
		}

		/// <summary>
		/// Rebuilds every cluster's geometry, skipping null entries, and reports the second half of
		/// init's progress count.
		/// </summary>
		public void update()
		{
			if ( mClusters != null ) {
				for (int x = 0; x < mHcount; ++x) {
					for (int z = 0; z < mDcount; ++z) {
						if ( mClusters[x, z] != null )
							mClusters[x, z].updateGeometry();
						if (owner != null)
							owner.reportProgress("Geometry");
					}
				}
			}

			if ( owner != null && owner.progressListener != null )
			{
				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Accumulates frame time and queues one animation step per interval, keeping the
		/// remainder: interval 0.5 with 0.6 accumulated queues a step and leaves 0.1. Returns
		/// before init, when no chip texture exists.
		/// </summary>
		public void update(float elapsed)
		{
			if (mapColTexture == null)
				return;

			elapsedTime += elapsed;
			if (elapsedTime >= mapRom.patternAnimInterval)
			{
				// Ignored while the previous step is still queued or running, so slow steps drop
				// ticks instead of piling up.
				ChipAnimWorker.Enqueue(chipAnimTask);
				elapsedTime -= mapRom.patternAnimInterval;
			}
		}

		/// <summary>
		/// Captures references to the chip set and the three textures; func advances the animation
		/// by one step on them.
		/// </summary>
		private class ChipAnimTask
		{
			private ChipSetInfo chipSetInfo;
			private Texture mapColTexture;
			private Texture mapNrmTexture;
			private Texture mapMskTexture;

			public ChipAnimTask(ChipSetInfo chipSetInfo, Texture mapColTexture, Texture mapNrmTexture, Texture mapMskTexture)
			{
				this.chipSetInfo = chipSetInfo;
				this.mapColTexture = mapColTexture;
				this.mapNrmTexture = mapNrmTexture;
				this.mapMskTexture = mapMskTexture;
			}

			public void func()
			{
				int height = mapColTexture.getHeight();
				chipSetInfo.animateOne(height, mapColTexture, mapNrmTexture, mapMskTexture);
			}
		}

		/// <summary>
		/// Static worker shared by all terrains: one background thread is started lazily and then
		/// loops forever. lockObject guards queue and current, and PulseAll wakes both the thread
		/// and any Wait callers.
		/// </summary>
		private static class ChipAnimWorker
		{
			private static readonly object lockObject = new object();
			private static readonly Queue<ChipAnimTask> queue = new Queue<ChipAnimTask>();
			private static Thread thread;
			private static ChipAnimTask current;

			public static void Enqueue(ChipAnimTask task)
			{
				if (task == null)
				{
					return;
				}

				lock (lockObject)
				{
					// A task already queued or running is not added again, so each terrain has at
					// most one pending step.
					if (current == task || queue.Contains(task))
					{
						return;
					}

					queue.Enqueue(task);

					if (thread == null)
					{
						thread = new Thread(run);
						// A background thread does not keep the process alive on exit.
						thread.IsBackground = true;
						thread.Name = "TerrainChipAnim";
						thread.Start();
					}

					Monitor.PulseAll(lockObject);
				}
			}

			/// <summary>
			/// Blocks until the task is neither queued nor running; callers use it before releasing
			/// the textures the task writes to.
			/// </summary>
			public static void Wait(ChipAnimTask task)
			{
				if (task == null)
				{
					return;
				}

				lock (lockObject)
				{
					// Rechecked after every wakeup because PulseAll fires for any queue or
					// completion change.
					while (current == task || queue.Contains(task))
					{
						Monitor.Wait(lockObject);
					}
				}
			}

			private static void run()
			{
				while (true)
				{
					ChipAnimTask task;

					lock (lockObject)
					{
						while (queue.Count == 0)
						{
							Monitor.Wait(lockObject);
						}

						// current is set under the same lock as the dequeue, so Wait never sees
						// the task in neither place while it is about to run.
						task = current = queue.Dequeue();
					}

					try
					{
						// Runs outside the lock so Enqueue and Wait are not held up by texture
						// work; a thrown exception is logged and the loop continues.
						task.func();
					}
					catch (Exception e)
					{
						Logger.Put("Terrain chip anim failed. " + e.ToString());
					}
					finally
					{
						lock (lockObject)
						{
							// Clearing current and pulsing lets Wait callers observe completion.
							current = null;
							Monitor.PulseAll(lockObject);
						}
					}
				}
			}
		}

		// システムの終了
		// メモリ開放処理。
		public void reset()
		{
			// Gemometryの解放
			if (mClusters != null)
			{
				// Each builder's geometry instances are disposed before the builder itself; index
				// [z,x] follows the [mHcount, mDcount] layout.
				for (int z = 0; z < mHcount; ++z)
				{
					for (int x = 0; x < mDcount; ++x)
					{
						mClusters[z, x].geometryInstance.Dispose();
						mClusters[z, x].selectionGeometry.Dispose();		// 地形選択で使う。
						mClusters[z, x].Dispose();
					}
				}
				mClusters = null;
			}

			// マテリアルの解放
			if (material != null)
			{
				// Instances are disposed before the material they reference.
				this.materialInstance.Dispose();
				material.Dispose();
				material = null;
			}

			// 地形選択で使う。
			if (selectionMtl != null)
			{
				selectionMtlInstance.Dispose();
				selectionMtl.Dispose();

				selectionMtl = null;
			}

			// Must run before the textures below are released, since a running step writes into
			// them.
			ChipAnimWorker.Wait(chipAnimTask);
			chipAnimTask = null;

			// テクスチャーの解放
			if (this.chipSetInfo != null)
			{
				// Reset, not Release, so chipSetInfo stays usable for a later init; destroy
				// releases it.
				this.chipSetInfo.Reset();
			}
			if (mapColTexture != null)
			{
				mapColTexture.Release();
			}
			mapColTexture = null;
			if (mapNrmTexture != null)
			{
				mapNrmTexture.Release();
			}
			mapNrmTexture = null;
			if (mapMskTexture != null)
			{
				mapMskTexture.Release();
			}
			mapMskTexture = null;
		}

		// クラスタを保持して居るかどうか
		public bool hasCluster()
		{
			return mClusters != null;
		}

		public MapClusterBuilder getClusterByClusterIndex(int idxx, int idxz)
		{
			if (mClusters == null)
			{
				return null;
			}

			// Unlike getClusterBuilder, this checks both lower and upper bounds and a missing
			// grid.
			if (idxx < this.mHcount && idxz < this.mDcount && idxx >= 0 && idxz >= 0)
			{
				return mClusters[idxx, idxz];
			}
			else
			{
				return null;
			}
		}


		// 再更新を有効にするかどうか
		// 無効にすると更新しなくなり高速化する。
		public void updateGeomEnable(bool flg)
		{
			// Disabling only stores the flag; enabling fires terrainUpdate(false) and then updates
			// every cluster.
			geomUpdatable = flg;
			if (flg == true)
			{
				if (terrainUpdate != null)
				{
					terrainUpdate(false);
				}
				for (int z = 0; z < mClusters.GetLength(1); ++z)
				{
					for (int x = 0; x < mClusters.GetLength(0); ++x)
					{
						mClusters[x, z].updateGeometry();
					}
				}
			}
		}

		// Geometryの更新
		public void updateGeom(bool all = true)
		{
			// With all true every cluster is invalidated first; with false the clusters are
			// updated without that. terrainUpdate(true) fires only when the grid exists.
			if (mClusters != null && mClusters[0, 0] != null)
			{
				for (int z = 0; z < mClusters.GetLength(1); ++z)
				{
					for (int x = 0; x < mClusters.GetLength(0); ++x)
					{
						if (all)
						{
							mClusters[x, z].geomInvalidate();
						}
						mClusters[x, z].updateGeometry();
					}
				}
				if (terrainUpdate != null)
				{
					terrainUpdate(true);
				}
			}
		}

		// 当たり判定の初期化
		public void clearCollisions()
		{
			if (mClusters != null && mClusters[0, 0] != null)
			{
				for (int z = 0; z < mClusters.GetLength(1); ++z)
				{
					for (int x = 0; x < mClusters.GetLength(0); ++x)
					{
						mClusters[x, z].clearCollisons();
					}
				}
			}
		}

		// 当たり判定の設定
		public void registerCollisions()
		{
			if (mClusters != null && mClusters[0, 0] != null)
			{
				for (int z = 0; z < mClusters.GetLength(1); ++z)
				{
					for (int x = 0; x < mClusters.GetLength(0); ++x)
					{
						// Collision data is built before the geometry update for each cluster.
						mClusters[x, z].buildCollisions();
						mClusters[x, z].updateGeometry();
					}
				}
			}
		}

		// 当たり判定の解除
		public void unregisterCollisions()
		{
			if (mClusters != null && mClusters[0, 0] != null)
			{
				for (int z = 0; z < mClusters.GetLength(1); ++z)
				{
					for (int x = 0; x < mClusters.GetLength(0); ++x)
					{
						mClusters[x, z].unregisterCollisions();
					}
				}
			}
		}

		internal void setDisplayID(uint displayID)
		{
			if (mClusters != null && mClusters[0, 0] != null)
			{
				for (int z = 0; z < mClusters.GetLength(1); ++z)
				{
					for (int x = 0; x < mClusters.GetLength(0); ++x)
					{
						mClusters[x, z].geometryInstance.setDisplayID(displayID);
						mClusters[x, z].selectionGeometry.setDisplayID(displayID);
					}
				}
			}
		}

		/// <summary>
		/// Writes fileName.png plus either one FBX per cluster or one merged FBX. Each cluster is
		/// invalidated and rebuilt first, so the mesh matches the current map data.
		/// </summary>
		public void exportMapModel(string fileName, bool division)
		{
			if (mClusters == null)
			{
				return;
			}
			Bitmap bmp = chipSetInfo.exportMapTexture(mapRom);
			bmp.Save(fileName + ".png", ImageFormat.Png);
			bmp.Dispose();

			if (division)
			{
				// With 12 by 3 clusters, x pads to 2 digits and z to 1, so cluster (3,2) gets the
				// suffix "032".
				for (int x = 0; x < mHcount; ++x)
				{
					for (int z = 0; z < mDcount; ++z)
					{
						// Each index is padded to the digits of the largest one, so pairs such as (1,10) and (11,0) keep apart.
						string fname = fileName + x.ToString("D" + (mHcount - 1).ToString().Length) + z.ToString("D" + (mDcount - 1).ToString().Length);

						MapClusterBuilder cluster = getClusterByClusterIndex(x, z);
						cluster.geomInvalidate();
						cluster.updateGeometry();
						cluster.exportFBX(fname, fileName);
					}
				}
			}
			else
			{
				List<VertexPositionNormalTexture2Color> mergedList = new List<VertexPositionNormalTexture2Color>();
				for (int x = 0; x < mHcount; ++x)
				{
					for (int z = 0; z < mDcount; ++z)
					{
						MapClusterBuilder cluster = getClusterByClusterIndex(x, z);
						cluster.geomInvalidate();
						cluster.updateGeometry();
						cluster.mergeFBX(mergedList);
					}
				}

				FBXConv.Export(mergedList, fileName, fileName);
			}
			exportDir = Mellero.Common.Util.file.getDirName(fileName);
		}

		public void exportMapTexture(string fileName)
		{
			Bitmap bmp = chipSetInfo.exportMapTexture(mapRom);
			bmp.Save(fileName + ".png", System.Drawing.Imaging.ImageFormat.Png);
			bmp.Dispose();
		}

		private string exportDir;

		public List<Bitmap> getMapTextures()
		{
			return chipSetInfo.getMapTextures(mapRom);
		}

		public Rectangle GetDrawArea()
		{
			// Covers the whole cluster grid, which can exceed the map: width 40 with size 16 gives
			// 48.
			Rectangle drawArea = new Rectangle(0, 0, mHcount * mClusterSize, mDcount * mClusterSize);
			switch (mapRom.outsideType)
			{
				default:
				case Map.OutsideType.BlackClear:
				case Map.OutsideType.MapDisplay:
					break;
				case Map.OutsideType.ImageDisplay:
					// x and width change by the same amount, so the right and bottom edges stay
					// fixed and the area grows only toward negative coordinates.
					drawArea.x -= mClusterSize;
					drawArea.y -= mClusterSize;
					drawArea.width += mClusterSize;
					drawArea.height += mClusterSize;
					break;
				case Map.OutsideType.InfiniteMapDisplay:
					drawArea.x -= mapRom.Width;
					drawArea.y -= mapRom.Height;
					drawArea.width += mapRom.Width;
					drawArea.height += mapRom.Height;
					break;
			}
			return drawArea;
		}

		/// <summary>
		///	チップインデックスを取得する。MapColTexture上のInfoConvIndexの位置
		/// </summary>
		/// <param name="parts">対象のMapChip</param>
		/// <param name="autoAdd">無かったら勝手に登録する？</param>
		public int getChipIndex(MapChip parts, bool autoAdd = true)
		{
			if (parts == null)
			{
				return -1;
			}

			Dictionary<Guid, int> list;
			if (parts.type == ChipType.STAIR)
			{
				list = mapRom.getStairListRev();
			}
			else
			{
				list = mapRom.getChipListRev();
			}

			if (!list.ContainsKey(parts.guId)) {

				if (autoAdd)
				{

					Dictionary<int, Guid> chiplist;
					if (parts.type == ChipType.STAIR)
					{
						chiplist = mapRom.getStairList();
					}
					else
					{
						chiplist = mapRom.getChipList();
					}

					int index = -1;
					// Searches 0 through 0x7ffe; with indices 0, 1 and 3 in use it picks 2, and it
					// returns -1 when all are taken.
					for (int i = 0; i < 0x7fff; i++)
					{
						if (!chiplist.ContainsKey(i)) {
							index = i;
							break;
						}
					}
					if (index < 0)
					{
						//チップを登録できない
						return -1;
					}

					chiplist.Add(index, parts.guId);
					list.Add(parts.guId, index);

					if (chipAnimTask != null)
					{
						// The old task must finish before its textures are released below.
						ChipAnimWorker.Wait(chipAnimTask);
						chipAnimTask = null;
					}

					if (mapColTexture != null)
					{
						mapColTexture.Release();
					}
					if (mapNrmTexture != null)
					{
						mapNrmTexture.Release();
					}
					if (mapMskTexture != null)
					{
						mapMskTexture.Release();
					}
					bool expand = chipSetInfo.build(mapRom, out mapColTexture, out mapNrmTexture, out mapMskTexture, false);
					chipAnimTask = new ChipAnimTask(chipSetInfo, mapColTexture, mapNrmTexture, mapMskTexture);

					// When build reports expansion, all geometry is regenerated; otherwise it is
					// left alone.
					if (expand)
					{
						updateGeom(true);
					}

					if (material != null)
					{
						material.setTexture("DifMap", mapColTexture);
						material.setTexture("NrmMap", mapNrmTexture);
						material.setTexture("MskMap", mapMskTexture);
					}
				}
				else
				{
					return -1;
				}
			}

			return list[parts.guId];
		}

		// Terrain Selectionの解除
		public void clearTerrainSelection()
		{
			// A flat copy is filled for the upload while the 2D map is cleared too; this also
			// overwrites COLOR_EVENT_RANGE cells.
			uint[] texArray = new uint[maskColorMap.Length];
			for (int i = 0; i < maskColorMap.Length; i++)
			{
				texArray[i] = COLOR_CLEAR;
			}

			for (int x = 0; x < maskColorMap.GetLength(0); x++)
			{
				for (int y = 0; y < maskColorMap.GetLength(1); y++)
				{
					maskColorMap[x, y] = COLOR_CLEAR;
				}
			}

			if (masktexture != null)
			{
				masktexture.storeSubPixel2DDelay(0, 0, maskColorMap.GetLength(0), maskColorMap.GetLength(1), texArray, TEXTUREFFORMAT.TEXTUREFORMAT_A8R8G8B8_32, 0, 0, maskColorMap.GetLength(0), 0);
			}

		}

		// Terrain Selection組み立て
		public void setTerrainSelectionColor(int x, int z, uint color)
		{
			// Changes only the CPU-side map; terrainSelectionColorTextureUpdate uploads it.
			// Out-of-range cells are ignored.
			if (x < 0 || z < 0 || maskColorMap.GetLength(0) <= x || maskColorMap.GetLength(1) <= z)
			{
				return;
			}

			if (maskColorMap[x, z] == color)
			{
				return;
			}

			if (maskColorMap[x, z] == COLOR_EVENT_RANGE)
			{
				return;
			}

			maskColorMap[x, z] = color;
		}

		public uint getTerrainSelectionColor(int x, int z)
		{
			if (x < 0 || z < 0 || maskColorMap.GetLength(0) <= x || maskColorMap.GetLength(1) <= z)
			{
				// Out of range returns 0, which differs from COLOR_CLEAR.
				return 0u;
			}

			return maskColorMap[x, z];
		}

		public void terrainSelectionColorTextureUpdate()
		{
			int x, y;
			x = mapRom.Width;
			y = mapRom.Height;

			//横・縦が同じならそのままcopyできる。
			if (maskColorMap.GetLength(0) != x || maskColorMap.GetLength(1) != y)
			{
				// When the map size changed, the array is replaced with zeroed cells, and those
				// zeros are uploaded.
				maskColorMap = new uint[x, y];
			}

			uint[] texArray = new uint[x * y];
			for (int j = 0; j < y; j++)
			{
				for (int i = 0; i < x; i++)
				{
					// Converts the [x,y] map to row-major order: with width 4, cell (1,2) lands at
					// 2*4+1 = 9.
					texArray[j * x + i] = maskColorMap[i, j];
				}
			}

			if (masktexture != null)
			{
				masktexture.storeSubPixel2DDelay(0, 0, x, y, texArray, TEXTUREFFORMAT.TEXTUREFORMAT_A8R8G8B8_32, 0, 0, x, 0);
			}

			if (terrainSelectionChange != null)
			{
				terrainSelectionChange();
			}
		}


		public void deselectTerrain(int x, int z, int w, int h)
		{
			// Returns early when the first and last cells of the rectangle both hold COLOR_CLEAR,
			// without looking at the cells between. There is no bounds check, so the rectangle
			// must lie inside the map.
			if (maskColorMap[x, z] == COLOR_CLEAR && maskColorMap[x + w - 1, z + h - 1] == COLOR_CLEAR)
			{
				return;
			}
			uint[] texArray2 = new uint[w * h];
			for (int i = 0; i < (w * h); i++)
			{
				texArray2[i] = COLOR_CLEAR;
			}

			if (masktexture != null)
			{
				// Unlike setTerrainSelectionColor, this writes the texture and the map directly.
				masktexture.storeSubPixel2DDelay(x, z, w, h, texArray2, TEXTUREFFORMAT.TEXTUREFORMAT_A8R8G8B8_32, 0, 0, w, 0);
			}

			for (int i = x; i < x + w; i++)
			{
				for (int j = z; j < z + h; j++)
				{
					maskColorMap[i, j] = COLOR_CLEAR;
				}
			}
		}

		/// <summary>
		/// イベントが移動できる範囲を設定する
		/// </summary>
		/// <param name="eventRef">対象のイベント</param>
		/// <param name="color">テクスチャに設定する色</param>
		internal void setEventRangeColor(Map.EventRef eventRef, uint color)
		{
			// Only the first sheet's moving limit is used; events without sheets or without a
			// limit are skipped.
			Event e = Catalog.sInstance.getItemFromGuid(eventRef.guId, false) as Event;
			if (e == null || e.sheetList.Count == 0)
			{
				return;
			}

			Event.Sheet sheet = e.FirstSheet;
			if (!sheet.movingLimit.useLimit)
			{
				return;
			}

			// The range runs from position minus left/up to position plus right/down, clamped to
			// the map: X 5, left 2, right 3 on width 7 gives 3 through 6.
			int xstart = (int)eventRef.pos.X - sheet.movingLimit.left;
			xstart = xstart < 0 ? 0 : xstart;
			int xend = (int)eventRef.pos.X + sheet.movingLimit.right;
			xend = xend >= mapRom.Width ? (int)mapRom.Width - 1 : xend;
			int ystart = (int)eventRef.pos.Z - sheet.movingLimit.up;
			ystart = ystart < 0 ? 0 : ystart;
			int yend = (int)eventRef.pos.Z + sheet.movingLimit.down;
			yend = yend >= mapRom.Height ? (int)mapRom.Height - 1 : yend;
			// Skipped when both corner cells already hold the color.
			if (xstart < 0 || ystart < 0 || xend < 0 || yend < 0
				|| maskColorMap.GetLength(0) <= xstart || maskColorMap.GetLength(1) <= ystart
				|| maskColorMap.GetLength(0) <= xend || maskColorMap.GetLength(1) <= yend
				|| (maskColorMap[xstart, ystart] == color
				 && maskColorMap[xend, yend] == color))
			{
				return;
			}

			int width = xend - xstart + 1;
			int height = yend - ystart + 1;

			uint[] texArray2 = new uint[width * height];
			for (int i = 0; i < (width * height); i++)
			{
				texArray2[i] = color;
			}

			if (masktexture != null)
			{
				masktexture.storeSubPixel2DDelay(xstart, ystart, width, height, texArray2, TEXTUREFFORMAT.TEXTUREFORMAT_A8R8G8B8_32, 0, 0, width, 0);
			}

			for (int x = xstart; x <= xend; x++)
			{
				for (int z = ystart; z <= yend; z++)
				{
					maskColorMap[x, z] = color;
				}
			}
		}

		// スクロール用
		private void afterScroll()
		{
			// Lets every cluster react after scroll has rewritten its vertex lists.
			for (int z = 0; z < mDcount; z++)
			{
				for (int x = 0; x < mHcount; x++)
				{
					mClusters[x, z].afterUpdate();
				}
			}
		}

		/// <summary>
		/// スクロール
		/// 指定した方向に左端もしくは右端の列を削除し一列追加する
		/// </summary>
		/// <param name="xdir"></param>
		/// <param name="zdir"></param>
		public void scroll(int xdir, int zdir)
		{
			// Iteration starts at the far edge and walks toward the source, so each source cell is
			// read before it is overwritten.
			int xini = xdir == 1 ? data.Width - 1 : 0;
			int xend = xdir == 1 ? -1 : (int)data.Width;
			int xadd = xdir == 1 ? -1 : 1;
			int zini = zdir == 1 ? data.Height - 1 : 0;
			int zend = zdir == 1 ? -1 : (int)data.Height;
			int zadd = zdir == 1 ? -1 : 1;
			int[] xarray = { int.MinValue, int.MinValue, int.MinValue };
			int[] zarray = { int.MinValue, int.MinValue, int.MinValue };
			int xbefore = 0;
			int zbefore = 0;
			if (xdir == 1)
			{
				xarray[0] = 0;
				xarray[1] = 1;
				xarray[2] = (int)data.Width - 1;
				xbefore = -1;
			}
			else if (xdir == -1)
			{
				xarray[0] = (int)data.Width - 1;
				xarray[1] = (int)data.Width - 2;
				xarray[2] = 0;
				xbefore = 1;
			}

			if (zdir == 1)
			{
				zarray[0] = 0;
				zarray[1] = 1;
				zarray[2] = (int)data.Height - 1;
				zbefore = -1;
			}
			else if (zdir == -1)
			{
				zarray[0] = (int)data.Height - 1;
				zarray[1] = (int)data.Height - 2;
				zarray[2] = 0;
				zbefore = 1;
			}

			// One cell in texture space, taken from the mask width and used for both axes: width
			// 64 gives 0.015625.
			float div = 1.0f / maskColorMap.GetLength(0);
			for (int z = zini; z != zend; z += zadd)
			{
				int clUpZ = z / mClusterSize;
				int insiZ = z % mClusterSize;
				for (int x = xini; x != xend; x += xadd)
				{
					int clUpX = x / mClusterSize;
					int insiX = x % mClusterSize;
					if ((x != xarray[0] && x != xarray[1] && x != xarray[2])
						&& (z != zarray[0] && z != zarray[1] && z != zarray[2]))
					{
						int innerXBefore = (x + xbefore) / mClusterSize;
						int insiXBefore = (x + xbefore) % mClusterSize;
						int innerZBefore = (z + zbefore) / mClusterSize;
						int insiZBefore = (z + zbefore) % mClusterSize;

						// The source's List object is taken over, not copied, and edited in place;
						// the source cell comes next in the walk and receives its own new list
						// before anything reads it again.
						this.mClusters[clUpX, clUpZ].op_vlist[insiX, insiZ] = this.mClusters[innerXBefore, innerZBefore].op_vlist[insiXBefore, insiZBefore];
						for (int i = 0; i < this.mClusters[clUpX, clUpZ].op_vlist[insiX, insiZ].Count; i++)
						{
							VertexPositionNormalMapTexture2Color vec = this.mClusters[clUpX, clUpZ].op_vlist[insiX, insiZ][i];
							vec.pos.x += xdir;
							vec.pos.z += zdir;
							vec.tc2.x += div * xdir;
							vec.tc2.y += div * zdir;
							this.mClusters[clUpX, clUpZ].op_vlist[insiX, insiZ][i] = vec;
						}
					}
					else
					{
						// A fresh list is needed here because the old reference may now also
						// belong to the neighbouring cell.
						this.mClusters[clUpX, clUpZ].op_vlist[insiX, insiZ] = new List<VertexPositionNormalMapTexture2Color>();
						this.mClusters[clUpX, clUpZ].buildCore(insiX, insiZ);
					}
				}
			}

			afterScroll();
		}
	}
}
