/*
 * Stores, under a base GUID, expand flags keyed by GUID and lists of current IDs keyed by GUID,
 * and saves them to a binary file. Each public accessor looks up its base key through
 * GetFolderStatus and passes the work to the nested FolderStatus. Overloads without a base key use
 * Guid.Empty. Load clears the state, checks the header and version, then reads each FolderStatus
 * in the layout shown in the block comment. Save writes that same layout, so the two methods must
 * change together.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ObvoNix.Util {
	public class FolderStatusManager {
		/* バイナリ形式
		   char[2]                     ("BM")
		   ushort                      (バージョン = 0)
		   int                         (FolderStatus数)
		   (FolderStatus数繰り返し) {
		       byte[GUID_SIZE]         (キー)
		       int                     (展開状態数)
		       (展開状態数繰り返し) {
		           byte[GUID_SIZE]     (キー)
		           bool                (展開)
		       }
		       int                     (カレントID数)
		       (カレントID数繰り返し) {
		           byte[GUID_SIZE]     (キー)
		           int                 (ID数)
		           (ID数繰り返し) {
		               byte[GUID_SIZE] (ID)
		           }
		       }
		   }
		*/

		static byte[] header = new []{ (byte)'B', (byte)'M' };
		/// <summary>
		/// Load rejects files whose version is greater than this and reads older or equal ones with
		/// the current layout.
		/// </summary>
		const ushort version = 0;
		/// <summary>
		/// Length of Guid.ToByteArray output, which is also the size of every GUID record in the
		/// file.
		/// </summary>
		const int GUID_SIZE = 16;

		public string FilePath { get; set; }
		
		/// <summary>
		/// Returns false instead of throwing when the stream ends early. For example, 10 remaining
		/// bytes set refId to Guid.Empty.
		/// </summary>
		static bool ReadGuid(BinaryReader reader, out Guid refId) {
			byte[] guid = reader.ReadBytes(GUID_SIZE);
			if (guid.Length == GUID_SIZE) {
				refId = new Guid(guid);
				return true;
			} else {
				refId = Guid.Empty;
				return false;
			}
		}
		
		public bool Load(string inPath) {
			try {
				this.FilePath = inPath;
				folderStatusDic.Clear();
				// A missing file counts as success and leaves the state empty. FilePath is still
				// set, so a later Save() writes to this path.
				if (!File.Exists(inPath)) return true;
				byte[] buff = File.ReadAllBytes(inPath);
				var m = new MemoryStream(buff);
				using (var my = new BinaryReader(m)) {
					// ヘッダ部の確認
					foreach (var v in header) {
						if (my.ReadByte() != v) {
							return false;
						}
					}
					
					// バージョンの確認
					var fileVersion = my.ReadUInt16();
					if (fileVersion > version) return false;
					
					var folderCount = my.ReadInt32();
					// A negative count simply skips the loop.
					for (var i = 0; i < folderCount; i++) {
						Guid id;
						if (!ReadGuid(my, out id)) {
							return false;
						}
						var folderStatus = new FolderStatus();
						if (!folderStatus.Load(my)) {
							return false;
						}
						// Add throws on a duplicate base key, and the catch below turns that into
						// a false result.
						folderStatusDic.Add(id, folderStatus);
					}
				}
				return true;
			} catch (Exception) {
				return false;
			}
		}

		public void Save(string inPath) {
			// If FilePath was never set, Save() arrives here with null and writes nothing.
			if (inPath == null) return;
			try {
				this.FilePath = inPath;
				// FileMode.Create truncates any existing file. I/O errors are swallowed, so
				// callers get no sign that a save failed.
				using (var stream = new FileStream(inPath, FileMode.Create))
				using (var writer = new BinaryWriter(stream)) {
					// ヘッダ書き込み
					foreach (var v in header) {
						writer.Write(v);
					}
					// バージョン書き込み
					writer.Write(version);
					
					writer.Write(folderStatusDic.Count);
					foreach (var pair in folderStatusDic) {
						writer.Write(pair.Key.ToByteArray());
						pair.Value.Save(writer);
					}
				}
			} catch (Exception) {
				return;
			}
		}
		public void Save() {
			Save(this.FilePath);
		}

		Dictionary<Guid, FolderStatus> folderStatusDic = new Dictionary<Guid, FolderStatus>();
		/// <summary>
		/// Reads also create entries. Querying an unseen base key adds an empty FolderStatus, which
		/// Save then writes as two zero counts.
		/// </summary>
		FolderStatus GetFolderStatus(Guid inBaseKey) {
			if (!folderStatusDic.ContainsKey(inBaseKey)) {
				folderStatusDic.Add(inBaseKey, new FolderStatus());
			}
			return folderStatusDic[inBaseKey];
		}
		// ExpandStatus

		public bool IsExistValue(Guid inBaseKey, Guid inKey) {
			return GetFolderStatus(inBaseKey).IsExistExpandValue(inKey);
		}
		public bool IsExisValue(Guid inKey) {
			return IsExistValue(Guid.Empty, inKey);
		}

		public bool GetExpand(Guid inBaseKey, Guid inKey) {
			return GetFolderStatus(inBaseKey).GetExpand(inKey);
		}
		public bool GetExpand(Guid inKey) {
			return GetExpand(Guid.Empty, inKey);
		}
		public void SetExpand(Guid inBaseKey, Guid inKey, bool inValue) {
			GetFolderStatus(inBaseKey).SetExpand(inKey, inValue);
		}
		public void SetExpand(Guid inKey, bool inValue) {
			SetExpand(Guid.Empty, inKey, inValue);
		}

		public void ClearExpand(Guid inBaseKey, Guid inKey) {
			GetFolderStatus(inBaseKey).ClearExpand(inKey);
		}
		public void ClearExpand(Guid inKey) {
			ClearExpand(Guid.Empty, inKey);
		}

		// CurrentId

		public List<Guid> GetCurrentIdList(Guid inBaseKey, Guid inKeyId) {
			return GetFolderStatus(inBaseKey).GetCurrentIdList(inKeyId);
		}
		public List<Guid> GetCurrentIdList(Guid inKeyId) {
			return GetCurrentIdList(Guid.Empty, inKeyId);
		}
		public Guid GetCurrentId(Guid inBaseKey, Guid inKeyId) {
			// Returns the first element of the list. With no stored list, this is Guid.Empty from
			// FolderStatus's default list.
			return GetCurrentIdList(inBaseKey, inKeyId)[0];
		}
		public Guid GetCurrentId(Guid inKeyId) {
			return GetCurrentId(Guid.Empty, inKeyId);
		}

		public void SetCurrentIdList(Guid inBaseKey, Guid inKeyId, List<Guid> inIdList) {
			GetFolderStatus(inBaseKey).SetCurrentIdList(inKeyId, inIdList);
		}
		public void SetCurrentIdList(Guid inKeyId, List<Guid> inIdList) {
			SetCurrentIdList(Guid.Empty, inKeyId, inIdList);
		}

		/// <summary>
		/// Replaces any stored list with a one-element list.
		/// </summary>
		public void SetCurrentId(Guid inBaseKey, Guid inKeyId, Guid inCurrentId) {
			var idList = new List<Guid>(1);
			idList.Add(inCurrentId);
			SetCurrentIdList(inBaseKey, inKeyId, idList);
		}
		public void SetCurrentId(Guid inKeyId, Guid inCurrentId) {
			SetCurrentId(Guid.Empty, inKeyId, inCurrentId);
		}

		class FolderStatus {
			internal Dictionary<Guid, bool> expandDic = new Dictionary<Guid, bool>();
			internal Dictionary<Guid, List<Guid>> currentIdDic = new Dictionary<Guid, List<Guid>>();

			public bool IsExistExpandValue(Guid inKey) {
				return expandDic.ContainsKey(inKey);
			}
			public bool GetExpand(Guid inKey) {
				if (!expandDic.ContainsKey(inKey)) return false;
				return expandDic[inKey];
			}
			public void SetExpand(Guid inKey, bool inValue) {
				expandDic[inKey] = inValue;
			}
			public void ClearExpand(Guid inKey) {
				expandDic.Remove(inKey);
			}

			public List<Guid> GetCurrentIdList(Guid inId) {
				if (currentIdDic.ContainsKey(inId)) {
					return currentIdDic[inId];
				}
				// A fresh default list is built on every call, so changing it leaves the stored
				// state as it was. Stored lists are returned by reference, so changing one alters
				// what Save writes.
				return (new List<Guid>(1) {Guid.Empty});
			}
			public Guid GetCurrentId(Guid inId) {
				return GetCurrentIdList(inId)[0];
			}

			public void SetCurrentIdList(Guid inId, List<Guid> inIdList) {
				// Keeps the caller's list itself, not a copy.
				currentIdDic[inId] = inIdList;
			}

			public void SetCurrentId(Guid inId, Guid inCurrentId) {
				var idList = new List<Guid>(1);
				idList.Add(inCurrentId);
				SetCurrentIdList(inId, idList);
			}

			/// <summary>
			/// Reads the two sections that Save writes, in the same order. A truncated GUID makes
			/// it stop and return false.
			/// </summary>
			internal bool Load(BinaryReader inReader) {
				// expand
				var expandStatusCount = inReader.ReadInt32();
				for (var j = 0; j < expandStatusCount; j++) {
					Guid key;
					if (!ReadGuid(inReader, out key)) {
						return false;
					}
					var value = inReader.ReadBoolean();
					this.SetExpand(key, value);
				}

				// current id
				var currentIdStatusCount = inReader.ReadInt32();
				for (var j = 0; j < currentIdStatusCount; j++) {
					Guid key;
					if (!ReadGuid(inReader, out key)) {
						return false;
					}
					var count = inReader.ReadInt32();
					// A negative count makes this constructor throw, and the catch in
					// FolderStatusManager.Load turns that into false.
					var idList = new List<Guid>(count);
					for (var i = 0; i < count; i++) {
						Guid guid;
						if (!ReadGuid(inReader, out guid)) {
							return false;
						}
						idList.Add(guid);
					}
					this.SetCurrentIdList(key, idList);
				}
				return true;
			}
			/// <summary>
			/// Must mirror Load: expand entries (GUID, bool), then current-ID entries (GUID, Int32
			/// count, GUIDs). One expand entry and no current IDs gives 4+16+1+4 = 25 bytes.
			/// </summary>
			internal void Save(BinaryWriter inWriter) {
				// expand
				inWriter.Write(expandDic.Count);
				foreach (var pair in expandDic) {
					inWriter.Write(pair.Key.ToByteArray());
					inWriter.Write(pair.Value);
				}

				// current id
				inWriter.Write(currentIdDic.Count);
				foreach (var pair in currentIdDic) {
					inWriter.Write(pair.Key.ToByteArray());
					inWriter.Write(pair.Value.Count);
					foreach (var data in pair.Value) {
						inWriter.Write(data.ToByteArray());
					}
				}
			}
		}

	}
}
